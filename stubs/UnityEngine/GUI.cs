// Stand-in for the game engine's immediate-mode GUI: it draws nothing; text fields return their text
// and a button returns true in the frame in which the host pressed its label (Host.Press).
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter }

    public enum EventType { Layout, KeyDown }

    public enum KeyCode { None, Return }

    public sealed class Event
    {
        public static Event current;
        public EventType type;
        public KeyCode keyCode;
    }

    public sealed class GUIStyle
    {
        public TextAnchor alignment;
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle textArea = new GUIStyle();
    }

    public static class GUI
    {
        private static GUISkin _skin = new GUISkin();
        private static readonly GUISkin DefaultSkin = _skin;

        /// <summary>Setting null returns to the default skin.</summary>
        public static GUISkin skin { get { return _skin; } set { _skin = value ?? DefaultSkin; } }
    }

    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }

        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Space(float pixels) { }
        public static void Label(string text, params GUILayoutOption[] options) { }

        public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
        public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) { return text; }
        public static string PasswordField(string password, char maskChar, int maxLength, params GUILayoutOption[] options) { return password; }

        public static bool Button(string text, params GUILayoutOption[] options) { return text == Host.PressedButton; }
    }
}
