/*
 * Edits a TextMeshPro input field from on-screen key presses: it inserts over the selection,
 * backspaces, and moves the caret in four directions, with shift extending a selection. Caret,
 * Anchor and Focus cache positions and push each change into the field. Each public method first
 * reselects the field if it is unfocused, then either rebuilds the text from substrings around
 * Anchor and Focus or moves the caret. Vertical moves map the caret onto the neighbouring line by
 * comparing glyph positions from the text layout.
 */
using Keyboard;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TMP_InputField))]
public class TextManager : MonoBehaviour
{
    public TMP_InputField inputField;
    
    /// <summary>
    /// Writing the caret pushes it to the field, then copies the field's resulting anchor and focus
    /// back into Anchor and Focus, so the cached ends match what the field now holds.
    /// </summary>
    public int Caret
    {
        get 
        {
            return _caret;
        }
        set 
        {
            _caret = value;
            inputField.caretPosition = _caret;
            Anchor = inputField.selectionAnchorPosition;
            Focus = inputField.selectionFocusPosition;
        }
    }

    /// <summary>
    /// The selection is treated as running from Anchor up to Focus, and Append and Erase cut the
    /// text there, so they expect Anchor not to exceed Focus.
    /// </summary>
    public int Anchor 
    { 
        get => _anchor;
        set 
        {
            _anchor = value;
            inputField.selectionAnchorPosition = _anchor;
        }
    }
    public int Focus 
    { 
        get => _focus;
        set 
        {
            _focus = value;
            inputField.selectionFocusPosition = _focus;
        }
    }

    private int _caret;
    private int _anchor;
    private int _focus;
    private bool select;
    /// <summary>
    /// Takes the field that RequireComponent places on this object, gives it focus, and stops the
    /// caret from blinking.
    /// </summary>
    private void Awake()
    {
        inputField = GetComponent<TMP_InputField>();
        inputField.Select();
        inputField.caretBlinkRate = 0;
    }

    public void Append(char character)
    {
        if(!inputField.isFocused)
        {
            inputField.Select();
        }
        var text = inputField.text;
        // Replaces the selected range with the character: for "abcd" with Anchor 1 and Focus 3,
        // typing x gives "a" + "x" + "d" = "axd", and the caret lands at 2, just after x.
        text = text.Substring(0, Anchor) + character.ToString() + text.Substring(Focus);
        inputField.text = text;
        Caret = Anchor + 1;
    }

    public void Erase()
    {
        if(!inputField.isFocused)
        {
            inputField.Select();
        }
        if(inputField.text.Length == 0)
        {
            return;
        }
        var text = inputField.text;
        // A non-empty selection is deleted as a whole, and the caret collapses onto its start.
        if(Focus - Anchor > 0)
        {
            text = text.Substring(0, Anchor) + text.Substring(Focus);
            inputField.text = text;
            Caret = Anchor;
            return;
        }
        if(Anchor == 0)
        {
            return;
        }
        // With no selection this removes the character before the caret: "abc" with both ends at 2
        // becomes "a" + "c", and the caret moves to 1.
        text = text.Substring(0, Anchor - 1) + text.Substring(Focus);
        inputField.text = text;
        Caret = Anchor - 1;
    }

    public void CaretLeft(bool shift)
    {
        if(!inputField.isFocused)
        {
            inputField.Select();
        }
        if(Caret == 0)
        {
            return;
        }
        // Shift keeps one end fixed. The code saves that end, moves Caret (which reloads both ends
        // from the field), then writes the saved end back, so these three steps must stay in this
        // order; the other arrow methods repeat the pattern.
        if (shift)
        {
            int other;
            // When the caret is past the anchor it is the focus end, so the anchor is the end that
            // is kept.
            if (Caret > Anchor)
            {
                other = Anchor;
                Caret -= 1;
                Anchor = other;
            }
            else
            {
                other = Focus;
                Caret -= 1;
                Focus = other;
            }
        }
        else
        {
            Caret -= 1;
        }
        // Refreshes the displayed label so the moved caret or selection shows.
        inputField.ForceLabelUpdate();
    }
    
    public void CaretRight(bool shift)
    {
        if (!inputField.isFocused)
        {
            inputField.Select();
        }
        // Stops at the end of the text, where the caret index equals the text length.
        if(Caret == inputField.text.Length || inputField.text.Length == 0)
        {
            return;
        }
        if (shift)
        {
            int other;
            if (Caret < Focus)
            {
                other = Focus;
                Caret += 1;
                Focus = other;
            }
            else
            {
                other = Anchor;
                Caret += 1;
                Anchor = other;
            }
        }
        else
        {
            Caret += 1;
        }
        inputField.ForceLabelUpdate();
    }

