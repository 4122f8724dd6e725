// Stand-in for TextMesh Pro (TMPro): TMP_Text, TextMeshProUGUI, TMP_FontAsset, TMP_Dropdown, TextAlignmentOptions; texts are stored, not laid out or drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Left = 513,
        Right = 516
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string _text = "";
        [SerializeField] private float _fontSize = 36f;

        public virtual string text
        {
            get => _text;
            set => _text = value;
        }

        public TMP_FontAsset font { get; set; }

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        // No glyph metrics: each character of the longest line is half the font size wide.
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in (text ?? "").Split('\n'))
                {
                    longest = Math.Max(longest, line.Length);
                }
                return longest * _fontSize * 0.5f;
            }
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_Dropdown : Selectable
    {
    }
}
