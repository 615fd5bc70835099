// Stand-in for Unity's text holders (fonts, text assets, text meshes, immediate-mode GUI, uGUI Text): they hold what the code sets; nothing is drawn.
using System;
using System.Text;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public class Font : Object
    {
        public Material material;
        public bool dynamic = true;
    }

    // A text asset made in code from its text (as Unity's constructor does).
    public class TextAsset : Object
    {
        readonly string m_text;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_text = text ?? ""; }

        public string text { get { return m_text; } }
        public byte[] bytes { get { return Encoding.UTF8.GetBytes(m_text); } }
        public override string ToString() { return m_text; }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public Font font;
        public TextAnchor anchor;
    }

    public class GUIText : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    // Immediate-mode GUI: nothing is shown, no button is ever pressed.
    public static class GUI
    {
        public static Color color = Color.white;
        public static bool Button(Rect position, string text) { return false; }
        public static void Label(Rect position, string text) { }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
        public Font font;
    }
}
