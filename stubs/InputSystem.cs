// Stand-in for Unity's Input System package (not its code): devices with named controls, action maps
// whose actions read their bindings, PlayerInput, pairing and enhanced touch, with only what src/
// calls. The host feeds input with Press, Release and Set; each frame applies the queued events in
// order, and after each one every enabled action re-reads its bindings and raises performed or
// canceled, so a press and release queued for one frame still reach callbacks as two events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Users;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<T> : IReadOnlyList<T>
    {
        readonly T[] items;

        public ReadOnlyArray(T[] items) { this.items = items; }

        public int Count => items?.Length ?? 0;
        public T this[int index] => items[index];
        public T[] ToArray() => (T[])(items ?? new T[0]).Clone();
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(items ?? new T[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal int pressedFrame = -1;
        internal int releasedFrame = -1;

        public bool isPressed => value.x >= 0.5f;
        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;
        public bool wasReleasedThisFrame => releasedFrame == Time.frameCount;
    }

    public class Vector2Control : InputControl
    {
        public Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public enum InputDeviceChange
    {
        Added,
        Removed
    }

    public enum TouchPhase
    {
        None,
        Began,
        Moved,
        Ended,
        Canceled,
        Stationary
    }

    public class InputControl
    {
        internal Vector2 value;

        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
    }

    public class InputDevice : InputControl
    {
        internal readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>();

        public int deviceId { get; internal set; }
        public bool added { get; internal set; }
        public double lastUpdateTime { get; internal set; }

        protected T Control<T>(string controlName) where T : InputControl, new()
        {
            var control = new T { name = controlName, device = this };
            controls[controlName] = control;
            return control;
        }

        public virtual InputControl this[string path] => controls[path];
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; internal set; }

        /// <summary>Any key name gives that key's button, so bindings and hosts can name keys freely.</summary>
        public override InputControl this[string path] => controls.TryGetValue(path, out var key) ? key : Control<ButtonControl>(path);
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; internal set; }
        public static ReadOnlyArray<Gamepad> all => new ReadOnlyArray<Gamepad>(InputSystem.deviceList.OfType<Gamepad>().ToArray());

        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl startButton { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public Vector2Control leftStick { get; }
        public Vector2Control dpad { get; }

        public Gamepad()
        {
            buttonSouth = Control<ButtonControl>("buttonSouth");
            buttonEast = Control<ButtonControl>("buttonEast");
            buttonNorth = Control<ButtonControl>("buttonNorth");
            buttonWest = Control<ButtonControl>("buttonWest");
            startButton = Control<ButtonControl>("start");
            leftShoulder = Control<ButtonControl>("leftShoulder");
            rightShoulder = Control<ButtonControl>("rightShoulder");
            leftStick = Control<Vector2Control>("leftStick");
            dpad = Control<Vector2Control>("dpad");
        }
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public ButtonControl press { get; }

        public Pointer()
        {
            position = Control<Vector2Control>("position");
            delta = Control<Vector2Control>("delta");
            press = Control<ButtonControl>("press");
        }
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; internal set; }

        public ButtonControl leftButton => press;
        public ButtonControl rightButton { get; }

        public Mouse()
        {
            controls["leftButton"] = press;
            rightButton = Control<ButtonControl>("rightButton");
        }
    }

    public class Pen : Pointer
    {
        public static Pen current { get; internal set; }

        public ButtonControl tip => press;

        public Pen() { controls["tip"] = press; }
    }

    public static class InputSystem
    {
        internal static readonly List<InputDevice> deviceList = new List<InputDevice>();
        static readonly List<(InputControl control, Vector2 value)> events = new List<(InputControl, Vector2)>();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        static int nextDeviceId;

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(deviceList.ToArray());

        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var device = new T { name = typeof(T).Name, deviceId = ++nextDeviceId, added = true };
            device.device = device;
            deviceList.Add(device);
            MakeCurrent(device);
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            deviceList.Remove(device);
            device.added = false;
            // Removing the current gamepad makes the last remaining gamepad current here, whereas
            // the package sets Gamepad.current to null. Mouse, Pen and Keyboard current are left
            // as they were even when their device is removed.
            if (Gamepad.current == device) Gamepad.current = deviceList.OfType<Gamepad>().LastOrDefault();
            onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }

        static void MakeCurrent(InputDevice device)
        {
            switch (device)
            {
                case Gamepad gamepad: Gamepad.current = gamepad; break;
                case Mouse mouse: Mouse.current = mouse; break;
                case Pen pen: Pen.current = pen; break;
                case Keyboard keyboard: Keyboard.current = keyboard; break;
            }
        }

        /// <summary>Queues a button press for the next frame.</summary>
        public static void Press(InputControl control) => Set(control, Vector2.one);

        public static void Release(InputControl control) => Set(control, Vector2.zero);

        /// <summary>Queues a new value for a stick, dpad or pointer position for the next frame.</summary>
        public static void Set(InputControl control, Vector2 value) => events.Add((control, value));

        internal static void Update()
        {
            foreach (var pointer in deviceList.OfType<Pointer>()) pointer.delta.value = Vector2.zero;
            var queued = events.ToArray();
            events.Clear();
            foreach (var (control, value) in queued)
            {
                var old = control.value;
                control.value = value;
                if (control is ButtonControl button)
                {
                    if (old.x < 0.5f && value.x >= 0.5f) button.pressedFrame = Time.frameCount;
                    if (old.x >= 0.5f && value.x < 0.5f) button.releasedFrame = Time.frameCount;
                }
                if (control.device is Pointer pointer && control == pointer.position) pointer.delta.value += value - old;
                control.device.lastUpdateTime = Time.realtimeSinceStartup;
                MakeCurrent(control.device);
                foreach (var action in enabledActions.ToArray()) action.Evaluate();
            }
        }

        /// <summary>Finds the controls a path such as "&lt;Gamepad&gt;/buttonSouth" names on the present devices.</summary>
        internal static IEnumerable<InputControl> Resolve(string path)
        {
            var split = path.IndexOf('/');
            // Only a one-level "<Layout>/control" path is understood, and the layout matches the
            // device's class or a base class name. The package's paths also accept usages,
            // wildcards, device names and nested controls.
            var layout = path.Substring(1, split - 2);
            var controlName = path.Substring(split + 1);
            foreach (var device in deviceList.ToArray())
            {
                for (var type = device.GetType(); type != typeof(InputDevice); type = type.BaseType)
                {
                    if (type.Name == layout)
                    {
                        yield return device[controlName];
                        break;
                    }
                }
            }
        }

        internal static void Reset()
        {
            deviceList.Clear();
            events.Clear();
            enabledActions.Clear();
            onDeviceChange = null;
            Gamepad.current = null;
            Mouse.current = null;
            Pen.current = null;
            Keyboard.current = null;
            EnhancedTouch.Touch.touches.Clear();
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        public readonly List<InputActionMap> actionMaps = new List<InputActionMap>();

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap { name = name, asset = this };
            actionMaps.Add(map);
            return map;
        }

        /// <summary>
        /// Only an exact, case-sensitive name matches here, in this lookup and in FindAction. The
        /// package also accepts IDs and compares names without regard to case.
        /// </summary>
        public InputActionMap FindActionMap(string nameOrId) => actionMaps.FirstOrDefault(m => m.name == nameOrId);

        /// <summary>"Map/Action" names one map's action; a bare name searches every map.</summary>
        public InputAction FindAction(string actionNameOrId)
        {
            var split = actionNameOrId.IndexOf('/');
            if (split >= 0) return FindActionMap(actionNameOrId.Substring(0, split))?.actions.FirstOrDefault(a => a.name == actionNameOrId.Substring(split + 1));
            return actionMaps.SelectMany(m => m.actions).FirstOrDefault(a => a.name == actionNameOrId);
        }

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId);
    }

    public class InputActionMap
    {
        public readonly List<InputAction> actions = new List<InputAction>();

        public string name { get; internal set; }
        public InputActionAsset asset { get; internal set; }
        public bool enabled => actions.Any(a => a.enabled);

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var action = new InputAction(name, type) { actionMap = this };
            if (binding != null) action.AddBinding(binding);
            actions.Add(action);
            return action;
        }

        public void Enable() => actions.ForEach(a => a.Enable());
        public void Disable() => actions.ForEach(a => a.Disable());
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action) => new InputActionReference { action = action };
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
            public T ReadValue<T>() where T : struct => action.ReadValue<T>();
        }

        public struct CompositeSyntax
        {
            internal Dictionary<string, string> parts;

            /// <summary>Adds one part (Up, Down, Left or Right) of a 2DVector composite.</summary>
            public CompositeSyntax With(string name, string binding)
            {
                parts[name] = binding;
                return this;
            }
        }

        readonly List<string> bindings = new List<string>();
        readonly List<Dictionary<string, string>> composites = new List<Dictionary<string, string>>();
        Vector2 value;
        int performedFrame = -1;

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public bool triggered => performedFrame == Time.frameCount;

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value)
        {
            this.name = name;
            this.type = type;
        }

        public void AddBinding(string path) => bindings.Add(path);

        public CompositeSyntax AddCompositeBinding(string composite)
        {
            // The composite name is ignored, so every composite is read as a 2DVector built from
            // its Up, Down, Left and Right parts.
            var parts = new Dictionary<string, string>();
            composites.Add(parts);
            return new CompositeSyntax { parts = parts };
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            InputSystem.enabledActions.Add(this);
        }

        public void Disable()
        {
            // Disabling raises no canceled event here, whereas the package cancels an action that
            // is in progress when it is disabled.
            enabled = false;
            InputSystem.enabledActions.Remove(this);
        }

        bool isVector => composites.Count > 0 || bindings.SelectMany(InputSystem.Resolve).Any(c => c is Vector2Control);

        public T ReadValue<T>() where T : struct
        {
            if (typeof(T) == typeof(Vector2)) return (T)(object)value;
            // Reading a float from a vector action gives its magnitude here, whereas the package
            // throws for a value type the action's controls do not produce.
            return (T)(object)(isVector ? value.magnitude : value.x);
        }

        /// <summary>
        /// A button action is performed when its strongest control crosses the press point and
        /// canceled when it falls back; a vector action is performed on every change to a non-zero
        /// value and canceled when it returns to zero.
        /// </summary>
        internal void Evaluate()
        {
            var next = Vector2.zero;
            foreach (var control in bindings.SelectMany(InputSystem.Resolve))
            {
                if (control.value.sqrMagnitude > next.sqrMagnitude) next = control.value;
            }
            foreach (var parts in composites)
            {
                float Part(string part) => parts.TryGetValue(part, out var path) && InputSystem.Resolve(path).Any(c => c.value.x >= 0.5f) ? 1f : 0f;
                // The result is not normalized, so Up and Right together give (1, 1). The
                // package's 2DVector composite normalizes digital input by default, giving about
                // (0.707, 0.707).
                var composite = new Vector2(Part("Right") - Part("Left"), Part("Up") - Part("Down"));
                if (composite.sqrMagnitude > next.sqrMagnitude) next = composite;
            }
            var previous = value;
            value = next;
            var context = new CallbackContext { action = this };
            // PassThrough is treated like Value here. The package performs a pass-through action
            // on every change of value, zero included.
            if (type == InputActionType.Button || !isVector)
            {
                var wasPressed = previous.magnitude >= 0.5f;
                var pressed = next.magnitude >= 0.5f;
                if (pressed && !wasPressed) Perform(context);
                else if (!pressed && wasPressed) canceled?.Invoke(context);
            }
            else if (next != previous)
            {
                if (next != Vector2.zero) Perform(context);
                else canceled?.Invoke(context);
            }
        }

        void Perform(CallbackContext context)
        {
            performedFrame = Time.frameCount;
            performed?.Invoke(context);
        }
    }

    /// <summary>Holds the actions; enabling it turns on the default map, as the engine's component does.</summary>
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
        public string defaultActionMap;

        public InputUser user { get; } = new InputUser();
        public ReadOnlyArray<InputDevice> devices => user.pairedDevices;
        public string currentControlScheme { get; private set; }

        void OnEnable() => actions?.FindActionMap(defaultActionMap)?.Enable();

        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            // The devices are ignored and true is always returned. The package pairs the given
            // devices with the user and can fail for an unknown scheme.
            currentControlScheme = controlScheme;
            return true;
        }
    }
}

