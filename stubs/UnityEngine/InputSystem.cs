// Stand-in for Unity's Input System (UnityEngine.InputSystem): InputAction, InputActionMap, Mouse; devices are driven by the host through InputHost (stand-in only).
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            private readonly InputAction _action;

            internal CallbackContext(InputAction action)
            {
                _action = action;
            }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return _action != null ? _action.ReadValue<TValue>() : default;
            }
        }

        private readonly string _binding;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            _binding = binding;
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name { get; }
        public InputActionType type { get; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public bool enabled => phase != InputActionPhase.Disabled;

        internal string bindingPath => _binding;

        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            // A Value action waits here for the next change of its control, whereas Unity runs an
            // initial state check on enable and starts and performs a Value action whose control
            // is already actuated.
            phase = InputActionPhase.Waiting;
            InputHost.Register(this);
        }

        // An action in progress is canceled as it is disabled.
        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            bool inProgress = phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
            phase = InputActionPhase.Disabled;
            InputHost.Unregister(this);
            if (inProgress)
            {
                Raise(canceled);
            }
        }

        internal void Forget()
        {
            phase = InputActionPhase.Disabled;
        }

        // The bound control's current value while enabled, else the default.
        public TValue ReadValue<TValue>() where TValue : struct
        {
            return enabled ? InputHost.ReadControl<TValue>(_binding, name) : default;
        }

        // Button: press point 0.5 gives started and performed, release gives canceled. Value:
        // started at the first actuation, performed on each change, canceled back at the default.
        // PassThrough: performed on every change.
        internal void ControlChanged(object value)
        {
            if (type == InputActionType.PassThrough)
            {
                phase = InputActionPhase.Performed;
                Raise(performed);
                return;
            }
            // A button counts as released as soon as it drops below 0.5 here, whereas Unity's
            // default settings release it only below 75% of the press point, i.e. under 0.375.
            bool actuated = type == InputActionType.Button
                ? value is float f && f >= 0.5f
                : !InputHost.IsDefault(value);
            bool inProgress = phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
            if (actuated)
            {
                if (type == InputActionType.Button && inProgress)
                {
                    return;
                }
                if (!inProgress)
                {
                    phase = InputActionPhase.Started;
                    Raise(started);
                }
                if (phase == InputActionPhase.Started)
                {
                    phase = InputActionPhase.Performed;
                    Raise(performed);
                }
                else if (type == InputActionType.Value && enabled)
                {
                    Raise(performed);
                }
            }
            else if (inProgress)
            {
                phase = InputActionPhase.Canceled;
                Raise(canceled);
                if (phase == InputActionPhase.Canceled)
                {
                    phase = InputActionPhase.Waiting;
                }
            }
        }

        // Each callback runs on its own; an exception is logged and the rest still run.
        private void Raise(Action<CallbackContext> callbacks)
        {
            if (callbacks == null)
            {
                return;
            }
            var context = new CallbackContext(this);
            foreach (Action<CallbackContext> callback in callbacks.GetInvocationList())
            {
                try
                {
                    callback(context);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public class InputActionMap
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }

        internal void Add(InputAction action)
        {
            _actions.Add(action);
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            foreach (InputAction action in _actions)
            {
                // Only the action name is matched, ignoring case, whereas Unity's FindAction also
                // accepts an action ID and a "map/action" path.
                if (string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase))
                {
                    return action;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException($"No action with name '{actionNameOrId}' in map '{name}'", nameof(actionNameOrId));
            }
            return null;
        }

        public void Enable()
        {
            foreach (InputAction action in _actions)
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputAction action in _actions)
            {
                action.Disable();
            }
        }
    }

    public static class InputActionSetupExtensions
    {
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            // No checks are made here, whereas Unity's AddAction throws on an empty or duplicate
            // action name and when the map is enabled.
            var action = new InputAction(name, type, binding);
            map.Add(action);
            return action;
        }
    }

    public class InputControl<TValue> where TValue : struct
    {
        internal InputControl(string path)
        {
            this.path = path;
        }

        public string path { get; }

        public TValue ReadValue()
        {
            return InputHost.ReadControl<TValue>(path, null);
        }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2Control(string path) : base(path)
        {
        }
    }

    // The pointer is the mouse: its position is the host's pointer position.
    public class Mouse
    {
        /// <summary>
        /// This is always a Mouse here, whereas Unity's Mouse.current is null until a mouse device
        /// has been added.
        /// </summary>
        public static Mouse current { get; } = new Mouse();

        public Vector2Control position { get; } = new Vector2Control(InputHost.PointerPosition);
    }

    // Host-facing device driver (stand-in only). Each change raises the events of every enabled
    // action bound to the changed control, after all values of the call are set.
    public static class InputHost
    {
        internal const string PointerPosition = "<Pointer>/position";
        internal const string PointerPress = "<Pointer>/press";
        internal const string SecondTouchPosition = "<Touchscreen>/touch1/position";
        internal const string SecondTouchPress = "<Touchscreen>/touch1/press";
        internal const string MouseScroll = "<Mouse>/scroll";
        internal const string MouseScrollX = "<Mouse>/scroll/x";
        internal const string MouseScrollY = "<Mouse>/scroll/y";

        private static readonly Dictionary<string, object> _controls = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<InputAction> _enabledActions = new List<InputAction>();

        static InputHost()
        {
            Reset();
        }

        public static void SetPointer(Vector2 position, bool pressed)
        {
            Change((PointerPosition, position), (PointerPress, pressed ? 1f : 0f));
        }

        public static void SetSecondTouch(Vector2 position, bool pressed)
        {
            Change((SecondTouchPosition, position), (SecondTouchPress, pressed ? 1f : 0f));
        }

        // A per-frame delta: EndFrame sets it back to zero.
        public static void Scroll(Vector2 delta)
        {
            Change((MouseScroll, delta), (MouseScrollX, delta.x), (MouseScrollY, delta.y));
        }

        // Presses and releases a button control, e.g. "<Keyboard>/escape".
        public static void PressKey(string path)
        {
            Change((path, 1f));
            Change((path, 0f));
        }

        // Resets the per-frame deltas (the mouse wheel); call once at the end of every frame.
        public static void EndFrame()
        {
            Change((MouseScroll, Vector2.zero), (MouseScrollX, 0f), (MouseScrollY, 0f));
        }

        // All controls back to rest and every action left disabled without callbacks, e.g. between tests.
        public static void Reset()
        {
            foreach (InputAction action in _enabledActions)
            {
                action.Forget();
            }
            _enabledActions.Clear();
            _controls.Clear();
            _controls[PointerPosition] = Vector2.zero;
            _controls[PointerPress] = 0f;
            _controls[SecondTouchPosition] = Vector2.zero;
            _controls[SecondTouchPress] = 0f;
            _controls[MouseScroll] = Vector2.zero;
            _controls[MouseScrollX] = 0f;
            _controls[MouseScrollY] = 0f;
            _controls["<Keyboard>/escape"] = 0f;
        }

        internal static void Register(InputAction action)
        {
            _enabledActions.Add(action);
        }

        internal static void Unregister(InputAction action)
        {
            _enabledActions.Remove(action);
        }

        internal static bool IsDefault(object value)
        {
            return value == null
                || (value is float f && f == 0f)
                || (value is Vector2 v && v.x == 0f && v.y == 0f);
        }

        internal static TValue ReadControl<TValue>(string path, string actionName) where TValue : struct
        {
            if (path == null || !_controls.TryGetValue(path, out object value))
            {
                return default;
            }
            if (value is TValue result)
            {
                return result;
            }
            // A float control read as bool gives true at 0.5 or more, whereas Unity throws when
            // ReadValue<bool> is used on a float button control.
            if (typeof(TValue) == typeof(bool) && value is float f)
            {
                return (TValue)(object)(f >= 0.5f);
            }
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from control '{path}'"
                + (actionName != null ? $" bound to action '{actionName}'" : "")
                + $" (control value type is '{value.GetType().Name}')");
        }

        private static void Change(params (string path, object value)[] changes)
        {
            var changed = new List<string>();
            foreach ((string path, object value) in changes)
            {
                if (_controls.TryGetValue(path, out object old) && Equals(old, value))
                {
                    continue;
                }
                _controls[path] = value;
                changed.Add(path);
            }
            // Actions react inside the host call that changed the control, whereas Unity queues
            // device events and runs action callbacks during its input update in the player loop.
            foreach (string path in changed)
            {
                foreach (InputAction action in _enabledActions.ToArray())
                {
                    if (action.enabled && string.Equals(action.bindingPath, path, StringComparison.OrdinalIgnoreCase))
                    {
                        action.ControlChanged(_controls[path]);
                    }
                }
            }
        }
    }
}
