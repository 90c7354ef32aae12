/*
 * Plays a video clip chosen to fit the camera's shape and pixel size, and reports when playback
 * ends. Play picks the clip, prepares it, starts it and enables the skip view only once a frame is
 * available. The end of a non-looping clip and a skip both go through EndPlayback, which stops or
 * pauses the player, hides the skip view, sets isComplete and raises onComplete.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using Galnefen.Attributes;

namespace Galnefen
{
	[Serializable]
	public class GalnefenVideoData
	{
		public VideoClip landscapeClip;
		[Tooltip("This is not required for games that are landscape-only")]
		public VideoClip portraitClip;

		public float aspectRatio;
		[Tooltip("For landscape videos this is WIDTH. For portrait videos this is HEIGHT.")]
		public int resolutionSizeMin;

		public override string ToString()
		{
			return $"GalnefenVideoData( Aspect: {aspectRatio} / Size: {resolutionSizeMin} )";
		}
	}

	[RequireComponent(typeof(VideoPlayer))]
	public class GalnefenVideo : MonoBehaviour
	{
		public Camera camera;

		[Cached]
		public VideoPlayer videoPlayer;
		[Cached]
		public SequenceSkipView skipView;

		public List<GalnefenVideoData> videos;

		public bool playOnEnable;

		public bool clearOnComplete; // otherwise pause

		public bool isComplete { get; private set; }

		public event Action onComplete;

		public float volume
		{
			// The getter reads track 0 only, while the setter writes tracks 0 and 1, so both audio
			// tracks share one volume.
			get { return videoPlayer.GetDirectAudioVolume(0); }
			set { videoPlayer.SetDirectAudioVolume(0, value); videoPlayer.SetDirectAudioVolume(1, value); }
		}

		void OnEnable()
		{
			videoPlayer.loopPointReached += OnVideoComplete;
			if (skipView != null)
			{
				skipView.onSkip += OnSkip;
			}

			if (playOnEnable)
			{
				Play();
			}
		}
		void OnDisable()
		{
			if (skipView != null)
			{
				skipView.onSkip -= OnSkip;
			}
			videoPlayer.loopPointReached -= OnVideoComplete;
		}

		public async Task Play()
		{
			isComplete = false;
			videoPlayer.clip = GetVideoClip();

			videoPlayer.Prepare();

			await UnityAsync.Await.Until(() => videoPlayer.isPrepared);

			videoPlayer.Play();

			// frame stays -1 until the player has a frame, so the skip view appears only once the
			// video is running.
			await UnityAsync.Await.Until(() => videoPlayer.frame != -1);

			if (skipView != null)
			{
				skipView.enabled = true;
			}
		}

		void OnVideoComplete(VideoPlayer vp)
		{
			if (videoPlayer.isLooping)
			{
				return;
			}

			EndPlayback();
		}
		void OnSkip()
		{
			EndPlayback();
		}

		void EndPlayback()
		{
			if (clearOnComplete)
			{
				videoPlayer.Stop();
			}
			else
			{
				videoPlayer.Pause();
			}
			if (skipView != null)
			{
				skipView.enabled = false;
			}

			isComplete = true;

			onComplete?.Invoke();
		}

		VideoClip GetVideoClip()
		{
			// Size and aspect are measured along the longer side: a 1920x1080 camera gives size
			// 1920 and aspect about 1.78, and a 1080x1920 portrait camera gives the same two
			// numbers.
			var cameraAspect = camera.aspect;
			var cameraSize = camera.pixelWidth;
			var isLandscape = camera.pixelWidth >= camera.pixelHeight;

			if (!isLandscape)
			{
				cameraSize = camera.pixelHeight;
				cameraAspect = 1f / camera.aspect;
			}

			// Entries are tested in list order and the first whose aspect ratio and minimum size
			// are both strictly below the camera's wins; a 1920x1080 camera skips an entry of
			// 2.0/1280 and takes a following one of 1.7/1280.
			foreach (var data in videos)
			{
				if (cameraAspect > data.aspectRatio)
				{
					if (cameraSize > data.resolutionSizeMin)
					{
						if (isLandscape)
						{
							if (data.landscapeClip == null)
							{
								Debug.LogError($"Missing landscape video in {data}", this);
							}

							return data.landscapeClip;
						}
						else
						{
							if (data.portraitClip == null)
							{
								Debug.LogError($"Missing portrait video in {data}", this);
							}

							return data.portraitClip;
						}
					}
				}
			}

			Debug.LogError($"GalnefenVideo: Could not find appropriate size/aspect ratio match! Aspect: {cameraAspect} / Size: {cameraSize}");

			return null;
		}

		/// <summary>
		/// Reruns the clip choice against the current camera, so the length matches what Play would
		/// pick now.
		/// </summary>
		public float GetVideoLength()
		{
			return (float)GetVideoClip().length;
		}
	}
}
