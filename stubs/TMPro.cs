// Stand-in for the text-mesh library's UI text: it holds its text and sizing settings.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text;
        public bool enableAutoSizing;
        public float fontSize = 36f;
        public float fontSizeMin;
        public float fontSizeMax;
    }
}
