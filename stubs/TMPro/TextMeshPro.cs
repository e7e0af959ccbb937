// Stand-in for TextMeshPro. The console is the screen: a text set on a live object, or shown when
// its object appears, is printed as one line "[ObjectName] text".
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
    }

    public class TMP_Text : Behaviour
    {
        [SerializeField] private string m_text = "";
        public int maxVisibleCharacters = 99999;
        public VertexGradient colorGradient = new VertexGradient { topLeft = Color.white, topRight = Color.white, bottomLeft = Color.white, bottomRight = Color.white };

        public string text
        {
            get => m_text;
            set
            {
                if (m_text == (value ?? "")) return;
                m_text = value ?? "";
                if (live) Show();
            }
        }

        /// <summary>The characters outside rich-text tags.</summary>
        public TMP_TextInfo textInfo => new TMP_TextInfo { characterCount = Regex.Replace(m_text, "<[^>]*>", "").Length };

        /// <summary>
        /// Empty here. TMP rebuilds the mesh and textInfo on this call, whereas this stub
        /// recomputes textInfo on every read.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }

        private void OnEnable() => Show();

        private void Show()
        {
            if (m_text.Length > 0) Console.WriteLine($"[{name}] {m_text.Replace("\n", " | ")}");
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    /// <summary>Host: a form field. Its text goes to its text component, which TMP pads with a zero-width space.</summary>
    public class TMP_InputField : Behaviour
    {
        public class OnChangeEvent : UnityEvent<string> { }

        public TMP_Text textComponent;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        [SerializeField] private string m_Text = "";

        public string text
        {
            get => m_Text;
            set
            {
                m_Text = value;
                textComponent.text = value + "\u200B";
                onValueChanged.Invoke(value);
            }
        }
    }

    public class TMP_Dropdown : Behaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) => this.text = text;
        }

        public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] private int m_Value;
        private string shown;

        public int value
        {
            get => m_Value;
            set
            {
                if (options.Count == 0 || value == m_Value) return;
                m_Value = Math.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        /// <summary>
        /// TMP refreshes the shown caption after clearing; this stub leaves the old caption until
        /// RefreshShownValue runs or a new value is set.
        /// </summary>
        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
        }

        public void AddOptions(List<string> options) => options.ForEach(o => this.options.Add(new OptionData(o)));

        public void RefreshShownValue()
        {
            string caption = options.Count > 0 ? options[m_Value].text : "";
            if (caption != shown && live) Console.WriteLine($"[{name}] {caption}");
            shown = caption;
        }
    }
}
