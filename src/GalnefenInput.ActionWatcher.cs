/*
 * A state machine per action that turns Input System performed and canceled callbacks into
 * frame-by-frame Down, On, Repeat, Up and Off states. Callbacks only queue states; Update, called
 * once per frame by the owning component, applies one queued state per call. Each state is
 * therefore visible for at least one frame and in order, even when press and release land in the
 * same frame. Repeats are queued from how long the action has been held past the delay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Galnefen
{
    public partial class GalnefenInput
    {
        /// <summary>
        /// A qualifying stroke: its direction, its length in pixels and its starting screen
        /// position.
        /// </summary>
        public class Flick
        {
            public Vector2 normalizedDir;
            public float magnitude;
            public Vector2 startPosition;
        }

        private class ActionWatcher
        {
            /// <summary>
            /// Reference count kept by GalnefenInput, which destroys the watcher once it drops to
            /// zero.
            /// </summary>
            public int watchRequests;
            
            public InputAction action { get; private set; }
            public float repeatDelay { get; private set; }
            public float repeatRate { get; private set; }
            
            public double startTime { get; private set; }
            public double lifeTime { get; private set; }
            
            public int atRepeat { get; private set; }

            private bool performedThisFrame;
            private List<ActionState> pendingStates = new List<ActionState>();
            private int numPendingUpStates;

            public enum ActionState
            {
                Off,        // Waiting for event listeners to catch up
                Down,       // As soon as button is "performed"
                On,         // Every frame after a down event (until "up" - includes down event)
                Repeat,     // First repeat happens after delay, subsequent repeats after repeat rate (all include down event)
                Up          // As soon as button is "cancelled"
            }
            
            public ActionState actionState { get; private set; }
            public bool isDown => actionState == ActionState.Down;
            public bool isOn => actionState == ActionState.Down || actionState == ActionState.Repeat || actionState == ActionState.On;
            public bool isRepeating => actionState == ActionState.Repeat || actionState == ActionState.Down;
            public bool isUp => actionState == ActionState.Up;

            public ActionWatcher(InputAction action, float repeatDelay, float repeatRate)
            {
                this.action = action;
                this.repeatDelay = repeatDelay;
                // Stored as seconds between repeats, so a rate of 10 becomes 0.1.
                this.repeatRate = 1f / repeatRate;
                action.performed += OnPerformed;
                action.canceled += OnCanceled;
            }

            public void Destroy()
            {
                action.performed -= OnPerformed;
                action.canceled -= OnCanceled;
            }

            /// <summary>
            /// performedThisFrame is cleared only when Update applies a queued state, so further
            /// performs are dropped until then. A perform while already on is ignored unless a
            /// release is still queued, which lets a quick release and re-press register.
            /// </summary>
            void OnPerformed(InputAction.CallbackContext context)
            {
                // Prevent multiple events in one frame (combo keys)
                if (performedThisFrame){ return; }
                // Prevent double performed
                if (isOn && numPendingUpStates <= 0) return;    // Perform again without being cancelled
                
                pendingStates.Add(ActionState.Down);

                startTime = Time.realtimeSinceStartup;
                lifeTime = 0.0;
                atRepeat = 0;
            
                performedThisFrame = true;
            }
        
            void OnCanceled(InputAction.CallbackContext context)
            {
                pendingStates.Add(ActionState.Up);
                // Counting queued releases lets Update stop adding repeats until that Up is
                // applied.
                numPendingUpStates++;
            }
        
            public void Update()
            {
                if (pendingStates.Count > 0)
                {
                    actionState = pendingStates[0];
                    if (actionState == ActionState.Up)
                    {
                        numPendingUpStates--;
                    }
                
                    pendingStates.RemoveAt(0);
                    performedThisFrame = false;
                }
                
                if (isOn)
                {
                    // With a 0.35 s delay and a 0.1 s interval, holding for 0.6 s gives lifeTime
                    // 0.25 and repeat 2, so two Repeat states queue if atRepeat was 0. Before the
                    // delay ends lifeTime is negative and repeat clamps to 0.
                    lifeTime = Time.realtimeSinceStartup - (startTime + repeatDelay);
                    var repeat = (int)Mathf.Max(Mathf.Floor((float)(lifeTime / repeatRate)), 0);
                
                    // Repeats are not added once four states are waiting, which bounds the
                    // backlog.
                    if (repeat > atRepeat && numPendingUpStates <= 0 && pendingStates.Count < 4) // Assume you can always press up in under a quarter second
                    {
                        for (int r = atRepeat; r < repeat; r++)
                        {
                            pendingStates.Add(ActionState.Repeat);
                        }
                        atRepeat = repeat;
                    }
                    else if (pendingStates.Count == 0 && actionState != ActionState.On)
                    {
                        pendingStates.Add(ActionState.On);
                    }
                }
                else if (actionState == ActionState.Up && pendingStates.Count == 0)
                {
                    // Up is followed by Off on the next Update, unless a new press is already
                    // queued.
                    pendingStates.Add(ActionState.Off);
                }
            }
        }
    }
}
