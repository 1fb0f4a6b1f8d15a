/*
 * Drives an on-screen radial keyboard from a gamepad-style Controller and sends the chosen
 * characters and caret moves to a TextManager. Each frame, Update polls the stick and d-pad and
 * converts the stick to polar form to pick one of nine keys. It also moves a cursor, edge-detects
 * d-pad presses, derives the character stage from two stage buttons and starts repeat coroutines
 * for any held action. Button callbacks either act at once or only set flags that Update reads
 * later. The typed character is always looked up as keyboards[tab, stage, key], so any change to
 * tab, stage, shift or caps lock must be followed by OnKeyboardChange to keep the key labels in
 * step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Inspector lists are indexed by fixed numbers in the code below. The keys list needs nine entries
/// in the same order as each keyboards row, and each needs an Image and a TextMeshProUGUI child.
/// The buttons list needs at least ten entries, dpad five, capitals four and tabsText five.
/// </summary>
public class KeyboardManager : MonoBehaviour
{
    /// <summary>
    /// Moved each frame by Cursor to follow the selection stick.
    /// </summary>
    [SerializeField]
    GameObject cursor;

    /// <summary>
    /// The nine key objects in reading order of a 3x3 grid: top-left is 0, centre is 4 and
    /// bottom-right is 8.
    /// </summary>
    [SerializeField]
    List<GameObject> keys = new List<GameObject>();
    /// <summary>
    /// Built in Awake and index-aligned with keys. KeySelect tints the selected background white
    /// and returns the previous one to gray.
    /// </summary>
    List<Image> keysBG = new List<Image>();
    /// <summary>
    /// Built in Awake and index-aligned with keys. OnKeyboardChange rewrites these nine labels.
    /// </summary>
    List<TextMeshProUGUI> keysText = new List<TextMeshProUGUI>();

    [SerializeField]
    TextManager textManager;

    /// <summary>
    /// Indexed as [tab, stage, key], giving 2 tabs, 4 stages and 9 keys. For example, tab 0, stage
    /// 0, key 2 (stick up-right) is 'h', and key 4 (stick centred) is 'e'. The two-argument entries
    /// give the case pair passed to GetChar, while the number tab uses single-character entries.
    /// </summary>
    readonly Keyboard.Char[,,] keyboards = new Keyboard.Char[,,]
    {
        {
            {
                new Keyboard.Char('c', 'C'), new Keyboard.Char('t', 'T'), new Keyboard.Char('h', 'H'),
                new Keyboard.Char('s', 'S'), new Keyboard.Char('e', 'E'), new Keyboard.Char('r', 'R'),
                new Keyboard.Char('o', 'O'), new Keyboard.Char('a', 'A'), new Keyboard.Char('n', 'N')
            },
            {
                new Keyboard.Char('d', 'D'), new Keyboard.Char('w', 'W'), new Keyboard.Char('l', 'L'),
                new Keyboard.Char('i', 'I'), new Keyboard.Char('m', 'M'), new Keyboard.Char('f', 'F'),
                new Keyboard.Char('g', 'G'), new Keyboard.Char('u', 'U'), new Keyboard.Char('b', 'B')
            },
            {
                new Keyboard.Char('j', 'J'), new Keyboard.Char('k', 'K'), new Keyboard.Char('x', 'X'),
                new Keyboard.Char('p', 'P'), new Keyboard.Char('y', 'Y'), new Keyboard.Char('v', 'V'),
                new Keyboard.Char('q', 'Q'), new Keyboard.Char('z', 'Z'), new Keyboard.Char('\n', '\n')
            },
            {
                new Keyboard.Char('\'', '\"'), new Keyboard.Char('!', '\\'), new Keyboard.Char('-', '_'),
                new Keyboard.Char(',', '@'), new Keyboard.Char('.', '('), new Keyboard.Char('?', ')'),
                new Keyboard.Char('*', '/'), new Keyboard.Char(';', ':'), new Keyboard.Char('+', '=')
            }
        },
        {
            {
                new Keyboard.Char('1'), new Keyboard.Char('2'), new Keyboard.Char('3'),
                new Keyboard.Char('4'), new Keyboard.Char('5'), new Keyboard.Char('6'),
                new Keyboard.Char('7'), new Keyboard.Char('8'), new Keyboard.Char('9')
            },
            {
                new Keyboard.Char('+'), new Keyboard.Char('.'), new Keyboard.Char('*'),
                new Keyboard.Char('$'), new Keyboard.Char('0'), new Keyboard.Char(','),
                new Keyboard.Char('-'), new Keyboard.Char('='), new Keyboard.Char('/')
            },
            {
                new Keyboard.Char('#'), new Keyboard.Char('%'), new Keyboard.Char('^'),
                new Keyboard.Char('&'), new Keyboard.Char('|'), new Keyboard.Char('`'),
                new Keyboard.Char('\\'), new Keyboard.Char('-'), new Keyboard.Char('~')
            },
            {
                new Keyboard.Char('['), new Keyboard.Char(']'), new Keyboard.Char('<'),
                new Keyboard.Char('('), new Keyboard.Char(')'), new Keyboard.Char('>'),
                new Keyboard.Char('{'), new Keyboard.Char('}'), new Keyboard.Char(';')
            }
        }
    };

    /// <summary>
    /// Display names for the tabs. OnTabChange wraps with tabs.Length while tab itself wraps with
    /// keyboards.GetLength(0), so both lengths must stay equal (both are 2 here).
    /// </summary>
    readonly string[] tabs = new string[]{"abc", "123"};

    /// <summary>
    /// Five tab labels with the current tab at index 2, later tabs at 3 and 4, and earlier tabs at
    /// 1 and 0.
    /// </summary>
    [SerializeField]
    List<TextMeshProUGUI> tabsText = new List<TextMeshProUGUI>();

    /// <summary>
    /// Button highlights go to alpha 1 on press and 0.5 on release. The indices used are 0 key
    /// press, 1 backspace, 2 space, 4 indent, 5 enter, 6 left stage, 7 right stage, 8 left tab and
    /// 9 right tab.
    /// </summary>
    [SerializeField]
    List<Image> buttons = new List<Image>();

    /// <summary>
    /// Index 0 is the d-pad base image, and 1 to 4 are the down, left, up and right highlights that
    /// Caret shows and hides.
    /// </summary>
    [SerializeField]
    List<Image> dpad = new List<Image>();

    /// <summary>
    /// Indices 0 and 1 are the shift off and on indicators; 2 and 3 are the caps lock off and on
    /// indicators. Exactly one of each pair is active after a toggle.
    /// </summary>
    [SerializeField]
    List<GameObject> capitals = new List<GameObject>();

    /// <summary>
    /// The tab is 0..1, and the stage is 0..3, chosen by Stage. The key is 0..8, chosen by
    /// KeySelect, and starts at 0.
    /// </summary>
    int tab, stage, key;

    Controller controls;

    /// <summary>
    /// Read by polling in Update instead of through callbacks.
    /// </summary>
    InputAction keySelect, caretMove, scroll;

    /// <summary>
    /// Shift is one-shot and cleared after a character is typed, while capslock stays until toggled
    /// again. The stage flags track whether each stage button is currently down.
    /// </summary>
    bool shift, capslock, leftStage, rightStage;

    /// <summary>
    /// Seconds each repeat coroutine waits before it may run again, so a held action fires about
    /// every 0.06 s plus up to one frame.
    /// </summary>
    const float REPEAT_RATE = 0.06f;
    /// <summary>
    /// Set by the performed callbacks of the Hold actions and cleared on cancel. Held turns each
    /// flag into repeated actions.
    /// </summary>
    bool keyPressHeld, backspaceHeld, spaceHeld, indentHeld, enterHeld;
    bool caretDownHeld, caretLeftHeld, caretUpHeld, caretRightHeld;

    /// <summary>
    /// One flag per repeat coroutine, true while it is running, so Held never starts a second copy.
    /// The order is caret down, left, up and right, then key press, backspace, space, indent and
    /// enter.
    /// </summary>
    bool[] heldFlags = new bool[9];

    /// <summary>
    /// The polar form holds the radius in x and the angle in radians in y, within [0, 2π).
    /// </summary>
    Vector2 keySelectCartesian, keySelectPolar;
    public Vector2 caretDpad;
    /// <summary>
    /// Last d-pad direction handled on each axis (-1, 0 or 1), so a single d-pad push moves the
    /// caret once rather than every frame.
    /// </summary>
    Vector2Int caretHandling;
    
    Vector2 scrollVector;


    /// <summary>
    /// Runs before OnEnable and Start, so controls exists when OnEnable subscribes and keysText is
    /// filled before Start labels the keys.
    /// </summary>
    private void Awake()
    {
        controls = new Controller();
        caretHandling = Vector2Int.zero;

        for (int i = 0; i < keys.Count; i++)
        {
            keysBG.Add(keys[i].GetComponent<Image>());
            keysText.Add(keys[i].GetComponentInChildren<TextMeshProUGUI>());
        }
    }

    /// <summary>
    /// Labels the keys for the starting tab and stage. Tab labels are left as set in the scene
    /// until the first tab switch.
    /// </summary>
    private void Start()
    {
        OnKeyboardChange();
    }

    /// <summary>
    /// Single-press actions act on started, so they fire as soon as the button goes down. Caps lock
    /// acts on performed, and the canceled callbacks handle releases. Every subscription here is
    /// removed in OnDisable, so re-enabling the component does not add duplicate handlers.
    /// </summary>
    private void OnEnable()
    {
        keySelect = controls.Keyboard.KeySelect;
        caretMove = controls.Keyboard.Caret;
        scroll = controls.Keyboard.Scroll;

        keySelect.Enable();
        caretMove.Enable();
        scroll.Enable();

        controls.Keyboard.KeyPress.started += OnKeyPressed;
        controls.Keyboard.Backspace.started += OnBackspace;
        controls.Keyboard.Space.started += OnSpace;
        controls.Keyboard.Exit.started += OnExit;
        controls.Keyboard.Indent.started += OnIndent;
        controls.Keyboard.Enter.started += OnEnter;
        controls.Keyboard.Shift.started += OnShift;
        controls.Keyboard.CAPSLOCK.performed += OnCapsLock;
        controls.Keyboard.LeftStage.started += OnLeftStage;
        controls.Keyboard.LeftStage.canceled += OnLeftStageReleased;
        controls.Keyboard.RightStage.started += OnRightStage;
        controls.Keyboard.RightStage.canceled += OnRightStageReleased;
        controls.Keyboard.LeftTab.started += OnLeftTab;
        controls.Keyboard.LeftTab.canceled += OnLeftTabReleased;
        controls.Keyboard.RightTab.started += OnRightTab;
        controls.Keyboard.RightTab.canceled += OnRightTabReleased;

        controls.Keyboard.CaretDownHold.performed += OnCaretDownHeld;
        controls.Keyboard.CaretDownHold.canceled += OnCaretDownReleased;
        controls.Keyboard.CaretLeftHold.performed += OnCaretLeftHeld;
        controls.Keyboard.CaretLeftHold.canceled += OnCaretLeftReleased;
        controls.Keyboard.CaretUpHold.performed += OnCaretUpHeld;
        controls.Keyboard.CaretUpHold.canceled += OnCaretUpReleased;
        controls.Keyboard.CaretRightHold.performed += OnCaretRightHeld;
        controls.Keyboard.CaretRightHold.canceled += OnCaretRightReleased;
        controls.Keyboard.KeyPressHold.performed += OnKeyPressedHeld;
        controls.Keyboard.KeyPressHold.canceled += OnKeyPressedReleased;
        controls.Keyboard.BackspaceHold.performed += OnBackspaceHeld;
        controls.Keyboard.BackspaceHold.canceled += OnBackspaceReleased;
        controls.Keyboard.SpaceHold.performed += OnSpaceHeld;
        controls.Keyboard.SpaceHold.canceled += OnSpaceReleased;
        controls.Keyboard.IndentHold.performed += OnIndentHeld;
        controls.Keyboard.IndentHold.canceled += OnIndentReleased;
        controls.Keyboard.EnterHold.performed += OnEnterHeld;
        controls.Keyboard.EnterHold.canceled += OnEnterReleased;

        controls.Keyboard.KeyPress.Enable();
        controls.Keyboard.Backspace.Enable();
        controls.Keyboard.Space.Enable();
        controls.Keyboard.Exit.Enable();
        controls.Keyboard.Indent.Enable();
        controls.Keyboard.Enter.Enable();
        controls.Keyboard.Shift.Enable();
        controls.Keyboard.CAPSLOCK.Enable();
        controls.Keyboard.LeftStage.Enable();
        controls.Keyboard.RightStage.Enable();
        controls.Keyboard.LeftTab.Enable();
        controls.Keyboard.RightTab.Enable();

        controls.Keyboard.CaretDownHold.Enable();
        controls.Keyboard.CaretLeftHold.Enable();
        controls.Keyboard.CaretUpHold.Enable();
        controls.Keyboard.CaretRightHold.Enable();
        controls.Keyboard.KeyPressHold.Enable();
        controls.Keyboard.BackspaceHold.Enable();
        controls.Keyboard.SpaceHold.Enable();
        controls.Keyboard.IndentHold.Enable();
        controls.Keyboard.EnterHold.Enable();
    }

    /// <summary>
    /// Mirrors OnEnable exactly: it disables the polled actions, then unsubscribes and disables
    /// each callback action.
    /// </summary>
    private void OnDisable()
    {
        keySelect.Disable();
        caretMove.Disable();
        scroll.Disable();

        controls.Keyboard.KeyPress.started -= OnKeyPressed;
        controls.Keyboard.Backspace.started -= OnBackspace;
        controls.Keyboard.Space.started -= OnSpace;
        controls.Keyboard.Exit.started -= OnExit;
        controls.Keyboard.Indent.started -= OnIndent;
        controls.Keyboard.Enter.started -= OnEnter;
        controls.Keyboard.Shift.started -= OnShift;
        controls.Keyboard.CAPSLOCK.performed -= OnCapsLock;
        controls.Keyboard.LeftStage.started -= OnLeftStage;
        controls.Keyboard.LeftStage.canceled -= OnLeftStageReleased;
        controls.Keyboard.RightStage.started -= OnRightStage;
        controls.Keyboard.RightStage.canceled -= OnRightStageReleased;
        controls.Keyboard.LeftTab.started -= OnLeftTab;
        controls.Keyboard.LeftTab.canceled -= OnLeftTabReleased;
        controls.Keyboard.RightTab.started -= OnRightTab;
        controls.Keyboard.RightTab.canceled -= OnRightTabReleased;

        controls.Keyboard.CaretDownHold.performed -= OnCaretDownHeld;
        controls.Keyboard.CaretDownHold.canceled -= OnCaretDownReleased;
        controls.Keyboard.CaretLeftHold.performed -= OnCaretLeftHeld;
        controls.Keyboard.CaretLeftHold.canceled -= OnCaretLeftReleased;
        controls.Keyboard.CaretUpHold.performed -= OnCaretUpHeld;
        controls.Keyboard.CaretUpHold.canceled -= OnCaretUpReleased;
        controls.Keyboard.CaretRightHold.performed -= OnCaretRightHeld;
        controls.Keyboard.CaretRightHold.canceled -= OnCaretRightReleased;
        controls.Keyboard.KeyPressHold.performed -= OnKeyPressedHeld;
        controls.Keyboard.KeyPressHold.canceled -= OnKeyPressedReleased;
        controls.Keyboard.BackspaceHold.performed -= OnBackspaceHeld;
        controls.Keyboard.BackspaceHold.canceled -= OnBackspaceReleased;
        controls.Keyboard.SpaceHold.performed -= OnSpaceHeld;
        controls.Keyboard.SpaceHold.canceled -= OnSpaceReleased;
        controls.Keyboard.IndentHold.performed -= OnIndentHeld;
        controls.Keyboard.IndentHold.canceled -= OnIndentReleased;
        controls.Keyboard.EnterHold.performed -= OnEnterHeld;
        controls.Keyboard.EnterHold.canceled -= OnEnterReleased;

        controls.Keyboard.KeyPress.Disable();
        controls.Keyboard.Backspace.Disable();
        controls.Keyboard.Space.Disable();
        controls.Keyboard.Exit.Disable();
        controls.Keyboard.Indent.Disable();
        controls.Keyboard.Enter.Disable();
        controls.Keyboard.Shift.Disable();
        controls.Keyboard.CAPSLOCK.Disable();
        controls.Keyboard.LeftStage.Disable();
        controls.Keyboard.RightStage.Disable();
        controls.Keyboard.LeftTab.Disable();
        controls.Keyboard.RightTab.Disable();

        controls.Keyboard.CaretDownHold.Disable();
        controls.Keyboard.CaretLeftHold.Disable();
        controls.Keyboard.CaretUpHold.Disable();
        controls.Keyboard.CaretRightHold.Disable();
        controls.Keyboard.KeyPressHold.Disable();
        controls.Keyboard.BackspaceHold.Disable();
        controls.Keyboard.SpaceHold.Disable();
        controls.Keyboard.IndentHold.Disable();
        controls.Keyboard.EnterHold.Disable();
    }

    /// <summary>
    /// Input is read first so that KeySelect, Caret, Stage and Held all see the same frame's
    /// values. Held runs last, so a repeating key press uses the key and stage chosen this frame.
    /// </summary>
    private void Update()
    {
        keySelectCartesian = keySelect.ReadValue<Vector2>();
        // Radius is the stick length. The angle adds π when x < 0, or 2π when only y < 0, to move
        // atan's (-π/2, π/2) into [0, 2π). For example, (-0.7, 0.7) gives atan(-1) = -π/4, plus π
        // = 3π/4. When x is 0 the division gives ±infinity, so (0, 1) yields π/2 and (0, -1)
        // yields 3π/2.
        keySelectPolar = new Vector2(
            Mathf.Sqrt(Mathf.Pow(keySelectCartesian.x, 2) + Mathf.Pow(keySelectCartesian.y, 2)),
            Mathf.Atan(keySelectCartesian.y / keySelectCartesian.x) + Mathf.PI * ((keySelectCartesian.x < 0 ? 1 : (keySelectCartesian.y < 0 ? 2 : 0)))
        );

        caretDpad = caretMove.ReadValue<Vector2>();

        KeySelect();
        Cursor();
        Caret();
        Stage();
        Held();
    }

    /// <summary>
    /// A full tilt of length 1 places the cursor 87 local units from its parent's origin, in the
    /// stick's direction.
    /// </summary>
    private void Cursor()
    {
        cursor.transform.localPosition = new Vector3(keySelectCartesian.x * 87, keySelectCartesian.y * 87, 0);
    }

    /// <summary>
    /// Maps the stick to the 3x3 grid. Within the dead zone it selects the centre key 4; otherwise
    /// it splits the circle into eight 45° sectors centred on right (5), up-right (2), up (1),
    /// up-left (0), left (3), down-left (6), down (7) and down-right (8). For example, 3π/4 lands
    /// in the (5π/8, 7π/8] sector and selects key 0, while 7π/4 selects key 8.
    /// </summary>
    private void KeySelect()
    {
        int newKey = -1;

        // A tilt shorter than one third of full deflection counts as centred, which also covers
        // the (0, 0) stick, whose angle is not a number.
        if (Mathf.Abs(keySelectPolar.x) < 0.333333f)
        {
            newKey = 4; // center
        }
        else if (keySelectPolar.y <= Mathf.PI / 8 || keySelectPolar.y > 2 * Mathf.PI - Mathf.PI / 8)
        {
            // The right sector wraps around zero, covering angles up to π/8 and above 15π/8.
            newKey = 5; // right
        }
        else if (keySelectPolar.y <= 3 * Mathf.PI / 8)
        {
            newKey = 2;
        }
        else if (keySelectPolar.y <= 5 * Mathf.PI / 8)
        {
            newKey = 1;
        }
        else if (keySelectPolar.y <= 7 * Mathf.PI / 8)
        {
            newKey = 0;
        }
        else if (keySelectPolar.y <= 9 * Mathf.PI / 8)
        {
            newKey = 3;
        }
        else if (keySelectPolar.y <= 11 * Mathf.PI / 8)
        {
            newKey = 6;
        }
        else if (keySelectPolar.y <= 13 * Mathf.PI / 8)
        {
            newKey = 7;
        }
        else if (keySelectPolar.y <= 15 * Mathf.PI / 8)
        {
            newKey = 8;
        }


        // Visuals change only when the selection actually changes, so a steady stick costs nothing
        // per frame.
        if (newKey > -1 && key != newKey)
        {
            // reset old key size
            keys[key].transform.localScale = Vector3.one;
            keysBG[key].color = Color.gray;

            // set new key size
            keys[newKey].transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
            keysBG[newKey].color = Color.white;

            key = newKey;
        }
    }

    /// <summary>
    /// Acts once per d-pad push on each axis, passing the current shift state to the TextManager. A
    /// push beyond ±0.5 fires only if caretHandling shows that direction was not already handled.
    /// Holding the push is left to the Hold actions and their coroutines.
    /// </summary>
    private void Caret()
    {
        // The base image is made fully opaque and the down highlight is shown. Recording -1 blocks
        // further down moves until y returns to 0.
        if (caretDpad.y < -0.5f && caretHandling.y > -1)
        {
            dpad[0].color = new Color(dpad[0].color.r, dpad[0].color.g, dpad[0].color.b, 1.0f);
            dpad[1].gameObject.SetActive(true);

            textManager.CaretDown(shift);

            caretHandling.y = -1;
        }

        // Moving left works the same way on the x axis, using highlight 2.
        if (caretDpad.x < -0.5f && caretHandling.x > -1)
        {
            dpad[0].color = new Color(dpad[0].color.r, dpad[0].color.g, dpad[0].color.b, 1.0f);
            dpad[2].gameObject.SetActive(true);

            textManager.CaretLeft(shift);

            caretHandling.x = -1;
        }

        // Moving up works the same way on the y axis, using highlight 3.
        if (caretDpad.y > 0.5f && caretHandling.y < 1)
        {
            dpad[0].color = new Color(dpad[0].color.r, dpad[0].color.g, dpad[0].color.b, 1.0f);
            dpad[3].gameObject.SetActive(true);

            textManager.CaretUp(shift);

            caretHandling.y = 1;
        }

        // Moving right works the same way on the x axis, using highlight 4.
        if (caretDpad.x > 0.5f && caretHandling.x < 1)
        {
            dpad[0].color = new Color(dpad[0].color.r, dpad[0].color.g, dpad[0].color.b, 1.0f);
            dpad[4].gameObject.SetActive(true);

            textManager.CaretRight(shift);

            caretHandling.x = 1;
        }

        // Only an exact 0 counts as a release, so a value between 0 and 0.5 neither fires a move
        // nor re-arms the axis.
        if (caretDpad.x == 0)
        {
            if (caretHandling.x < -0.5f)
            {
                dpad[2].gameObject.SetActive(false);
            }
            else if (caretHandling.x > 0.5f)
            {
                dpad[4].gameObject.SetActive(false);
            }

            // The base image dims only when the other axis is idle too. If both axes are released
            // in the same frame, this check still sees y as nonzero, and the y block below then
            // sees x as 0 and does the dimming.
            if (caretHandling.y == 0)
            {
                dpad[0].color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
            }

            caretHandling.x = 0;
        }

        // Releasing the y axis mirrors the x-axis handling, using highlights 1 and 3.
        if (caretDpad.y == 0)
        {
            if (caretHandling.y < -0.5f)
            {
                dpad[1].gameObject.SetActive(false);
            }
            else if (caretHandling.y > 0.5f)
            {
                dpad[3].gameObject.SetActive(false);
            }

            if (caretHandling.x == 0)
            {
                dpad[0].color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
            }

            caretHandling.y = 0;
        }
    }

    /// <summary>
    /// Combines the two stage buttons into a stage index: neither held is 0, left is 1, right is 2
    /// and both is 3. On tab 0, holding both buttons gives the punctuation stage.
    /// </summary>
    private void Stage()
    {
        int newStage = 0;

        if (leftStage && rightStage)
        {
            newStage = 3;
        }
        else if (leftStage)
        {
            newStage = 1;
        }
        else if (rightStage)
        {
            newStage = 2;
        }
        else
        {
            newStage = 0;
        }

        // Key labels are refreshed only when the stage changes, not every frame.
        if (stage != newStage)
        {
            stage = newStage;
            OnKeyboardChange();
        }
    }
    
    /// <summary>
    /// Starts each repeat coroutine whose Hold flag is set and whose heldFlags entry shows it is
    /// not already running. Repeats therefore stop within one REPEAT_RATE after release, because no
    /// new coroutine starts once the flag is cleared.
    /// </summary>
    private void Held()
    {
        if (caretDownHeld && !heldFlags[0])
        {
            StartCoroutine(CaretDownHeld());
        }

        if (caretLeftHeld && !heldFlags[1])
        {
            StartCoroutine(CaretLeftHeld());
        }

        if (caretUpHeld && !heldFlags[2])
        {
            StartCoroutine(CaretUpHeld());
        }

        if (caretRightHeld && !heldFlags[3])
        {
            StartCoroutine(CaretRightHeld());
        }

        if (keyPressHeld && !heldFlags[4])
        {
            StartCoroutine(KeyPressHeld());
        }

        if (backspaceHeld && !heldFlags[5])
        {
            StartCoroutine(BackspaceHeld());
        }

        if (spaceHeld && !heldFlags[6])
        {
            StartCoroutine(SpaceHeld());
        }

        if (indentHeld && !heldFlags[7])
        {
            StartCoroutine(IndentHeld());
        }

        if (enterHeld && !heldFlags[8])
        {
            StartCoroutine(EnterHeld());
        }
    }


    /// <summary>
    /// Like the other Held and Released handlers below, this only records state; the actual
    /// repeating is done through Held.
    /// </summary>
    private void OnCaretDownHeld(InputAction.CallbackContext obj)
    {
        caretDownHeld = true;
    }

    private void OnCaretDownReleased(InputAction.CallbackContext obj)
    {
        caretDownHeld = false;
    }

    private void OnCaretLeftHeld(InputAction.CallbackContext obj)
    {
        caretLeftHeld = true;
    }

    private void OnCaretLeftReleased(InputAction.CallbackContext obj)
    {
        caretLeftHeld = false;
    }

    private void OnCaretUpHeld(InputAction.CallbackContext obj)
    {
        caretUpHeld = true;
    }

    private void OnCaretUpReleased(InputAction.CallbackContext obj)
    {
        caretUpHeld = false;
    }

    private void OnCaretRightHeld(InputAction.CallbackContext obj)
    {
        caretRightHeld = true;
    }

    private void OnCaretRightReleased(InputAction.CallbackContext obj)
    {
        caretRightHeld = false;
    }


    /// <summary>
    /// Types one character at once when the press starts, apart from any later repeats from
    /// KeyPressHeld.
    /// </summary>
    private void OnKeyPressed(InputAction.CallbackContext obj)
    {
        // Shift and caps lock are combined with XOR, so both on gives false, the same case as both
        // off. For example, tab 0, stage 0, key 4 types 'e' or 'E'.
        textManager.Append(keyboards[tab, stage, key].GetChar(shift ^ capslock));
        // Shift is one-shot: after one character it is cleared, and the labels and indicators are
        // reset to unshifted.
        if (shift)
        {
            shift = false;
            OnKeyboardChange();
            capitals[0].SetActive(!shift);
            capitals[1].SetActive(shift);
        }

        // Lit here but dimmed only by the KeyPressHold cancel handler below.
        buttons[0].color = new Color(1, 1, 1, 1);
    }

    private void OnKeyPressedHeld(InputAction.CallbackContext obj)
    {
        keyPressHeld = true;
    }

    /// <summary>
    /// Ends repeating and dims the key press button.
    /// </summary>
    private void OnKeyPressedReleased(InputAction.CallbackContext obj)
    {
        keyPressHeld = false;
        buttons[0].color = new Color(1, 1, 1, 0.5f);
    }


    /// <summary>
    /// Erases once at the start of the press, and lights the backspace button until the
    /// BackspaceHold cancel.
    /// </summary>
    private void OnBackspace(InputAction.CallbackContext obj)
    {
        textManager.Erase();
        buttons[1].color = new Color(1, 1, 1, 1);
    }

    private void OnBackspaceHeld(InputAction.CallbackContext obj)
    {
        backspaceHeld = true;
    }

    private void OnBackspaceReleased(InputAction.CallbackContext obj)
    {
        backspaceHeld = false;
        buttons[1].color = new Color(1, 1, 1, 0.5f);
    }


    /// <summary>
    /// Types one space at the start of the press, and lights the space button until the SpaceHold
    /// cancel.
    /// </summary>
    private void OnSpace(InputAction.CallbackContext obj)
    {
        textManager.Append(' ');
        buttons[2].color = new Color(1, 1, 1, 1);
    }

    private void OnSpaceHeld(InputAction.CallbackContext obj)
    {
        spaceHeld = true;
    }

    private void OnSpaceReleased(InputAction.CallbackContext obj)
    {
        spaceHeld = false;
        buttons[2].color = new Color(1, 1, 1, 0.5f);
    }


    /// <summary>
    /// Quits the application when the exit button is pressed.
    /// </summary>
    private void OnExit(InputAction.CallbackContext obj)
    {
        Application.Quit();
    }


    /// <summary>
    /// Types one tab character at the start of the press, and lights the indent button until the
    /// IndentHold cancel.
    /// </summary>
    private void OnIndent(InputAction.CallbackContext obj)
    {
        textManager.Append('\t');
        buttons[4].color = new Color(1, 1, 1, 1);
    }

    private void OnIndentHeld(InputAction.CallbackContext obj)
    {
        indentHeld = true;
    }

    private void OnIndentReleased(InputAction.CallbackContext obj)
    {
        indentHeld = false;
        buttons[4].color = new Color(1, 1, 1, 0.5f);
    }


    /// <summary>
    /// Types one newline at the start of the press, and lights the enter button until the EnterHold
    /// cancel.
    /// </summary>
    private void OnEnter(InputAction.CallbackContext obj)
    {
        textManager.Append('\n');
        buttons[5].color = new Color(1, 1, 1, 1);
    }

    private void OnEnterHeld(InputAction.CallbackContext obj)
    {
        enterHeld = true;
    }

    private void OnEnterReleased(InputAction.CallbackContext obj)
    {
        enterHeld = false;
        buttons[5].color = new Color(1, 1, 1, 0.5f);
    }


    /// <summary>
    /// Toggles the one-shot shift, relabels the keys for the new case and swaps the shift
    /// indicators.
    /// </summary>
    private void OnShift(InputAction.CallbackContext obj)
    {
        shift = !shift;
        OnKeyboardChange();
        capitals[0].SetActive(!shift);
        capitals[1].SetActive(shift);
    }

    /// <summary>
    /// Bound to performed rather than started. It toggles caps lock, relabels the keys and swaps
    /// the caps lock indicators.
    /// </summary>
    private void OnCapsLock(InputAction.CallbackContext obj)
    {
        capslock = !capslock;
        OnKeyboardChange();
        capitals[2].SetActive(!capslock);
        capitals[3].SetActive(capslock);
    }

    /// <summary>
    /// Only sets the flag, and Stage picks it up on the next Update. Releasing the button clears it
    /// again.
    /// </summary>
    private void OnLeftStage(InputAction.CallbackContext obj)
    {
        leftStage = true;
        buttons[6].color = new Color(1, 1, 1, 1);
    }

    private void OnLeftStageReleased(InputAction.CallbackContext obj)
    {
        leftStage = false;
        buttons[6].color = new Color(1, 1, 1, 0.5f);
    }

    private void OnRightStage(InputAction.CallbackContext obj)
    {
        rightStage = true;
        buttons[7].color = new Color(1, 1, 1, 1);
    }

    private void OnRightStageReleased(InputAction.CallbackContext obj)
    {
        rightStage = false;
        buttons[7].color = new Color(1, 1, 1, 0.5f);
    }

    /// <summary>
    /// Steps back one tab with wrap-around. From tab 0, tab-- gives -1, and Modulo(-1, 2) gives 1,
    /// where C# % would give -1. It then refreshes both the key labels and the tab labels.
    /// </summary>
    private void OnLeftTab(InputAction.CallbackContext obj)
    {
        tab--;
        tab = Modulo(tab, keyboards.GetLength(0));

        OnKeyboardChange();
        OnTabChange();
        buttons[8].color = new Color(1, 1, 1, 1);
    }

    private void OnLeftTabReleased(InputAction.CallbackContext obj)
    {
        buttons[8].color = new Color(1, 1, 1, 0.5f);
    }

    /// <summary>
    /// Steps forward one tab with wrap-around, so Modulo(2, 2) gives 0.
    /// </summary>
    private void OnRightTab(InputAction.CallbackContext obj)
    {
        tab++;
        tab = Modulo(tab, keyboards.GetLength(0));

        OnKeyboardChange();
        OnTabChange();
        buttons[9].color = new Color(1, 1, 1, 1);
    }

    private void OnRightTabReleased(InputAction.CallbackContext obj)
    {
        buttons[9].color = new Color(1, 1, 1, 0.5f);
    }

    /// <summary>
    /// Every repeat coroutine follows this pattern. It marks itself running, does the action once,
    /// waits REPEAT_RATE and then clears its flag so Held can start it again.
    /// </summary>
    IEnumerator CaretDownHeld()
    {
        heldFlags[0] = true;

        textManager.CaretDown(shift);

        yield return new WaitForSeconds(REPEAT_RATE);

        heldFlags[0] = false;
    }

    IEnumerator CaretLeftHeld()
    {
        heldFlags[1] = true;

        textManager.CaretLeft(shift);

        yield return new WaitForSeconds(REPEAT_RATE);

        heldFlags[1] = false;
    }

    IEnumerator CaretUpHeld()
    {
        heldFlags[2] = true;

        textManager.CaretUp(shift);

        yield return new WaitForSeconds(REPEAT_RATE);

        heldFlags[2] = false;
    }

    IEnumerator CaretRightHeld()
    {
        heldFlags[3] = true;

        textManager.CaretRight(shift);

        yield return new WaitForSeconds(REPEAT_RATE);

        heldFlags[3] = false;
    }

    /// <summary>
    /// Repeats OnKeyPressed's typing, including clearing a one-shot shift, so only the first
    /// repeated character is shifted.
    /// </summary>
    IEnumerator KeyPressHeld()
    {
        heldFlags[4] = true;

        textManager.Append(keyboards[tab, stage, key].GetChar(shift ^ capslock));
        if (shift)
        {
            shift = false;
            OnKeyboardChange();
            capitals[0].SetActive(!shift);
            capitals[1].SetActive(shift);
        }

        yield return new WaitForSeconds(REPEAT_RATE);

        heldFlags[4] = false;
    }

    IEnumerator BackspaceHeld()
    {
        heldFlags[5] = true;

        textManager.Erase();

        yield return new WaitForSeconds(REPEAT_RATE);

        heldFlags[5] = false;
    }

    IEnumerator SpaceHeld()
    {
        heldFlags[6] = true;

        textManager.Append(' ');

        yield return new WaitForSeconds(REPEAT_RATE);

        heldFlags[6] = false;
    }

    IEnumerator IndentHeld()
    {
        heldFlags[7] = true;

        textManager.Append('\t');

        yield return new WaitForSeconds(REPEAT_RATE);

        heldFlags[7] = false;
    }

    IEnumerator EnterHeld()
    {
        heldFlags[8] = true;

        textManager.Append('\n');

        yield return new WaitForSeconds(REPEAT_RATE);

        heldFlags[8] = false;
    }
    
    /// <summary>
    /// Rewrites the nine key labels from the current tab, stage and case flag, using the same
    /// lookup and XOR that typing uses. It needs at least nine entries in keysText.
    /// </summary>
    private void OnKeyboardChange()
    {
        for (int i = 0; i < 9; i++)
        {
            keysText[i].text = keyboards[tab, stage, i].GetChar(shift ^ capslock).ToString();
        }
    }
    
    /// <summary>
    /// Centres the label strip on the current tab and counts outward with wrap-around. With tab 1
    /// and two tabs, labels 0 to 4 read "123", "abc", "123", "abc", "123".
    /// </summary>
    private void OnTabChange()
    {
        for (int i = 0; i < 3; i++)
        {
            int j = Modulo(tab + i, tabs.Length);
            tabsText[2 + i].text = tabs[j];
        }

        for (int i = 1; i < 3; i++)
        {
            int j = Modulo(tab - i, tabs.Length);
            tabsText[2 - i].text = tabs[j];
        }
    }

    /// <summary>
    /// Floored modulo, whose result takes the sign of b, so negative a wraps into [0, b) when b is
    /// positive. For example, a = -1 and b = 2 gives -1 - 2 * floor(-0.5) = -1 + 2 = 1. A b of 0 is
    /// not handled.
    /// </summary>
    public static int Modulo(int a, int b)
    {
        return a - b * Mathf.FloorToInt((float)a / b);
    }
}
