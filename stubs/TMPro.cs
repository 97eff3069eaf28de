/*
 * Stand-in for TextMeshPro (TMPro): canvas and world text with a float font size and auto-sizing.
 * Nothing is drawn.
 */
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
    }

    /// <summary>Text on a Canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>Text in the world, with no Canvas.</summary>
    public class TextMeshPro : TMP_Text
    {
    }
}