    public void CaretDown(bool shift)
    {
        if (!inputField.isFocused)
        {
            inputField.Select();
        }
        // Computed before Caret changes, because the lookup starts from the current caret's
        // character.
        int newCaret = CaretDownHandling();
        if (shift)
        {
            int other;
            // Chooses which end to keep from where the old and new caret positions sit relative to
            // Focus.
            if (Caret < Focus && newCaret < Focus)
            {
                other = Focus;
                Caret = newCaret;
                Focus = other;
            }
            else if(Caret < Focus)
            {
                other = Focus;
                Caret = newCaret;
                Anchor = other;
            }
            else
            {
                other = Anchor;
                Caret = newCaret;
                Anchor = other;
            }
        }
        else
        {
            Caret = newCaret;
        }
        inputField.ForceLabelUpdate();
    }

    public void CaretUp(bool shift)
    {
        if (!inputField.isFocused)
        {
            inputField.Select();
        }
        int newCaret = CaretUpHandling();
        if (shift)
        {
            int other;
            // Mirrors CaretDown, comparing the old and new caret against Anchor instead of Focus.
            if (Caret > Anchor && newCaret > Anchor)
            {
                other = Anchor;
                Caret = newCaret;
                Anchor = other;
            }
            else if (Caret > Anchor)
            {
                other = Anchor;
                Caret = newCaret;
                Focus = other;
            }
            else
            {
                other = Focus;
                Caret = newCaret;
                Focus = other;
            }
        }
        else
        {
            Caret = newCaret;
        }
        inputField.ForceLabelUpdate();
    }

    /// <summary>
    /// Returns an index on the next line below the caret, or the caret itself on the last line. For
    /// each scanned character it finds where the caret character's origin falls across that
    /// character's width; a ratio from 0 to 1 is a hit, which rounds to i below one half and to i +
    /// 1 otherwise. For example, origin 30 over a character spanning 25 to 35 gives 0.5, so the
    /// result is i + 1. Without a hit it takes the closest origin, and if nothing was scanned it
    /// returns the line's last index.
    /// </summary>
    private int CaretDownHandling()
    {
        var characterInfo = inputField.textComponent.textInfo.characterInfo[Caret];
        var lineNumber = characterInfo.lineNumber;
        if (lineNumber + 1 >= inputField.textComponent.textInfo.lineCount)
        {
            return Caret;
        }
        var lowerCharacterLastPosition = inputField.textComponent.textInfo.lineInfo[lineNumber + 1].lastCharacterIndex;
        // Starts large so that the first candidate that is not a hit replaces it.
        var currentDistance = 32767f;
        float correctRatio = 0;
        var correctIndex = -1;
        for (int i = inputField.textComponent.textInfo.lineInfo[lineNumber + 1].firstCharacterIndex; i < lowerCharacterLastPosition; i++)
        {
            var lowerCharacterLine = inputField.textComponent.textInfo.characterInfo[i];
            var offset = characterInfo.origin - lowerCharacterLine.origin;
            float ratio = offset / (lowerCharacterLine.xAdvance - lowerCharacterLine.origin);
            if (ratio >= 0 && ratio <= 1)
            {
                if (ratio < 0.5f)
                {
                    return i;
                }
                return i + 1;
            }
            else
            {
                offset = Mathf.Abs(offset);
                if (offset < currentDistance)
                {
                    correctIndex = i;
                    currentDistance = offset;
                    correctRatio = ratio;
                }
            }
        }
        if (correctIndex == -1)
        {
            return lowerCharacterLastPosition;
        }
        if (correctRatio < .5f)
        {
            return correctIndex;
        }
        return correctIndex + 1;
    }

    /// <summary>
    /// Same search as CaretDownHandling, aimed at the previous line; on the first line it returns
    /// the caret unchanged.
    /// </summary>
    private int CaretUpHandling()
    {
        var characterInfo = inputField.textComponent.textInfo.characterInfo[Caret];
        var lineNumber = characterInfo.lineNumber;
        if (lineNumber - 1 < 0)
        {
            return Caret;
        }
        // One before the current line's first character, taken as the last index of the line
        // above; the loop stops short of it, and it is the fallback when nothing is scanned.
        var upperCharacterLastPosition = inputField.textComponent.textInfo.lineInfo[lineNumber].firstCharacterIndex - 1;
        var currentDistance = 32767f;
        float correctRatio = 0;
        var correctIndex = -1;
        for (int i = inputField.textComponent.textInfo.lineInfo[lineNumber - 1].firstCharacterIndex; i < upperCharacterLastPosition; i++)
        {            
            var upperCharacterLine = inputField.textComponent.textInfo.characterInfo[i];            
            var offset = characterInfo.origin - upperCharacterLine.origin;
            float ratio = offset / (upperCharacterLine.xAdvance - upperCharacterLine.origin);
            if(ratio >= 0 && ratio <= 1)
            {
                if(ratio < 0.5f)
                {
                    return i;                
                }
                return i + 1;
            }
            else
            {
                offset = Mathf.Abs(offset);
                if (offset < currentDistance)
                {
                    correctIndex = i;
                    currentDistance = offset;
                    correctRatio = ratio;
                }
            }
        }
        if (correctIndex == -1)
        {
            return upperCharacterLastPosition;
        }
        if(correctRatio < .5f)
        {
            return correctIndex;
        }
        return correctIndex + 1;
    }
}