namespace UnityEngine.InputSystem.Users
{
    public class InputUser
    {
        readonly List<InputDevice> paired = new List<InputDevice>();

        public ReadOnlyArray<InputDevice> pairedDevices => new ReadOnlyArray<InputDevice>(paired.ToArray());

        public static InputUser PerformPairingWithDevice(InputDevice device, InputUser user = null)
        {
            user ??= new InputUser();
            if (!user.paired.Contains(device)) user.paired.Add(device);
            return user;
        }

        public void UnpairDevice(InputDevice device) => paired.Remove(device);
    }
}

namespace UnityEngine.InputSystem.Switch
{
    public class SwitchProControllerHID : Gamepad
    {
    }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class EnhancedTouchSupport
    {
        public static bool enabled { get; private set; }

        public static void Enable() => enabled = true;
        public static void Disable() => enabled = false;
    }

    /// <summary>
    /// The stand-in has no touchscreen, so no touch is ever active; the type is here for the code that
    /// reads touches.
    /// </summary>
    public class Touch
    {
        internal static readonly List<Touch> touches = new List<Touch>();

        /// <summary>
        /// With enhanced touch disabled this gives an empty array, whereas the package throws
        /// InvalidOperationException.
        /// </summary>
        public static ReadOnlyArray<Touch> activeTouches => new ReadOnlyArray<Touch>(EnhancedTouchSupport.enabled ? touches.ToArray() : new Touch[0]);

        public int touchId { get; internal set; }
        public Vector2 screenPosition { get; internal set; }
        public Vector2 startScreenPosition { get; internal set; }
        public double startTime { get; internal set; }
        public Vector2 delta { get; internal set; }
        public TouchPhase phase { get; internal set; }
        public bool isTap { get; internal set; }
        public bool isInProgress => phase == TouchPhase.Began || phase == TouchPhase.Moved || phase == TouchPhase.Stationary;
    }
}
