/*
 * Singleton input hub that the rest of the game polls each frame. Awake fetches the PlayerInput,
 * registers a watcher for every action named by the navigation schemes, enables enhanced touch and
 * pairs gamepads that are already connected. Update then advances the watchers before the pointer
 * and flick logic, so pointer code reads states already settled for the frame. Named navigation
 * schemes turn confirm, cancel and direction queries into watcher states, combined with the
 * stick's sign for axis schemes. A counted disable flag makes those queries return false unless
 * callers opt out, and a primary-input event picks the control scheme.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using Galnefen.AssetManagement;
using TouchPhase = UnityEngine.InputSystem.TouchPhase;
using System.Threading.Tasks;
using UnityEngine.InputSystem.Users;
using UnityEngine.Serialization;

namespace Galnefen
{
    public partial class GalnefenInput : AddressableMonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake; any later instance destroys itself in Awake and
        /// leaves this pointing at the first.
        /// </summary>
        public static GalnefenInput I;

        [Header("Debug")]
        public bool logDebug = true;
        public bool warnAboutDisabledMaps = true;
        
        /// <summary>
        /// Looked up by name through GetNavigation, and every action named in these schemes gets a
        /// watcher when the component starts.
        /// </summary>
        public NavigationScheme[] navigationSchemes;

        /// <summary>
        /// Control scheme names handed to PlayerInput.SwitchCurrentControlScheme when the primary
        /// input changes.
        /// </summary>
        [Header("Schemes")]
        public string defaultSchemeName = "Standard";
        public string switchSchemeName = "NintendoSwitch";

        /// <summary>
        /// Maps action names to InputActions already fetched from playerInput.actions, so each name
        /// is resolved in the asset only once.
        /// </summary>
        private readonly Dictionary<string, InputAction> actionCache = new Dictionary<string, InputAction>();

        /// <summary>
        /// A counter rather than a flag, so independent callers can stack requests; input counts as
        /// disabled while it is above zero.
        /// </summary>
        private int disableRequests;

        public bool isDisabled => disableRequests > 0;

        /// <summary>
        /// Names of actions in the PlayerInput asset that make up one menu navigation layout. An
        /// axis scheme reads all four directions from one Vector2 action, a button scheme from four
        /// separate actions. An empty name means that input is absent, and queries for it return
        /// false.
        /// </summary>
        [Serializable]
        public struct NavigationScheme
        {
            public string name;
            public string confirm;
            public string cancel;
            public NavigationType navigationType;

            [ShowIfEnum("navigationType", "Axis")]
            public string navigateAxis;
            [ShowIfEnum("navigationType", "Buttons")]
            public string navigateLeft;
            [ShowIfEnum("navigationType", "Buttons")]
            public string navigateRight;
            [ShowIfEnum("navigationType", "Buttons")]
            public string navigateUp;
            [ShowIfEnum("navigationType", "Buttons")]
            public string navigateDown;

            public bool isAxisNavigation => navigationType == NavigationType.Axis;
            public bool isButtonNavigation => navigationType == NavigationType.Buttons;

            /// <summary>
            /// Axis is the zero value, so a default-constructed scheme counts as axis navigation.
            /// </summary>
            public enum NavigationType
            {
                Axis,
                Buttons
            }
        }

        /// <summary>
        /// A second instance destroys its own object and returns before touching any state.
        /// playerInput must be assigned before the processors start, because StartActionProcessor
        /// resolves names through its action asset. StartTouchProcessor must follow
        /// StartActionProcessor, since it adds to the watcher dictionary that call creates.
        /// </summary>
        private void Awake()
        {
            if (I)
            {
                Destroy(gameObject);
                return;
            }
            I = this;
            DontDestroyOnLoad(gameObject);

            playerInput = GetComponent<PlayerInput>();

            StartSwitchInput();
            StartActionProcessor();
            StartTouchProcessor();
            // Pairs the devices present at startup; OnDeviceChange only sees devices added later.
            foreach (var gamepad in Gamepad.all)
            {
                InputUser.PerformPairingWithDevice(gamepad, playerInput.user);
            }
        }

        /// <summary>
        /// Assigned in Awake, so reads made before Awake has run see null.
        /// </summary>
        public PlayerInput playerInput { get; private set; }

        private void OnEnable()
        {
            PlatformState.onChangePrimaryInput += OnChangePrimaryInput;
            InputSystem.onDeviceChange += OnDeviceChange;
        }

        private void OnDisable()
        {
            PlatformState.onChangePrimaryInput -= OnChangePrimaryInput;
            InputSystem.onDeviceChange -= OnDeviceChange;
        }

        /// <summary>
        /// Keeps the PlayerInput user's paired devices in step with hot-plugging. Change kinds
        /// other than Added and Removed leave the pairing as it is.
        /// </summary>
        void OnDeviceChange(InputDevice device, InputDeviceChange change)
        {
            switch (change)
            {
                case InputDeviceChange.Added:
                    InputUser.PerformPairingWithDevice(device, playerInput.user);
                    break;
                case InputDeviceChange.Removed:
                    playerInput.user.UnpairDevice(device);
                    break;
            }
        }
        
        /// <summary>
        /// Order matters: watchers advance first, so the drag action's Down and Up states that
        /// UpdateTouchProcessor reads belong to this frame.
        /// </summary>
        private void Update()
        {
            UpdateActionProcessor();
            UpdateTouchProcessor();
            UpdateSwitchInput();
        }
        
        /// <summary>
        /// Only the live singleton tears down, because a duplicate returned from Awake before
        /// starting any processor. Touch stops first so its drag watch request is released while
        /// the watcher dictionary still exists; StopActionProcessor then sets it to null.
        /// </summary>
        private void OnDestroy()
        {
            if (I != this) return;
            
            StopTouchProcessor();
            StopActionProcessor();
        }

        /// <summary>
        /// Raised through PlatformState whenever the primary input device kind changes.
        /// </summary>
        void OnChangePrimaryInput()
        {
            ChangePrimaryInputSwitch();
        }

        /// <summary>
        /// Pair each call with one RemoveDisableRequest, or input stays disabled.
        /// </summary>
        public void AddDisableRequest()
        {
            disableRequests++;
        }
        
        public void RemoveDisableRequest()
        {
            // Clamped at zero, so a surplus remove with no request outstanding leaves the count at
            // 0 instead of going negative.
            disableRequests = Mathf.Max(disableRequests - 1, 0);
        }

        #region Input Action Polling

        /// <summary>
        /// Caches the action on first lookup and enables it on every call, so polling an action by
        /// name also turns it on.
        /// </summary>
        public InputAction GetAction(string actionName)
        {
            if (!actionCache.TryGetValue(actionName, out var action))
            {
                action = playerInput.actions[actionName];
                actionCache.Add(actionName, action);
            }
            action.Enable();
            return action;
        }
        
        /// <summary>
        /// Returns the referenced action as it is; unlike the string overload, it neither caches
        /// nor enables it.
        /// </summary>
        public InputAction GetAction(InputActionReference actionRef)
        {
            return actionRef.action;
        }
        
        public bool IsActionTriggered(InputActionReference actionRef)
        {
            return IsActionTriggered(GetAction(actionRef));
        }
        
        public bool IsActionTriggered(string actionName)
        {
            return IsActionTriggered(GetAction(actionName));
        }
        
        public bool IsActionTriggered(InputAction action)
        {
            // Only a warning: the value of action.triggered is still returned whether or not the
            // map is enabled.
            if (warnAboutDisabledMaps && !action.actionMap.enabled)
            {
                Debug.LogWarning($"Checking if action [{action.name}] is triggered, but it is a part of map [{action.actionMap.name}], which has not been enabled.");
            }
            
            return action.triggered;
        }
        
        public Vector2 GetActionVector(InputActionReference actionRef)
        {
            return GetActionVector(GetAction(actionRef));
        }
        
        public Vector2 GetActionVector(string actionName)
        {
            return GetActionVector(GetAction(actionName));
        }
        
        /// <summary>
        /// Same warning pattern as IsActionTriggered, then reads the action's current value as a
        /// Vector2.
        /// </summary>
        public Vector2 GetActionVector(InputAction action)
        {
            if (warnAboutDisabledMaps && !action.actionMap.enabled)
            {
                Debug.LogWarning($"Trying to read action [{action.name}], but it is a part of map [{action.actionMap.name}], which has not been enabled.");
            }

            return action.ReadValue<Vector2>();
        }
        
        public float GetActionFloat(InputActionReference actionRef)
        {
            return GetActionFloat(GetAction(actionRef));
        }
        
        public float GetActionFloat(string actionName)
        {
            return GetActionFloat(GetAction(actionName));
        }
        
        /// <summary>
        /// Reads the current value as a float after the same optional map check.
        /// </summary>
        public float GetActionFloat(InputAction action)
        {
            if (warnAboutDisabledMaps && !action.actionMap.enabled)
            {
                Debug.LogWarning($"Trying to read action [{action.name}], but it is a part of map [{action.actionMap.name}], which has not been enabled.");
            }

            return action.ReadValue<float>();
        }
        #endregion Input Action Polling
        
        #region Input Navigation Presets

        /// <summary>
        /// Linear search by name, so when names repeat the first matching scheme wins. An unknown
        /// name logs an error and returns a default scheme whose action names are null and whose
        /// type is Axis.
        /// </summary>
        public NavigationScheme GetNavigation(string schemeName = "Default")
        {
            for (var s = 0; s < navigationSchemes.Length; s++)
            {
                if (navigationSchemes[s].name == schemeName)
                {
                    return navigationSchemes[s];
                }
            }
        
            Debug.LogError($"GalnefenInput: No Navigation Scheme named '{schemeName}'");
            return default;
        }
        
        /// <summary>
        /// True when confirm or any of the four directions is in its Down state this frame; cancel
        /// is not counted. The checks short-circuit in the order written, so later ones are skipped
        /// once one is true.
        /// </summary>
        public bool IsIntentButtonDown(string schemeName = "Default", int playerIndex = 0, bool ignoreDisabled = false)
        {
            if (isDisabled && !ignoreDisabled) return false;
            
            return IsConfirmButtonDown(schemeName, playerIndex, ignoreDisabled) ||
                   IsLeftButtonDown(schemeName, playerIndex, ignoreDisabled) ||
                   IsRightButtonDown(schemeName, playerIndex, ignoreDisabled) ||
                   IsUpButtonDown(schemeName, playerIndex, ignoreDisabled) ||
                   IsDownButtonDown(schemeName, playerIndex, ignoreDisabled);
        }
        
        /// <summary>
        /// A scheme without a confirm name yields false without consulting the action processor.
        /// </summary>
        public bool IsConfirmButtonDown(string schemeName = "Default", int playerIndex = 0, bool ignoreDisabled = false)
        {
            var nav = GetNavigation(schemeName);
            return !string.IsNullOrEmpty(nav.confirm) && IsActionDown(nav.confirm, ignoreDisabled);
        }
        
        public bool IsCancelButtonDown(string schemeName = "Default", int playerIndex = 0, bool ignoreDisabled = false)
        {
            var nav = GetNavigation(schemeName);
            return !string.IsNullOrEmpty(nav.cancel) && IsActionDown(nav.cancel, ignoreDisabled);
        }
        
        /// <summary>
        /// In an axis scheme the direction comes from the stick's sign on the Down frame: a vector
        /// of (-0.6, 0.4) makes both left and up true, while an x of exactly 0 makes neither left
        /// nor right true. In a button scheme the dedicated action's Down state decides.
        /// </summary>
        public bool IsLeftButtonDown(string schemeName = "Default", int playerIndex = 0, bool ignoreDisabled = false)
        {
            var nav = GetNavigation(schemeName);
            if (nav.isAxisNavigation)
            {
                return !string.IsNullOrEmpty(nav.navigateAxis) && IsActionDown(nav.navigateAxis, ignoreDisabled) && GetActionVector(nav.navigateAxis).x < 0;
            }
            else
            {
                return !string.IsNullOrEmpty(nav.navigateLeft) && IsActionDown(nav.navigateLeft, ignoreDisabled);
            }
        }
        
        public bool IsRightButtonDown(string schemeName = "Default", int playerIndex = 0, bool ignoreDisabled = false)
        {
            var nav = GetNavigation(schemeName);
            if (nav.isAxisNavigation)
            {
                return !string.IsNullOrEmpty(nav.navigateAxis) && IsActionDown(nav.navigateAxis, ignoreDisabled) && GetActionVector(nav.navigateAxis).x > 0;
            }
            else
            {
                return !string.IsNullOrEmpty(nav.navigateRight) && IsActionDown(nav.navigateRight, ignoreDisabled);
            }
        }
        
        public bool IsUpButtonDown(string schemeName = "Default", int playerIndex = 0, bool ignoreDisabled = false)
        {
            var nav = GetNavigation(schemeName);
            if (nav.isAxisNavigation)
            {
                return !string.IsNullOrEmpty(nav.navigateAxis) && IsActionDown(nav.navigateAxis, ignoreDisabled) && GetActionVector(nav.navigateAxis).y > 0;
            }
            else
            {
                return !string.IsNullOrEmpty(nav.navigateUp) && IsActionDown(nav.navigateUp, ignoreDisabled);
            }
        }
        
        public bool IsDownButtonDown(string schemeName = "Default", int playerIndex = 0, bool ignoreDisabled = false)
        {
            var nav = GetNavigation(schemeName);
            if (nav.isAxisNavigation)
            {
                return !string.IsNullOrEmpty(nav.navigateAxis) && IsActionDown(nav.navigateAxis, ignoreDisabled) && GetActionVector(nav.navigateAxis).y < 0;
            }
            else
            {
                return !string.IsNullOrEmpty(nav.navigateDown) && IsActionDown(nav.navigateDown, ignoreDisabled);
            }
        }
        
        /// <summary>
        /// Same split as the Down checks but using the watcher's repeating state, which is true on
        /// the press frame and on each later repeat frame while held. The sign test reads the
        /// stick's current value, so repeats follow the direction it points now.
        /// </summary>
        public bool IsLeftButtonRepeating(string schemeName = "Default", int playerIndex = 0, bool ignoreDisabled = false)
        {
            var nav = GetNavigation(schemeName);
            if (nav.isAxisNavigation)
            {
                return !string.IsNullOrEmpty(nav.navigateAxis) && IsActionRepeating(nav.navigateAxis, ignoreDisabled) && GetActionVector(nav.navigateAxis).x < 0;
            }
            else
            {
                return !string.IsNullOrEmpty(nav.navigateLeft) && IsActionRepeating(nav.navigateLeft, ignoreDisabled);
            }
        }
        
        public bool IsRightButtonRepeating(string schemeName = "Default", int playerIndex = 0, bool ignoreDisabled = false)
        {
            var nav = GetNavigation(schemeName);
            if (nav.isAxisNavigation)
            {
                return !string.IsNullOrEmpty(nav.navigateAxis) && IsActionRepeating(nav.navigateAxis, ignoreDisabled) && GetActionVector(nav.navigateAxis).x > 0;
            }
            else
            {
                return !string.IsNullOrEmpty(nav.navigateRight) && IsActionRepeating(nav.navigateRight, ignoreDisabled);
            }
        }
        
        public bool IsUpButtonRepeating(string schemeName = "Default", int playerIndex = 0, bool ignoreDisabled = false)
        {
            var nav = GetNavigation(schemeName);
            if (nav.isAxisNavigation)
            {
                return !string.IsNullOrEmpty(nav.navigateAxis) && IsActionRepeating(nav.navigateAxis, ignoreDisabled) && GetActionVector(nav.navigateAxis).y > 0;
            }
            else
            {
                return !string.IsNullOrEmpty(nav.navigateUp) && IsActionRepeating(nav.navigateUp, ignoreDisabled);
            }
        }
        
        public bool IsDownButtonRepeating(string schemeName = "Default", int playerIndex = 0, bool ignoreDisabled = false)
        {
            var nav = GetNavigation(schemeName);
            if (nav.isAxisNavigation)
            {
                return !string.IsNullOrEmpty(nav.navigateAxis) && IsActionRepeating(nav.navigateAxis, ignoreDisabled) && GetActionVector(nav.navigateAxis).y < 0;
            }
            else
            {
                return !string.IsNullOrEmpty(nav.navigateDown) && IsActionRepeating(nav.navigateDown, ignoreDisabled);
            }
        }
        
        /// <summary>
        /// Completes on the first check where the default scheme's confirm is down or the optional
        /// button raises onConfirm.
        /// </summary>
        public Task WaitForConfirm(ToggleButton optionalButton = null)
        {
            return WaitForInput(true, optionalButton);
        }
        
        /// <summary>
        /// Like WaitForConfirm, but any confirm or direction press (not cancel) also completes it.
        /// </summary>
        public Task WaitForAnyInput(ToggleButton optionalButton = null)
        {
            return WaitForInput(false, optionalButton);
        }
        
        /// <summary>
        /// Adds a disable request so other polling code sees no input while waiting; the checks
        /// here therefore pass ignoreDisabled: true, or they would return false for the whole wait.
        /// The request is removed after the catch, so it is released whether the wait completes or
        /// throws.
        /// </summary>
        private async Task WaitForInput(bool confirmButtonOnly, ToggleButton optionalButton = null)
        {
            AddDisableRequest();

            try
            {
                var didClickOnButton = false;
                // A named local function so the same delegate can be added to onConfirm and later
                // removed from it.
                void OnClickButton() => didClickOnButton = true;
                if (optionalButton != null)
                {
                    optionalButton.onConfirm += OnClickButton;
                }

                await AsyncUtils.WaitUntil(() => (confirmButtonOnly ? IsConfirmButtonDown(ignoreDisabled: true) : IsIntentButtonDown(ignoreDisabled: true)) || didClickOnButton);

                if (optionalButton != null)
                {
                    optionalButton.onConfirm -= OnClickButton;
                }
            }
            catch (Exception e)
            {
                AsyncUtils.HandleException(e);
            }

            RemoveDisableRequest();
        }
        
    #endregion Input Navigation Presets

    #region Action Processor (Press + Hold)
        
        /// <summary>
        /// Delay in seconds before the first repeat, then repeats per second. ActionWatcher turns
        /// the rate into an interval, so 10 gives one repeat every 0.1 s.
        /// </summary>
        [Header("Repeat Processing")]
        public float defaultRepeatDelay = 0.35f;
        public float defaultRepeatRate = 10f;

        /// <summary>
        /// One watcher per InputAction, counted by watchRequests, so a shared action is created
        /// once and destroyed only when its last requester stops.
        /// </summary>
        private Dictionary<InputAction, ActionWatcher> watchers;

        /// <summary>
        /// Each scheme adds one watch request per mention, so an action used as confirm in two
        /// schemes ends with a count of 2. Schemes register only the direction fields that match
        /// their navigation type.
        /// </summary>
        private void StartActionProcessor()
        {
            watchers = new Dictionary<InputAction, ActionWatcher>();
            foreach (var nav in navigationSchemes)
            {
                StartProcessing(nav.confirm, nav.name);
                StartProcessing(nav.cancel, nav.name);
                if (nav.isAxisNavigation)
                {
                    StartProcessing(nav.navigateAxis, nav.name);
                }
                else
                {
                    StartProcessing(nav.navigateLeft, nav.name);
                    StartProcessing(nav.navigateRight, nav.name);
                    StartProcessing(nav.navigateUp, nav.name);
                    StartProcessing(nav.navigateDown, nav.name);
                }
            }

            void StartProcessing(string actionId, string navSchemeName)
            {
                if (!string.IsNullOrEmpty(actionId))
                {
                    var actionObj = playerInput.actions[actionId];
                    if (actionObj == null)
                    {
                        Debug.LogError($"GalnefenInput: No action named '{actionId}' from navigation scheme '{navSchemeName}' to process.");
                    }
                    else StartProcessingAction(actionObj);
                }
            }
        }

        /// <summary>
        /// Unhooks every watcher's callbacks. Leaving watchers null makes later
        /// SetActionProcessorEnabled and StopProcessingAction calls return early.
        /// </summary>
        private void StopActionProcessor()
        {
            foreach (var watcher in watchers.Values)
            {
                watcher.Destroy();
            }
            watchers = null;
        }

        private void UpdateActionProcessor()
        {
            foreach (var watcher in watchers.Values)
            {
                watcher.Update();
            }
        }

        /// <summary>
        /// Enables or disables the underlying InputActions of all watched actions; the watchers
        /// themselves and their queued states are left alone.
        /// </summary>
        private void SetActionProcessorEnabled(bool isEnabled)
        {
            if (watchers == null){ return; }
        
            foreach (var watcher in watchers.Values)
            {
                if (isEnabled)
                {
                    watcher.action.Enable();
                }
                else
                {
                    watcher.action.Disable();
                }
            }
        }
        
        public void StartProcessingAction(string actionName, float repeatDelay = -1f, float repeatRate = -1f)
        {
            var action = GetAction(actionName);
            StartProcessingAction(action, repeatDelay, repeatRate);
        }
        
        /// <summary>
        /// -1 is the sentinel for the component defaults. Delay and rate apply only when the
        /// watcher is first created; a later request for the same action with other values only
        /// raises the count and keeps the original timing.
        /// </summary>
        public void StartProcessingAction(InputAction action, float repeatDelay = -1f, float repeatRate = -1f)
        {
            if (repeatDelay == -1f){ repeatDelay = defaultRepeatDelay; }
            if (repeatRate == -1f){ repeatRate = defaultRepeatRate; }
            
            if (!watchers.ContainsKey(action))
            {
                watchers[action] = new ActionWatcher(action, repeatDelay, repeatRate);
            }
            watchers[action].watchRequests++;
        }
        
        public void StopProcessingAction(string actionName)
        {
            var action = GetAction(actionName);
            StopProcessingAction(action);
        }
        
        /// <summary>
        /// Decrements the count and, once it reaches zero or below, unhooks the watcher and drops
        /// it. An action that is not watched is ignored.
        /// </summary>
        public void StopProcessingAction(InputAction action)
        {
            if (watchers == null){ return; }
        
            if (!watchers.ContainsKey(action))
            {
                return;
            }

            watchers[action].watchRequests--;
            if (watchers[action].watchRequests <= 0)
            {
                watchers[action].Destroy();
                watchers.Remove(action);
            }
        }
        
        public bool IsActionDown(string actionName, bool ignoreDisabled = false)
        {
            var action = GetAction(actionName);
            return IsActionDown(action, ignoreDisabled);
        }
        
        /// <summary>
        /// True only during the single frame the watcher's state is Down. While disabled it reports
        /// false unless ignoreDisabled is set.
        /// </summary>
        public bool IsActionDown(InputAction action, bool ignoreDisabled = false)
        {
            if (isDisabled && !ignoreDisabled) return false;
            
            if (!watchers.ContainsKey(action))
            {
                Debug.LogError("Checking if action is down, but we never started processing it!");
            }
            return watchers[action].isDown;
        }
        
        public bool IsActionOn(string actionName, bool ignoreDisabled = false)
        {
            var action = GetAction(actionName);
            return IsActionOn(action, ignoreDisabled);
        }
        
        /// <summary>
        /// True in the Down, On and Repeat states, which covers every frame from the press until
        /// the Up state.
        /// </summary>
        public bool IsActionOn(InputAction action, bool ignoreDisabled = false)
        {
            if (isDisabled && !ignoreDisabled) return false;
            
            if (!watchers.ContainsKey(action))
            {
                Debug.LogError("Checking if action is on, but we never started processing it!");
            }
            return watchers[action].isOn;
        }
        
        public bool IsActionRepeating(string actionName, bool ignoreDisabled = false)
        {
            var action = GetAction(actionName);
            return IsActionRepeating(action, ignoreDisabled);
        }
        
        /// <summary>
        /// True on the Down frame and on each Repeat frame, so a held button reports the press and
        /// then its repeats.
        /// </summary>
        public bool IsActionRepeating(InputAction action, bool ignoreDisabled = false)
        {
            if (isDisabled && !ignoreDisabled) return false;
            
            if (!watchers.ContainsKey(action))
            {
                Debug.LogError("Checking if action is repeating, but we never started processing it!");
            }
            return watchers[action].isRepeating;
        }
        
        public bool IsActionUp(string actionName, bool ignoreDisabled = false)
        {
            var action = GetAction(actionName);
            return IsActionUp(action, ignoreDisabled);
        }
        
        /// <summary>
        /// True only during the one frame the watcher shows Up after a release.
        /// </summary>
        public bool IsActionUp(InputAction action, bool ignoreDisabled = false)
        {
            if (isDisabled && !ignoreDisabled) return false;
            
            if (!watchers.ContainsKey(action))
            {
                Debug.LogError("Checking if action is up, but we never started processing it!");
            }
            return watchers[action].isUp;
        }

        public float GetActionLifetime(string actionName, bool ignoreDisabled = false)
        {
            var action = GetAction(actionName);
            return GetActionLifetime(action, ignoreDisabled);
        }
        
        /// <summary>
        /// Seconds since the press minus the repeat delay, so the value is negative during the
        /// delay: with the default 0.35 s, 0.1 s after pressing it is -0.25. While disabled it
        /// returns 0.
        /// </summary>
        public float GetActionLifetime(InputAction action, bool ignoreDisabled = false)
        {
            if (isDisabled && !ignoreDisabled) return 0f;
            
            if (!watchers.ContainsKey(action))
            {
                Debug.LogError("Trying to get action lifetime, but we never started processing it!");
            }
            return (float)watchers[action].lifeTime;
        }

    #endregion Action Processor (Press + Hold)

#region Touch Processor (Mouse/Pen/Touch)

    /// <summary>
    /// Action names resolved with GetAction. The drag action is watched for press and release,
    /// while the click actions are polled through triggered.
    /// </summary>
    [Header("Touch Processing")]
    public string clickAction = "Click";
    public string rightClickAction = "RightClick";
    
    public string dragAction = "Drag";
    public string pointAction = "Point";
    
    /// <summary>
    /// Follows the drag action's watcher, so it is true from its Down frame until its Up frame.
    /// </summary>
    public bool isDragging => IsActionOn(dragAction);
    public bool hasActivePointer => currentPointer != null;

    public bool didClick { get; private set; }
    public bool didRightClick { get; private set; }
    
    /// <summary>
    /// Picks one device by the current primary input: mouse, then pen, then the first active touch.
    /// Null when there is no active touch, or when the chosen pointer started over a canvas.
    /// </summary>
    public GenericPointer? currentPointer
    {
        get
        {
            if (PlatformState.isUsingMouse) // Mouse
            {
                return GetPointerData(Mouse.current);
            }
            else if (PlatformState.isUsingPen) // Pen
            {
                return GetPointerData(Pen.current);
            }
            else // Touch
            {
                if (UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count > 0)
                {
                    return GetPointerData(UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches[0]);
                }
            }

            return null;
        }
    }
    
    /// <summary>
    /// Reused list, cleared on every read of allPointers, so a list a caller keeps changes on the
    /// next read.
    /// </summary>
    private List<GenericPointer> _allPointers = new List<GenericPointer>();
    /// <summary>
    /// Holds the mouse or pen pointer, whichever is primary, followed by every active touch that
    /// did not start over a canvas; touches are included even in mouse or pen mode.
    /// </summary>
    public List<GenericPointer> allPointers
    {
        get
        {
            _allPointers.Clear();
            if (PlatformState.isUsingMouse) // Mouse
            {
                var pointer = GetPointerData(Mouse.current);
                if (pointer != null)
                {
                    _allPointers.Add(pointer.Value);
                }
            }
            else if (PlatformState.isUsingPen) // Pen
            {
                var pointer = GetPointerData(Pen.current);
                if (pointer != null)
                {
                    _allPointers.Add(pointer.Value);
                }
            }
            
            for (int i = 0; i < UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count; i++)
            {
                var touch = UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches[i];
                var pointer = GetPointerData(touch);
                if (pointer != null)
                {
                    _allPointers.Add(pointer.Value);
                }
            }
            return _allPointers;
        }
    }

    /// <summary>
    /// Enhanced touch support is what makes Touch.activeTouches available. The drag action is
    /// registered as a watcher here because pointer phases and isDragging read it.
    /// </summary>
    public void StartTouchProcessor()
    {
        UnityEngine.InputSystem.EnhancedTouch.EnhancedTouchSupport.Enable();
        StartProcessingAction(dragAction);
    }

    public void StopTouchProcessor()
    {
        UnityEngine.InputSystem.EnhancedTouch.EnhancedTouchSupport.Disable();
        StopProcessingAction(dragAction);
    }

    /// <summary>
    /// Start time and position of the current mouse or pen drag, written on the drag action's Down
    /// frame and read by GetPointerData.
    /// </summary>
    private double pointerStartTime;
    private Vector2 pointerStartDragPosition;
    /// <summary>
    /// Keeps the last non-null pointer position, so click callbacks still get a position on frames
    /// where the pointer is filtered out.
    /// </summary>
    private Vector2 lastKnownPointerPosition;

    /// <summary>
    /// The drag start is recorded before currentPointer is read, so GetPointerData sees this
    /// frame's start on a Began frame. Click flags are cleared before being set again, so each
    /// holds for exactly one frame.
    /// </summary>
    public void UpdateTouchProcessor()
    {
        if (PlatformState.isUsingMouse && IsActionDown(dragAction))
        {
            pointerStartTime = Time.realtimeSinceStartup;
            pointerStartDragPosition = Mouse.current.position.ReadValue();
        }
        else if (PlatformState.isUsingPen && IsActionDown(dragAction))
        {
            pointerStartTime = Time.realtimeSinceStartup;
            pointerStartDragPosition = Pen.current.position.ReadValue();
        }

        var pointer = currentPointer;
        
        if (pointer != null)
        {
            lastKnownPointerPosition = pointer.Value.screenPosition;
        }

        UpdateTrackers();

        didClick = false;
        didRightClick = false;
        
        // With neither touch nor pen active and no pointer, for example a mouse press that began
        // over a canvas, clicks are not reported. Touch and pen still report them with the last
        // known position.
        if (!PlatformState.isUsingTouch && !PlatformState.isUsingPen && pointer == null)
        {
            return;
        }
        
        if (GetAction(clickAction).triggered)
        {
            didClick = true;
            onClick?.Invoke(lastKnownPointerPosition);
        }
        if (GetAction(rightClickAction).triggered)
        {
            didRightClick = true;
            onRightClick?.Invoke(lastKnownPointerPosition);
        }
    }

    /// <summary>
    /// Subscribers receive a Flick when a drag ends fast and far enough, and the screen position
    /// for left or right clicks.
    /// </summary>
    public Action<Flick> onFlick;
    public Action<Vector2> onClick;
    public Action<Vector2> onRightClick;
    
    /// <summary>
    /// Flick state per pointer id; mouse and pen share id -1.
    /// </summary>
    private readonly Dictionary<int, PointerTracker> trackers = new Dictionary<int, PointerTracker>();
    private List<PointerTracker> removeTrackers = new List<PointerTracker>();

    /// <summary>
    /// Trackers not refreshed this frame by a dragging pointer are dropped at the end, so a pointer
    /// that stops dragging or gets filtered out loses its flick history.
    /// </summary>
    private void UpdateTrackers()
    {
        foreach (var tracker in trackers.Values)
        {
            tracker.touchedThisFrame = false;
        }
        
        
        foreach (var pointer in allPointers)
        {
            // Only pointers flagged isDragging are tracked, and that flag includes the end frame.
            if (!pointer.isDragging){ continue;}
            
            // A new tracker starts at the pointer's start position and the current time. No flick
            // is judged on the frame it is created, even if that is the end frame.
            if (!trackers.ContainsKey(pointer.id))
            {
                var tracker = new PointerTracker()
                {
                    id = pointer.id,
                    startFlickPosition = pointer.startScreenPosition,
                    startFlickTime = Time.realtimeSinceStartup,
                    touchedThisFrame = true
                };
                trackers[pointer.id] = tracker;
            }
            else
            {
                var tracker = trackers[pointer.id];
                tracker.touchedThisFrame = true;

                // Direction is taken from the first non-zero movement. A later movement with a
                // negative dot product, e.g. dragDir (1,0) and delta (-4,1), resets the flick
                // start to the current point and time, so a flick measures only the final straight
                // stroke.
                if (tracker.dragDir == Vector2.zero && pointer.delta != Vector2.zero)
                {
                    tracker.dragDir = pointer.delta.normalized;
                }
                else if (tracker.dragDir != Vector2.zero && Vector2.Dot(pointer.delta, tracker.dragDir) < 0f)
                {
                    tracker.dragDir = Vector2.zero;
                    tracker.startFlickPosition = pointer.screenPosition;
                    tracker.startFlickTime = Time.realtimeSinceStartup;
                }

                // On the end frame the tracker is queued for removal and judged against the flick
                // thresholds, using the displacement from the flick start.
                if (pointer.phase == TouchPhase.Ended)
                {
                    removeTrackers.Add(tracker);
                    
                    if (DoesPassFlickThreshold(pointer, tracker))
                    {
                        var delta = pointer.screenPosition - tracker.startFlickPosition;
                        var flick = new Flick()
                        {
                            normalizedDir = delta.normalized,
                            magnitude = delta.magnitude,
                            startPosition = tracker.startFlickPosition
                        };

                        onFlick?.Invoke(flick);
                    }
                }
            }
        }
        
        foreach (var tracker in trackers.Values)
        {
            if (!tracker.touchedThisFrame)
            {
                removeTrackers.Add(tracker);
            }
        }
        
        // Removal is deferred to this list because entries cannot be removed from the dictionary
        // while it is being enumerated.
        foreach (var tracker in removeTrackers)
        {
            trackers.Remove(tracker.id);
        }
        removeTrackers.Clear();
    }

    /// <summary> Distance is based on normalized screen space </summary>
    private const float kFlickMinDistance = 0.02f;
    /// <summary> Speed is calculated from normalized screen space </summary>
    private const float kFlickMinNormalizedSpeedLinearSlope = 1.739f;
    private const float kFlickMinNormalizedSpeedLinearIntercept = 0.1f;

    /// <summary>
    /// Distances are divided by the longer screen side. On a 1920-pixel-wide screen a 192-pixel
    /// stroke gives 0.1, above the 0.02 minimum, and needs speed 1.739 × 0.1 + 0.1 = 0.2739 per
    /// second, so it must take at most about 0.365 s. Longer strokes need proportionally higher
    /// speed.
    /// </summary>
    private bool DoesPassFlickThreshold(GenericPointer pointer, PointerTracker tracker)
    {
        // Rejecting identical positions early also avoids normalizing a zero-length stroke.
        if (pointer.screenPosition == tracker.startFlickPosition)
        {
            return false;
        }
        
        var longestScreenSide = Mathf.Max(Screen.width, Screen.height);

        var timeDelta = Time.realtimeSinceStartup - tracker.startFlickTime;
        var normalizedDelta = (pointer.screenPosition - tracker.startFlickPosition) / longestScreenSide;
        var normalizedDst = normalizedDelta.magnitude;
        var normalizedSpd = normalizedDst / (float)timeDelta;

        var minDistance = kFlickMinDistance;
        var minSpeed = (kFlickMinNormalizedSpeedLinearSlope * normalizedDst) + kFlickMinNormalizedSpeedLinearIntercept;

        return normalizedDst >= minDistance && normalizedSpd >= minSpeed;
    }

    /// <summary>
    /// Common shape for touches and for mouse or pen, so tracker and flick code treat them alike.
    /// Positions are in screen pixels and lifetime is seconds since the pointer's start.
    /// </summary>
    public struct GenericPointer
    {
        public int id;
        public Vector2 screenPosition;
        public Vector2 startScreenPosition;
        public Vector2 delta;
        
        public bool isClick;
        public bool isRightClick;

        public bool isDragging;
        public double lifetime;
        
        public TouchPhase phase;
        public bool isFirstFrame => phase == TouchPhase.Began;
        public bool isLastFrame => phase == TouchPhase.Ended;
        public bool hasMoved => screenPosition != startScreenPosition;
    }

    /// <summary>
    /// Filters on the start position, so a touch that began on a canvas stays excluded after it
    /// moves off. isDragging also includes the Ended phase, so UpdateTrackers sees the release
    /// frame.
    /// </summary>
    private GenericPointer? GetPointerData(UnityEngine.InputSystem.EnhancedTouch.Touch touch)
    {
        if(IsOverlappingCanvas(touch.startScreenPosition)) return null;
        
        return new GenericPointer
        {
            id = touch.touchId,
            screenPosition = touch.screenPosition,
            startScreenPosition = touch.startScreenPosition,
            lifetime = Time.realtimeSinceStartup - touch.startTime,
            delta = touch.delta,
            phase = touch.phase,
            isClick = touch.isTap,
            isRightClick = false, // Touches don't have a right click
            isDragging = touch.isInProgress || touch.phase == TouchPhase.Ended,
        };
    }
    
    /// <summary>
    /// The phase comes from the drag action, not from device state. Order matters: a zero delta
    /// gives Stationary even mid-drag, and None is used only for movement without a drag. Holding
    /// still while pressed gives Stationary, while moving with nothing pressed gives None.
    /// </summary>
    private GenericPointer? GetPointerData(Pointer pointer)
    {
        var pointerData = new GenericPointer();
        pointerData.id = -1;
        pointerData.screenPosition = pointer.position.ReadValue();
        pointerData.delta = pointer.delta.ReadValue();

        if (IsActionDown(dragAction))
        {
            pointerData.phase = TouchPhase.Began;
        }
        else if (IsActionUp(dragAction))
        {
            pointerData.phase = TouchPhase.Ended;
        }
        else if (pointerData.delta == Vector2.zero)
        {
            pointerData.phase = TouchPhase.Stationary;
        }
        else if (!isDragging)
        {
            pointerData.phase = TouchPhase.None;
        }
        else
        {
            pointerData.phase = TouchPhase.Moved;
        }

        // Ended counts as dragging for that one frame, so the release reaches the flick tracker
        // with the recorded start position.
        pointerData.isDragging = isDragging || pointerData.phase == TouchPhase.Ended;
        if (pointerData.isDragging)
        {
            pointerData.lifetime = Time.realtimeSinceStartup - pointerStartTime;
            pointerData.startScreenPosition = pointerStartDragPosition;
        }
        else
        {
            pointerData.lifetime = 0f;
            pointerData.startScreenPosition = pointerData.screenPosition;
        }

        pointerData.isClick = GetAction(clickAction).triggered;
        pointerData.isRightClick = GetAction(rightClickAction).triggered;
        
        // Like the touch overload, this rejects by start position, so a drag that began on a
        // canvas returns null for its whole length.
        if(IsOverlappingCanvas(pointerData.startScreenPosition)) return null;
        
        return pointerData;
    }
    
#endregion Touch Processor (Mouse/Pen/Touch)

#region Helpers

    /// <summary>
    /// Camera.main is used when no camera is given, as in the other helpers.
    /// </summary>
    public static Vector3 ScreenPos(Vector3 pos, Camera cam = null)
    {
        if (cam == null)
        {
            cam = Camera.main;
        }

        return cam.WorldToScreenPoint(pos);
    }

    public static Vector3 WorldPos(Vector3 pos, Camera cam = null)
    {
        if (cam == null)
        {
            cam = Camera.main;
        }

        // Adds one unit of z, which ScreenToWorldPoint reads as depth from the camera, so the
        // point lies one unit in front of it.
        return cam.ScreenToWorldPoint(pos + Vector3.forward);
    }

    public static Vector3 WorldScale(Vector3 pos, Camera cam = null)
    {
        if (cam == null)
        {
            cam = Camera.main;
        }

        // Subtracts the world point of the screen origin at the same depth, turning a screen-space
        // offset into a world-space offset one unit from the camera.
        return WorldPos(pos, cam) - cam.ScreenToWorldPoint(Vector3.forward);
    }

    /// <summary>
    /// Projects the screen point onto the given plane along the camera ray. When the ray is
    /// parallel to the plane, Raycast reports no hit and dst stays 0, so the ray's origin is
    /// returned.
    /// </summary>
    public static Vector3 WorldPos(Vector3 pos, Vector3 planeNormal, Vector3 planeOrigin, Camera cam = null)
    {
        if (cam == null)
        {
            cam = Camera.main;
        }

        var ray = cam.ScreenPointToRay(pos);
        var plane = new Plane(planeNormal, planeOrigin);
        plane.Raycast(ray, out var dst);
        return ray.GetPoint(dst);
    }

    public static bool IsOverlappingCanvas(Vector3 pos)
    {
        return GalnefenCanvas.RaycastScreenPos(pos);
    }

    /// <summary>
    /// Bounds are inclusive, so x equal to 0 or to Screen.width counts as on screen; z is not
    /// checked.
    /// </summary>
    public static bool IsOnScreen(Vector3 pos)
    {
        if (pos.x < 0f || pos.y < 0)
        {
            return false;
        }

        if (pos.x > Screen.width || pos.y > Screen.height)
        {
            return false;
        }

        return true;
    }

#endregion Helpers

#region Input Switching

    private void StartSwitchInput()
    {
    }
    
    private void UpdateSwitchInput()
    {
    }

    /// <summary>
    /// Pad tracked by ManageCurrentPad; cleared when its device is no longer added.
    /// </summary>
    private Gamepad m_currentGamepad;

    /// <summary>
    /// Runs on a primary-input change. If a gamepad is primary and the current gamepad is a
    /// SwitchProControllerHID, switchSchemeName is selected; every other case selects
    /// defaultSchemeName. Both pass the already-paired devices along to the new scheme.
    /// </summary>
    private void ChangePrimaryInputSwitch()
    {
        if (PlatformState.isUsingGamepad && Gamepad.current is UnityEngine.InputSystem.Switch.SwitchProControllerHID)
        {
            playerInput.SwitchCurrentControlScheme(switchSchemeName, playerInput.devices.ToArray());
        }
        else
        {
            playerInput.SwitchCurrentControlScheme(defaultSchemeName, playerInput.devices.ToArray());
        }
    }

    private void Switch_Init()
    {
    }

    private bool Switch_ControllerSupportIsActive()
    {
        return false;
    }

    private bool Switch_IsDebugPad<T>(T possibleDebugPad) where T : InputDevice
    {
        return false;
    }

    [System.Diagnostics.Conditional("UNITY_SWITCH")]
    private void Switch_HandleLaunchControllerSupport()
    {
    }

    [System.Diagnostics.Conditional("UNITY_SWITCH")]
    private void Switch_ValidateLogicalPadStates()
    {
    }

    /// <summary>
    /// Two snapshot buffers swapped each call, plus per-call added and removed lists; 8 is only the
    /// starting capacity.
    /// </summary>
    private System.Collections.Generic.List<UnityEngine.InputSystem.InputDevice> m_padsThisFrame = new System.Collections.Generic.List<UnityEngine.InputSystem.InputDevice>(8);
    private System.Collections.Generic.List<UnityEngine.InputSystem.InputDevice> m_padsLastFrame = new System.Collections.Generic.List<UnityEngine.InputSystem.InputDevice>(8);
    private System.Collections.Generic.List<UnityEngine.InputSystem.InputDevice> m_padsThisFrameAdded = new System.Collections.Generic.List<UnityEngine.InputSystem.InputDevice>(8);
    private System.Collections.Generic.List<UnityEngine.InputSystem.InputDevice> m_padsThisFrameRemoved = new System.Collections.Generic.List<UnityEngine.InputSystem.InputDevice>(8);

    /// <summary>
    /// Produces entries shaped like "[name:TypeName(id:n)]" for logging.
    /// </summary>
    private static string GetPlatformPadInfoString(UnityEngine.InputSystem.InputDevice pad)
    {
        return $"[{pad.name}:{pad.GetType().Name}(id:{pad.deviceId})]";
    }

    /// <summary>
    /// Swaps the snapshot lists before clearing, so last call's contents survive in
    /// m_padsLastFrame, then diffs the two with Contains to find added and removed devices. The
    /// snapshot covers every InputSystem device, not only gamepads, and logging happens only when
    /// the set changes. A current pad whose added flag is false is dropped, and if none is set the
    /// first entry of Gamepad.all becomes current.
    /// </summary>
    private UnityEngine.InputSystem.Gamepad ManageCurrentPad()
    {
        // Switching all new/removed buffers
        var allDevicesThisFrame = UnityEngine.InputSystem.InputSystem.devices;
        var tmp = m_padsLastFrame;
        m_padsLastFrame = m_padsThisFrame;
        m_padsThisFrame = tmp;

        m_padsThisFrame.Clear();
        m_padsThisFrameAdded.Clear();
        m_padsThisFrameRemoved.Clear();
        
        // Process new added, removed
        foreach (var pad in allDevicesThisFrame)
        {
            m_padsThisFrame.Add(pad);
            if (!m_padsLastFrame.Contains(pad))
            {
                m_padsThisFrameAdded.Add(pad);
            }
        }
        foreach (var pad in m_padsLastFrame)
        {
            if (!m_padsThisFrame.Contains(pad))
            {
                m_padsThisFrameRemoved.Add(pad);
            }
        }

        // Logging
        if (m_padsThisFrameAdded.Count > 0 || m_padsThisFrameRemoved.Count > 0)
        {
            var gamepadsToString = MultipleInputDevicesToString(allDevicesThisFrame);
            var padsAddedInfo = "";
            m_padsThisFrameAdded.ForEach(pad => padsAddedInfo += "[Added: " + GetPlatformPadInfoString(pad) + "]\n");
            var padsRemovedInfo = "";
            m_padsThisFrameRemoved.ForEach(pad => padsRemovedInfo += "[Removed: " + GetPlatformPadInfoString(pad) + "]\n");

            DebugLogAtFrame($"{m_padsThisFrame.Count} connected:\n{gamepadsToString}\n{padsAddedInfo}{padsRemovedInfo}");
        }

        // If we disconnect a gamepad, set to null
        if (m_currentGamepad != null && !m_currentGamepad.added)
        {
            DebugLogAtFrame("Current Pad disconnected: " + GetPlatformPadInfoString(m_currentGamepad));
            m_currentGamepad = null;
        }

        if (Switch_ControllerSupportIsActive())
        {
            return null;
        }

        // If the current gamepad is null, pick the first gamepad
        if (m_currentGamepad == null)
        {
            if (UnityEngine.InputSystem.Gamepad.all.Count > 0)
            {
                DebugLogAtFrame("Current pad is null, making current: " + GetPlatformPadInfoString(UnityEngine.InputSystem.Gamepad.all[0]));
                m_currentGamepad = UnityEngine.InputSystem.Gamepad.all[0];
            }
        }

        HandleLogAllGamepads();
        return m_currentGamepad;
    }

    /// <summary>
    /// One bracketed entry per line; an empty array gives an empty string.
    /// </summary>
    private string MultipleInputDevicesToString<T>(
        UnityEngine.InputSystem.Utilities.ReadOnlyArray<T> allInputDevices)
        where T : UnityEngine.InputSystem.InputDevice
    {
        var stringified = "";
        foreach (var device in allInputDevices)
        {
            stringified += GetPlatformPadInfoString(device) + "\n";
        }
        return stringified;
    }

    /// <summary>
    /// Logs all gamepads when a non-debug pad holds the left shoulder and presses the right
    /// shoulder this frame; one such pad is enough.
    /// </summary>
    private void HandleLogAllGamepads()
    {
        bool hasMadeRequest = false;
        foreach (var gamepad in UnityEngine.InputSystem.Gamepad.all)
        {
            if (Switch_IsDebugPad(gamepad) == false &&
                gamepad.leftShoulder.isPressed && gamepad.rightShoulder.wasPressedThisFrame)
            {
                hasMadeRequest = true;
                break;
            }
        }

        if (!hasMadeRequest) return;
        DebugLogAtFrame("Connected Gamepads:\n"
                        + MultipleInputDevicesToString(UnityEngine.InputSystem.Gamepad.all)
                        + "\nCurrent: "
                        + (m_currentGamepad == null ? "null" : GetPlatformPadInfoString(m_currentGamepad)));
    }

    /// <summary>
    /// Brackets the message with markers carrying Time.frameCount, so related log lines can be
    /// matched to one frame.
    /// </summary>
    private void DebugLogAtFrame(string logString)
    {
        UnityEngine.Debug.Log($"\n[Log@{UnityEngine.Time.frameCount}]>>\n{logString}\n[Log@{UnityEngine.Time.frameCount}]<<");
    }

#endregion
}
}
