// Stand-in for Unity's Input System: a gamepad whose controls are set by path, and input actions
// bound to one control each, with only the members that this project calls. It is not Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button
    }

    public static class Gamepad
    {
        internal static readonly Dictionary<string, Vector2> controls = new Dictionary<string, Vector2>();

        /// <summary>
        /// Sets a control such as "&lt;Gamepad&gt;/buttonSouth" to (x, 0) or a stick or the d-pad to
        /// (x, y); those also set their up, down, left and right buttons.
        /// </summary>
        public static void Set(string path, float x, float y = 0)
        {
            controls[path] = new Vector2(x, y);
            if (path.EndsWith("Stick") || path.EndsWith("dpad"))
            {
                controls[path + "/up"] = new Vector2(Math.Max(y, 0), 0);
                controls[path + "/down"] = new Vector2(Math.Max(-y, 0), 0);
                controls[path + "/left"] = new Vector2(Math.Max(-x, 0), 0);
                controls[path + "/right"] = new Vector2(Math.Max(x, 0), 0);
            }
        }

        internal static Vector2 Read(string path)
        {
            return controls.TryGetValue(path, out var value) ? value : Vector2.zero;
        }
    }

    public class InputAction
    {
        const double HOLD_TIME = 0.4;

        internal static readonly List<InputAction> actions = new List<InputAction>();

        public struct CallbackContext
        {
        }

        readonly InputActionType type;
        readonly string binding;
        readonly bool hold;

        bool enabled, inProgress, performedHold;
        double pressedAt;
        Vector2 last;

        public event Action<CallbackContext> started, performed, canceled;

        public InputAction(string name, InputActionType type, string binding, string interactions = null)
        {
            this.type = type;
            this.binding = binding;
            hold = interactions == "hold";
            actions.Add(this);
        }

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = inProgress = performedHold = false;
            last = Vector2.zero;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            return (TValue)(object)(enabled ? Gamepad.Read(binding) : Vector2.zero);
        }

        /// <summary>
        /// A button is pressed from 0.5: it is started and performed then, or with "hold" only
        /// once held for 0.4 s, and canceled on release. A value is started when it leaves zero,
        /// performed on each change and canceled back at zero.
        /// </summary>
        internal void Update(double time)
        {
            if (!enabled)
            {
                return;
            }
            var value = Gamepad.Read(binding);
            bool actuated = type == InputActionType.Button ? value.x >= 0.5f : value.x != 0 || value.y != 0;
            if (actuated && !inProgress)
            {
                inProgress = true;
                pressedAt = time;
                started?.Invoke(new CallbackContext());
                if (!hold)
                {
                    performed?.Invoke(new CallbackContext());
                }
            }
            else if (actuated && type == InputActionType.Value && !value.Equals(last))
            {
                performed?.Invoke(new CallbackContext());
            }
            else if (actuated && hold && !performedHold && time - pressedAt >= HOLD_TIME)
            {
                performedHold = true;
                performed?.Invoke(new CallbackContext());
            }
            else if (!actuated && inProgress)
            {
                inProgress = performedHold = false;
                canceled?.Invoke(new CallbackContext());
            }
            last = value;
        }
    }
}
