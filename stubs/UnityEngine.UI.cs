// Stand-in for Unity's UI types: the fields the scripts set; nothing is drawn.
namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : Component
    {
        public float fillAmount = 1;
    }
}
