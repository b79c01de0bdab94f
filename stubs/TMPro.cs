// Stand-in for TextMeshPro (TMPro): text components holding their values; no text is laid out.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, Center, Left, Right, MidlineRight, Midline }
    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }
    public enum VerticalAlignmentOptions { Top, Middle, Bottom }
    [System.Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

    public class TMP_FontAsset : Object { }
    public class TMP_TextInfo { public int lineCount; }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize = 20f;
        public float fontSizeMin, fontSizeMax;
        public bool enableAutoSizing, enableWordWrapping;
        public TextOverflowModes overflowMode;
        public TextAlignmentOptions alignment;
        public VerticalAlignmentOptions verticalAlignment;
        public FontStyles fontStyle;
        public float outlineWidth, lineSpacing;
        public Color32 outlineColor;
        public TMP_FontAsset font;
        public TMP_TextInfo textInfo = new TMP_TextInfo();
        /// <summary>
        /// Only '\n'-separated lines are counted, so wrapped lines are missed, unlike TextMeshPro,
        /// which counts the lines of its actual layout.
        /// </summary>
        public void ForceMeshUpdate() => textInfo.lineCount = m_text.Split('\n').Length;
    }

    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }
}
