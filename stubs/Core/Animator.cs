// Stand-in for the Unity engine's Animator and Camera (not Unity's code). The Animator keeps its
// parameters and layer weights; each parameter change plays a clip of clipLength seconds on unscaled
// time, and the clip's end fires clipEvent on the GameObject, as an animation event placed there would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public float clipLength = 0.25f;
        public string clipEvent;
        public List<string> layers = new List<string> { "Base Layer" };

        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        float clipTime = -1;

        public static int StringToHash(string name)
        {
            unchecked
            {
                var hash = (int)2166136261;
                foreach (var c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public bool GetBool(string name) => parameters.TryGetValue(StringToHash(name), out var v) && (bool)v;
        public float GetFloat(string name) => parameters.TryGetValue(StringToHash(name), out var v) ? (float)v : 0f;

        public void SetBool(int id, bool value) => Set(id, value);
        public void SetBool(string name, bool value) => Set(StringToHash(name), value);
        public void SetFloat(int id, float value) => parameters[id] = value;
        public void SetTrigger(string name) => Set(StringToHash(name), true);

        void Set(int id, object value)
        {
            parameters[id] = value;
            clipTime = 0;
        }

        public int GetLayerIndex(string layerName) => layers.IndexOf(layerName);
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => layerWeights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f;

        public bool isPlaying => clipTime >= 0;

        public void Update(float deltaTime)
        {
            if (clipTime < 0) return;
            clipTime += deltaTime;
            if (clipTime >= clipLength)
            {
                clipTime = -1;
                if (!string.IsNullOrEmpty(clipEvent)) gameObject.SendMessage(clipEvent);
            }
        }

        /// <summary>
        /// The clip advances on unscaled time, so Time.timeScale has no effect here. Unity's
        /// Animator uses scaled time unless its update mode is set to unscaled time.
        /// </summary>
        void Update() => Update(Time.unscaledDeltaTime);
    }

    /// <summary>An orthographic camera over the whole screen, centred on its transform.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        /// <summary>
        /// This stub returns the first active and enabled Camera it finds. Unity's Camera.main
        /// returns the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => PlayerLoop.behaviours.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled);

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        float unitsPerPixel => 2f * orthographicSize / pixelHeight;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var offset = position - transform.position;
            return new Vector3(offset.x / unitsPerPixel + pixelWidth / 2f, offset.y / unitsPerPixel + pixelHeight / 2f, offset.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            transform.position + new Vector3((position.x - pixelWidth / 2f) * unitsPerPixel, (position.y - pixelHeight / 2f) * unitsPerPixel, position.z);

        public Ray ScreenPointToRay(Vector3 position) => new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0)), Vector3.forward);
    }
}
