using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The host's part that Unity plays: builds the keyboard's scene, runs its frames, and turns typed
/// lines into gamepad input. "CONTROL X [Y]" sets a gamepad control, "wait SECONDS" runs frames.
/// </summary>
public class Scene
{
    public const float FRAME = 1 / 60f;

    public TMP_InputField inputField;
    public readonly List<GameObject> keys = new List<GameObject>();
    public readonly List<TextMeshProUGUI> tabsText = new List<TextMeshProUGUI>();
    public readonly List<Image> buttons = new List<Image>();
    public readonly List<Image> dpad = new List<Image>();
    public readonly List<GameObject> capitals = new List<GameObject>();
    public GameObject keyboard;

    /// <summary>
    /// Builds the scene's objects as a scene load would, replacing any scene before it: the
    /// keyboard's serialized fields are set while its object is inactive, then it is activated.
    /// </summary>
    public static Scene Build()
    {
        Engine.Reset();
        var scene = new Scene();
        var field = new GameObject();
        scene.inputField = field.AddComponent<TMP_InputField>();
        scene.inputField.textComponent = new GameObject().AddComponent<TextMeshProUGUI>();
        var textManager = field.AddComponent<TextManager>();
        for (int i = 0; i < 9; i++)
        {
            var key = new GameObject();
            key.AddComponent<Image>();
            var label = new GameObject();
            label.transform.parent = key.transform;
            label.AddComponent<TextMeshProUGUI>();
            scene.keys.Add(key);
        }
        for (int i = 0; i < 5; i++)
        {
            // The tab labels read as the scene holds them until the first tab change.
            scene.tabsText.Add(new GameObject().AddComponent<TextMeshProUGUI>());
            scene.tabsText[i].text = i % 2 == 0 ? "abc" : "123";
        }
        for (int i = 0; i < 10; i++)
        {
            scene.buttons.Add(new GameObject().AddComponent<Image>());
        }
        for (int i = 0; i < 5; i++)
        {
            scene.dpad.Add(new GameObject().AddComponent<Image>());
            scene.dpad[i].gameObject.SetActive(i == 0);
        }
        for (int i = 0; i < 4; i++)
        {
            scene.capitals.Add(new GameObject());
            scene.capitals[i].SetActive(i % 2 == 0);
        }
        var keyboard = scene.keyboard = new GameObject();
        keyboard.SetActive(false);
        var manager = keyboard.AddComponent<KeyboardManager>();
        var fields = new Dictionary<string, object>
        {
            { "cursor", new GameObject() }, { "keys", scene.keys }, { "textManager", textManager },
            { "tabsText", scene.tabsText }, { "buttons", scene.buttons }, { "dpad", scene.dpad }, { "capitals", scene.capitals }
        };
        foreach (var serialized in fields)
        {
            typeof(KeyboardManager).GetField(serialized.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, serialized.Value);
        }
        keyboard.SetActive(true);
        return scene;
    }

    /// <summary>
    /// What a person would see: the text with the caret as | or the selection in [ ] (a tab shown
    /// as →), the key labels in their grid with the enlarged key in [ ], and the tab labels.
    /// </summary>
    public string Show()
    {
        int start = Math.Min(inputField.selectionAnchorPosition, inputField.selectionFocusPosition);
        int end = Math.Max(inputField.selectionAnchorPosition, inputField.selectionFocusPosition);
        var text = start == end ? inputField.text.Insert(start, "|") : inputField.text.Insert(end, "]").Insert(start, "[");
        var shown = new StringBuilder("> " + text.Replace("\t", "→").Replace("\n", "\n> ") + "\n");
        for (int i = 0; i < keys.Count; i++)
        {
            var label = keys[i].GetComponentInChildren<TextMeshProUGUI>().text.Replace("\n", "⏎");
            shown.Append(keys[i].transform.localScale.x > 1 ? "[" + label + "]" : " " + label + " ");
            shown.Append(i % 3 == 2 ? "\n" : " ");
        }
        tabsText.ForEach(tab => shown.Append(tab.text + " "));
        return shown.ToString();
    }

    public static void Main()
    {
        var scene = Build();
        bool running = Engine.RunFrame(FRAME);
        Console.WriteLine(scene.Show());
        string line;
        while (running && (line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var values = new float[2];
            for (int i = 1; i < words.Length && i < 3; i++)
            {
                float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i - 1]);
            }
            if (words.Length > 1 && words[0] == "wait")
            {
                for (int i = 1; running && i < values[0] / FRAME; i++)
                {
                    running = Engine.RunFrame(FRAME);
                }
            }
            else if (words.Length > 1)
            {
                Gamepad.Set("<Gamepad>/" + words[0], values[0], values[1]);
            }
            running = running && Engine.RunFrame(FRAME);
            Console.WriteLine(scene.Show());
        }
    }
}
