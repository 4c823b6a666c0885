// Stand-in for Unity's TextMeshPro package (TMPro): the text components, written from the callers in this
// repository. The text is kept, and the text info (characters and lines) is worked out from it: rich-text
// tags are not counted, a line ends at each line break, and each line is one font size high. Nothing is drawn.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
    }

    public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int lineNumber;
        public bool isVisible;
    }

    public struct TMP_LineInfo
    {
        public int characterCount;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float ascender;
        public float descender;
        public float lineHeight;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex Tag = new Regex("<[^<>]*>");

        private string _text = string.Empty;
        private TMP_TextInfo _textInfo;
        private TextAlignmentOptions _alignment = TextAlignmentOptions.TopLeft;

        public virtual string text
        {
            get => _text;
            set
            {
                _text = value ?? string.Empty;
                _textInfo = null;
            }
        }

        public void SetText(string sourceText) => text = sourceText;

        public float fontSize { get; set; } = 36f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;

        public bool richText
        {
            get => _richText;
            set { _richText = value; _textInfo = null; }
        }
        private bool _richText = true;

        public TextAlignmentOptions alignment
        {
            get => _alignment;
            set => _alignment = value;
        }

        public VerticalAlignmentOptions verticalAlignment
        {
            get => (VerticalAlignmentOptions)((int)_alignment & ~0xFF);
            set => _alignment = (TextAlignmentOptions)(((int)_alignment & 0xFF) | (int)value);
        }

        /// <summary>The alpha of the text colour.</summary>
        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        public TMP_TextInfo textInfo => _textInfo ??= BuildTextInfo();

        /// <summary>
        /// Both arguments are ignored: the text info is rebuilt even on an inactive object. In
        /// TextMeshPro, ignoreActiveState decides whether an inactive object is updated at all.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => _textInfo = BuildTextInfo();

        private TMP_TextInfo BuildTextInfo()
        {
            // This pattern strips anything between angle brackets. TextMeshPro removes only the
            // tags it recognises and shows unknown ones as plain text. For example, "a<foo>b"
            // counts two characters here but is shown with the tag's letters in TextMeshPro.
            var shown = _richText ? Tag.Replace(_text.Replace("<br>", "\n"), string.Empty) : _text;
            var characters = new List<TMP_CharacterInfo>();
            var lines = new List<TMP_LineInfo>();
            var lineStart = 0;
            var line = 0;
            for (var i = 0; i <= shown.Length; i++)
            {
                if (i < shown.Length)
                {
                    // index here is the position in the text after tags are stripped. In
                    // TextMeshPro it is the position in the source text, tags included. Lines here
                    // also break only at line breaks, while TextMeshPro also wraps at the rect
                    // width.
                    characters.Add(new TMP_CharacterInfo { character = shown[i], index = i, lineNumber = line, isVisible = !char.IsWhiteSpace(shown[i]) });
                    if (shown[i] != '\n') continue;
                }
                if (i == shown.Length && i == lineStart && shown.Length > 0) break;
                lines.Add(new TMP_LineInfo
                {
                    firstCharacterIndex = lineStart,
                    lastCharacterIndex = i < shown.Length ? i : i - 1,
                    characterCount = (i < shown.Length ? i + 1 : i) - lineStart,
                    ascender = -line * fontSize,
                    descender = -(line + 1) * fontSize,
                    lineHeight = fontSize,
                });
                line++;
                lineStart = i + 1;
            }
            if (shown.Length == 0) lines.Clear();
            return new TMP_TextInfo
            {
                characterCount = characters.Count,
                lineCount = lines.Count,
                characterInfo = characters.ToArray(),
                lineInfo = lines.ToArray(),
            };
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
