/*
 * Per-pointer flick state, keyed by pointer id and refreshed or removed each frame by
 * UpdateTrackers.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Galnefen
{
    public partial class GalnefenInput
    {
        private class PointerTracker
        {
            public int id;
            public bool touchedThisFrame;
            
            public Vector2 dragDir = Vector2.zero;
            public Vector2 startFlickPosition = Vector2.zero;
            public double startFlickTime;
        }
    }
}
