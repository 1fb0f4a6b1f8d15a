// Stand-in for TextMeshPro's text and input field, with only the members that this project calls.
// It is not TextMeshPro: it draws nothing and lays text out in monospace.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public int lineNumber;
        public float origin;
        public float xAdvance;
    }

    public struct TMP_LineInfo
    {
        public int firstCharacterIndex;
        public int lastCharacterIndex;
    }

    public class TMP_TextInfo
    {
        public TMP_CharacterInfo[] characterInfo;
        public TMP_LineInfo[] lineInfo;
        public int lineCount;
    }

    public class TMP_Text : Component
    {
        string shown = "";

        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

        /// <summary>
        /// Setting the text lays it out at once: each character is one unit wide but '\n' and
        /// U+200B, which take none, and a new line starts after each '\n'.
        /// </summary>
        public string text
        {
            get => shown;
            set
            {
                shown = value;
                var characters = new TMP_CharacterInfo[shown.Length];
                var firsts = new List<int> { 0 };
                float x = 0;
                for (int i = 0; i < shown.Length; i++)
                {
                    float width = shown[i] == '\n' || shown[i] == '\u200B' ? 0 : 1;
                    characters[i] = new TMP_CharacterInfo { lineNumber = firsts.Count - 1, origin = x, xAdvance = x + width };
                    x += width;
                    if (shown[i] == '\n' && i + 1 < shown.Length)
                    {
                        firsts.Add(i + 1);
                        x = 0;
                    }
                }
                textInfo.characterInfo = characters;
                textInfo.lineCount = firsts.Count;
                textInfo.lineInfo = new TMP_LineInfo[firsts.Count];
                for (int n = 0; n < firsts.Count; n++)
                {
                    textInfo.lineInfo[n].firstCharacterIndex = firsts[n];
                    textInfo.lineInfo[n].lastCharacterIndex = (n + 1 < firsts.Count ? firsts[n + 1] : shown.Length) - 1;
                }
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Component
    {
        string value = "";
        TMP_Text label;

        public int selectionAnchorPosition;
        public int selectionFocusPosition;
        public float caretBlinkRate;

        public bool isFocused { get; private set; }

        /// <summary>
        /// The label shows the text with a zero-width space after it, so that a caret at the end
        /// still has a character.
        /// </summary>
        public TMP_Text textComponent
        {
            get => label;
            set
            {
                label = value;
                ForceLabelUpdate();
            }
        }

        public string text
        {
            get => value;
            set
            {
                this.value = value;
                ForceLabelUpdate();
            }
        }

        public int caretPosition
        {
            get => selectionFocusPosition;
            set => selectionAnchorPosition = selectionFocusPosition = value;
        }

        public void Select()
        {
            isFocused = true;
        }

        public void ForceLabelUpdate()
        {
            if (label != null)
            {
                label.text = value + "\u200B";
            }
        }
    }
}
