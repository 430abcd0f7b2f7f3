// Stand-in for TextMesh Pro (TMPro): text components that keep their text exactly as set and measure it with a plain
// rule: each character fontSize / 2 wide, each line fontSize high, rich-text tags (<...>) not counted.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] string m_text = "";

        public float fontSize { get; set; } = 36f;

        public string text
        {
            get => m_text;
            set => m_text = value;
        }

        public float preferredWidth => GetPreferredValues(m_text).x;

        public void SetText(string sourceText) => m_text = sourceText;

        public Vector2 GetPreferredValues(string text)
        {
            var lines = Regex.Replace(text ?? "", "<[^>]*>", "").Split('\n');
            return new Vector2(lines.Max(l => l.Length) * fontSize * 0.5f, lines.Length * fontSize);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
