// Stand-in for Unity's video player (not its code): a clip is a length and a frame rate; a prepared,
// playing player advances on game time, reports frames from 0 up, and raises loopPointReached at the
// clip's end, starting over when it loops.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length;
        public double frameRate = 30;
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public VideoClip clip;
        public bool isLooping;

        readonly float[] volumes = { 1f, 1f };
        bool preparing;

        public event EventHandler loopPointReached;

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double time { get; private set; }
        public long frame { get; private set; } = -1;

        public void Prepare() => preparing = clip != null;

        public void Play()
        {
            if (!isPrepared) Prepare();
            isPlaying = true;
        }

        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
            time = 0;
            frame = -1;
        }

        public float GetDirectAudioVolume(ushort trackIndex) => volumes[trackIndex];

        public void SetDirectAudioVolume(ushort trackIndex, float volume) => volumes[trackIndex] = volume;

        void Update()
        {
            if (preparing)
            {
                preparing = false;
                isPrepared = true;
                return;
            }
            if (!isPlaying || !isPrepared) return;
            time += Time.deltaTime;
            if (time >= clip.length)
            {
                if (isLooping) time -= clip.length;
                else isPlaying = false;
                loopPointReached?.Invoke(this);
            }
            frame = (long)(time * clip.frameRate);
        }
    }
}
