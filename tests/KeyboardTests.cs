/*
 * Runs the example's scene under xUnit. xUnit builds the class anew for each test, and the
 * constructor runs one frame before any test presses a control. Each test drives the gamepad
 * through Gamepad.Set, stepping one frame per control change. It then checks the input field's
 * text and selection, the key labels and scales, the button images, the tab labels and the capital
 * objects. Scene.Build resets the engine's shared static lists, so tests must not overlap; the
 * assembly attribute turns off parallel runs.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

// The engine stand-in keeps one scene for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the example's scene as a player would: gamepad controls are set, frames run, then the
/// text field, the key labels and the images are read.
/// </summary>
public class KeyboardTests
{
    /// <summary>
    /// Every test starts from a freshly built scene with engine time back at zero.
    /// </summary>
    readonly Scene scene = Scene.Build();

    public KeyboardTests()
    {
        // The first frame is where each active behaviour's Start is called, before any control is
        // set.
        Frames(1);
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.RunFrame(Scene.FRAME);
        }
    }

    /// <summary>
    /// RunFrame updates the input actions before the behaviours, so a control change and its
    /// handling land in this same frame.
    /// </summary>
    static void Set(string control, float x, float y = 0)
    {
        Gamepad.Set("<Gamepad>/" + control, x, y);
        Frames(1);
    }

    /// <summary>
    /// Presses, then releases, each in its own frame. A release of the d-pad sets it back to (0,
    /// 0), which also clears its four direction buttons. Two frames are far shorter than the hold
    /// time, so hold actions never perform during a tap.
    /// </summary>
    static void Tap(string control, float x = 1, float y = 0, int times = 1)
    {
        for (int i = 0; i < times; i++)
        {
            Set(control, x, y);
            Set(control, 0);
        }
    }

    /// <summary>
    /// The stick is left where it was put, so later taps type the same key until it is moved again.
    /// </summary>
    static void Type(float x, float y)
    {
        Set("leftStick", x, y);
        Tap("buttonSouth");
    }

    string Text => scene.inputField.text;

    (int, int) Selection => (scene.inputField.selectionAnchorPosition, scene.inputField.selectionFocusPosition);

    string Labels => string.Concat(scene.keys.Select(key => key.GetComponentInChildren<TextMeshProUGUI>().text));

    [Fact]
    public void StickSelectsKeysInTheGridAndTypesThem()
    {
        // Each entry pairs a stick position with the key it should pick, counted row by row from
        // the top left, with 4 in the centre. The small tilt (0.2, -0.2) is expected to stay on
        // the centre key.
        var directions = new (float x, float y, int key)[]
        {
            (-0.7f, 0.7f, 0), (0, 1, 1), (0.7f, 0.7f, 2), (-1, 0, 3), (0.2f, -0.2f, 4), (1, 0, 5), (-0.7f, -0.7f, 6), (0, -1, 7), (0.7f, -0.7f, 8)
        };
        int old = 4;
        foreach (var (x, y, key) in directions)
        {
            Type(x, y);
            // The key just picked is scaled to 1.1 and white, and the previous one is back at 1
            // and gray.
            Assert.Equal(1.1f, scene.keys[key].transform.localScale.x);
            Assert.Equal(Color.white, scene.keys[key].GetComponent<Image>().color);
            Assert.Equal(1f, scene.keys[old].transform.localScale.x);
            Assert.Equal(Color.gray, scene.keys[old].GetComponent<Image>().color);
            old = key;
        }
        Assert.Equal("cthseroan", Text);
        // Hiding and showing the panel leaves one handler per press.
        scene.keyboard.SetActive(false);
        scene.keyboard.SetActive(true);
        // The stick is still on key 8 from the loop, so one extra n is expected.
        Tap("buttonSouth");
        Assert.Equal("cthseroann", Text);
    }

    [Fact]
    public void ShouldersPickTheStage()
    {
        // A shoulder changes the stage only while held. The order left alone, both, right alone,
        // then neither gives four label sets. Each centre tap types key 4: m, then the full stop,
        // then y.
        Set("leftShoulder", 1);
        Assert.Equal("dwlimfgub", Labels);
        Tap("buttonSouth");
        Set("rightShoulder", 1);
        Assert.Equal("'!-,.?*;+", Labels);
        Tap("buttonSouth");
        Set("leftShoulder", 0);
        Assert.Equal("jkxpyvqz\n", Labels);
        Tap("buttonSouth");
        Set("rightShoulder", 0);
        Assert.Equal("cthseroan", Labels);
        Assert.Equal("m.y", Text);
    }

    [Fact]
    public void TriggersChangeTabBothWaysAndWrap()
    {
        string tabs() => string.Join(" ", scene.tabsText.Select(label => label.text));
        // Each right-trigger tap flips every tab label between abc and 123. From the digits, a tap
        // on either trigger returns to the letters, and the centre tap in between types 5.
        Tap("rightTrigger");
        Assert.Equal("123456789", Labels);
        Assert.Equal("123 abc 123 abc 123", tabs());
        Tap("buttonSouth");
        Tap("rightTrigger");
        Assert.Equal("cthseroan", Labels);
        Assert.Equal("abc 123 abc 123 abc", tabs());
        Tap("leftTrigger");
        Assert.Equal("123456789", Labels);
        Assert.Equal("123 abc 123 abc 123", tabs());
        Tap("leftTrigger");
        Assert.Equal("cthseroan", Labels);
        Assert.Equal("5", Text);
    }

    [Fact]
    public void ShiftIsOneShotAndCapsLockStays()
    {
        bool[] capitals() => scene.capitals.Select(capital => capital.activeSelf).ToArray();
        // The four capital objects act as two pairs: the first pair flips with shift, the second
        // with caps lock. Shift lasts one letter, so its two taps type E, then e.
        Tap("leftStickPress");
        Assert.Equal("CTHSEROAN", Labels);
        Assert.Equal(new[] { false, true, true, false }, capitals());
        Tap("buttonSouth", times: 2);
        Assert.Equal("cthseroan", Labels);
        Assert.Equal(new[] { true, false, true, false }, capitals());
        Tap("rightStickPress");
        Assert.Equal("CTHSEROAN", Labels);
        Assert.Equal(new[] { true, false, false, true }, capitals());
        // With caps lock on, the taps type EE, and then shift lowers the next letter only, giving
        // eE.
        Tap("buttonSouth", times: 2);
        Tap("leftStickPress");
        Assert.Equal("cthseroan", Labels);
        Tap("buttonSouth", times: 2);
        Assert.Equal("EeEEeE", Text);
    }

    [Fact]
    public void BackspaceErasesBeforeTheCaretOrTheSelection()
    {
        // Backspace on empty text leaves it empty. The four Type calls hit the centre, left, right
        // and centre keys, typing esre. Three left moves put the caret at 0, where backspace
        // erases nothing. Shift with two right moves selects es, and erasing it leaves the caret
        // at 0.
        Tap("buttonWest");
        Assert.Equal("", Text);
        Type(0, 0);
        Type(-1, 0);
        Type(1, 0);
        Type(0, 0);
        Tap("buttonWest");
        Assert.Equal("esr", Text);
        Tap("dpad", -1, 0, times: 3);
        Tap("buttonWest");
        Assert.Equal("esr", Text);
        Tap("leftStickPress");
        Tap("dpad", 1, 0, times: 2);
        Tap("buttonWest");
        Assert.Equal("r", Text);
        Assert.Equal((0, 0), Selection);
    }

    [Fact]
    public void SpaceIndentAndEnterInsertAtTheCaretOrReplaceTheSelection()
    {
        // This types ee and moves the caret between the two letters. Space, tab and newline then
        // go in at the caret, leaving it at 4. Shift with two left moves selects the tab and
        // newline from 4 back to 2, and the space replaces them.
        Tap("buttonSouth", times: 2);
        Tap("dpad", -1, 0);
        Tap("buttonNorth");
        Tap("select");
        Tap("buttonEast");
        Assert.Equal("e \t\ne", Text);
        Assert.Equal((4, 4), Selection);
        Tap("leftStickPress");
        Tap("dpad", -1, 0, times: 2);
        Tap("buttonNorth");
        Assert.Equal("e  e", Text);
        Assert.Equal((3, 3), Selection);
    }

    [Fact]
    public void CaretMovesAcrossLinesAndSelects()
    {
        scene.inputField.text = "abcd\nab\n\nabc";
        Tap("dpad", -1, 0);
        Assert.Equal((0, 0), Selection);
        Tap("dpad", 1, 0, times: 3);
        Tap("dpad", 0, -1);
        Assert.Equal((7, 7), Selection);
        Tap("dpad", 0, -1);
        Assert.Equal((8, 8), Selection);
        Tap("dpad", 0, -1, times: 2);
        Assert.Equal((9, 9), Selection);
        Tap("dpad", 1, 0, times: 4);
        Assert.Equal((12, 12), Selection);
        Tap("dpad", 0, 1);
        Assert.Equal((8, 8), Selection);
        Tap("dpad", 0, 1, times: 3);
        Assert.Equal((0, 0), Selection);

        Tap("dpad", 0, -1);
        Tap("leftStickPress");
        Tap("dpad", -1, 0, times: 2);
        // The anchor stays at 5 while the focus moves. Moving up from 7, which is column 2, gives
        // 2. Moving down twice gives 7, then 8 on the empty line.
        Assert.Equal((3, 5), Selection);
        Tap("dpad", 1, 0);
        Assert.Equal((4, 5), Selection);
        Tap("dpad", 0, -1);
        Assert.Equal((5, 7), Selection);
        Tap("dpad", 0, 1);
        Assert.Equal((2, 5), Selection);
        Tap("dpad", 0, -1, times: 2);
        Assert.Equal((5, 8), Selection);
    }

    [Fact]
    public void HeldButtonsRepeatUntilReleased()
    {
        // After 21 frames, about 0.35 s, the hold is still short of InputAction's 0.4 s, so only
        // the first e is typed, while button 0's image shows full alpha. By the later check, the
        // hold has been repeating the key.
        Set("buttonSouth", 1);
        Frames(20);
        Assert.Equal("e", Text);
        Assert.Equal(1f, scene.buttons[0].color.a);
        Frames(30);
        int typed = Text.Length;
        Assert.True(typed > 3);
        Set("buttonSouth", 0);
        Assert.Equal(0.5f, scene.buttons[0].color.a);
        Frames(30);
        Assert.Equal(typed, Text.Length);

        // Holding the d-pad left repeats the caret move. Holding backspace then erases only before
        // the caret, so the text after the caret keeps its length while the caret moves further
        // left.
        Set("dpad", -1, 0);
        Frames(30);
        Set("dpad", 0, 0);
        int caret = scene.inputField.caretPosition;
        Assert.True(caret < typed - 1);
        Set("buttonWest", 1);
        Frames(30);
        Set("buttonWest", 0);
        Frames(30);
        Assert.Equal(typed - caret, Text.Length - scene.inputField.caretPosition);
        Assert.True(scene.inputField.caretPosition < caret - 1);
    }

    [Fact]
    public void ExitEndsTheFrames()
    {
        // Exit is handled in the Set's frame. The following RunFrame then returns false without
        // running anything.
        Set("start", 1);
        Assert.False(Engine.RunFrame(Scene.FRAME));
    }

    [Fact]
    public void ModuloIsFloored()
    {
        // The result takes the divisor's sign: -1 and 2 give 1, and -4 and 3 give 2, where C#'s %
        // would give -1 both times.
        Assert.Equal(1, KeyboardManager.Modulo(-1, 2));
        Assert.Equal(2, KeyboardManager.Modulo(-4, 3));
        Assert.Equal(1, KeyboardManager.Modulo(3, 2));
    }
}
