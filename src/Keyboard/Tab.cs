/*
 * Names the two keyboard tabs, letters and numbers.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Keyboard
{
    public enum Tab
    {
        Letters, Numbers
    }
}
