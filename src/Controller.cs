/*
 * Declares the keyboard's gamepad bindings as one nested group of input actions, each bound to a
 * single gamepad control path. The sticks and the d-pad are read as two-axis values, and every
 * other control is a button. The four face buttons and select each carry two actions on the same
 * control, a plain one and one with the hold interaction, so a single press can feed both. Every
 * action is created disabled, so none reads or fires until the caller enables it.
 */
using UnityEngine.InputSystem;

/// <summary>
/// The keyboard's input actions and their gamepad bindings, as Unity makes this class from the
/// project's Controller input-actions asset.
/// </summary>
public class Controller
{
    /// <summary>
    /// An instance field, so each new Controller makes its own fresh set of actions instead of
    /// sharing one.
    /// </summary>
    public readonly KeyboardActions Keyboard = new KeyboardActions();

    public class KeyboardActions
    {
        /// <summary>
        /// A Value action returns the whole stick as a Vector2 through ReadValue and reports each
        /// change while it is off centre, where a button action only reports its press and release.
        /// </summary>
        public readonly InputAction KeySelect = new InputAction("KeySelect", InputActionType.Value, "<Gamepad>/leftStick");
        /// <summary>
        /// Caret reads the d-pad as one two-axis value, so a single tap in any direction arrives
        /// through this action.
        /// </summary>
        public readonly InputAction Caret = new InputAction("Caret", InputActionType.Value, "<Gamepad>/dpad");
        public readonly InputAction Scroll = new InputAction("Scroll", InputActionType.Value, "<Gamepad>/rightStick");
        public readonly InputAction KeyPress = new InputAction("KeyPress", InputActionType.Button, "<Gamepad>/buttonSouth");
        /// <summary>
        /// Shares buttonSouth with KeyPress. KeyPress performs on the press itself, but this action
        /// performs only after the button has been held for the hold time. Releasing the button
        /// cancels both.
        /// </summary>
        public readonly InputAction KeyPressHold = new InputAction("KeyPressHold", InputActionType.Button, "<Gamepad>/buttonSouth", "hold");
        public readonly InputAction Backspace = new InputAction("Backspace", InputActionType.Button, "<Gamepad>/buttonWest");
        public readonly InputAction BackspaceHold = new InputAction("BackspaceHold", InputActionType.Button, "<Gamepad>/buttonWest", "hold");
        public readonly InputAction Space = new InputAction("Space", InputActionType.Button, "<Gamepad>/buttonNorth");
        public readonly InputAction SpaceHold = new InputAction("SpaceHold", InputActionType.Button, "<Gamepad>/buttonNorth", "hold");
        public readonly InputAction Enter = new InputAction("Enter", InputActionType.Button, "<Gamepad>/buttonEast");
        public readonly InputAction EnterHold = new InputAction("EnterHold", InputActionType.Button, "<Gamepad>/buttonEast", "hold");
        public readonly InputAction Indent = new InputAction("Indent", InputActionType.Button, "<Gamepad>/select");
        public readonly InputAction IndentHold = new InputAction("IndentHold", InputActionType.Button, "<Gamepad>/select", "hold");
        /// <summary>
        /// Start has only a press action, with no hold variant.
        /// </summary>
        public readonly InputAction Exit = new InputAction("Exit", InputActionType.Button, "<Gamepad>/start");
        /// <summary>
        /// Shift and CAPSLOCK are bound to the clicks of the left and right sticks.
        /// </summary>
        public readonly InputAction Shift = new InputAction("Shift", InputActionType.Button, "<Gamepad>/leftStickPress");
        public readonly InputAction CAPSLOCK = new InputAction("CAPSLOCK", InputActionType.Button, "<Gamepad>/rightStickPress");
        /// <summary>
        /// Shoulders and triggers have plain press actions only.
        /// </summary>
        public readonly InputAction LeftStage = new InputAction("LeftStage", InputActionType.Button, "<Gamepad>/leftShoulder");
        public readonly InputAction RightStage = new InputAction("RightStage", InputActionType.Button, "<Gamepad>/rightShoulder");
        public readonly InputAction LeftTab = new InputAction("LeftTab", InputActionType.Button, "<Gamepad>/leftTrigger");
        public readonly InputAction RightTab = new InputAction("RightTab", InputActionType.Button, "<Gamepad>/rightTrigger");
        /// <summary>
        /// The d-pad directions have only hold actions here, one per direction; the matching quick
        /// taps come through Caret.
        /// </summary>
        public readonly InputAction CaretDownHold = new InputAction("CaretDownHold", InputActionType.Button, "<Gamepad>/dpad/down", "hold");
        public readonly InputAction CaretLeftHold = new InputAction("CaretLeftHold", InputActionType.Button, "<Gamepad>/dpad/left", "hold");
        public readonly InputAction CaretUpHold = new InputAction("CaretUpHold", InputActionType.Button, "<Gamepad>/dpad/up", "hold");
        public readonly InputAction CaretRightHold = new InputAction("CaretRightHold", InputActionType.Button, "<Gamepad>/dpad/right", "hold");
    }
}
