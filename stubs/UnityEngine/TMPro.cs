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
        [SerializeField] private TMP_FontAsset _font;
        [SerializeField] private float _fontSize = 36f;
        [SerializeField] private TextAlignmentOptions _alignment = TextAlignmentOptions.TopLeft;

        public virtual string text
        {
            get => _text;
            set => _text = value;
        }

        public TMP_FontAsset font
        {
            get => _font;
            set => _font = value;
        }

        public float fontSize
        {
            get => _fontSize;
            set => _fontSize = value;
        }

        public TextAlignmentOptions alignment
        {
            get => _alignment;
            set => _alignment = value;
        }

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
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string _text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                _text = text;
            }

            public string text
            {
                get => _text;
                set => _text = value;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private TMP_Text _captionText;
        [SerializeField] private List<OptionData> _options = new List<OptionData>();
        [SerializeField] private int _value;
        [SerializeField] private DropdownEvent _onValueChanged = new DropdownEvent();

        public TMP_Text captionText
        {
            get => _captionText;
            set => _captionText = value;
        }

        public List<OptionData> options
        {
            get => _options;
            set => _options = value;
        }

        public DropdownEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public int value
        {
            get => _value;
            set
            {
                if (value == _value || _options.Count == 0)
                {
                    return;
                }
                _value = Mathf.Clamp(value, 0, _options.Count - 1);
                RefreshShownValue();
                _onValueChanged.Invoke(_value);
            }
        }

        public void RefreshShownValue()
        {
            if (_captionText != null && _value >= 0 && _value < _options.Count)
            {
                _captionText.text = _options[_value].text;
            }
        }
    }
}
