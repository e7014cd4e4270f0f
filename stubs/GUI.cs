// Stand-in for Unity's immediate-mode GUI (UnityEngine): skins with named styles, and GUI.Label,
// GUI.Box and GUI.DrawTexture recording what the current frame drew (kind, rect and text) in
// GUI.Drawn so that a host or a test can read the screen. Left out: layout, input handling, text
// measuring, rich text, events other than the one repaint a frame, and pixels.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Font : Object { }

    public enum EventType { Repaint }

    // The event OnGUI is running for: the frame driver's one OnGUI pass a frame is the repaint.
    public class Event
    {
        public static Event current = new Event();
        public EventType type = EventType.Repaint;
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUISkin : Object
    {
        readonly Dictionary<string, GUIStyle> Styles = new Dictionary<string, GUIStyle>();

        public Font font;

        public GUIStyle GetStyle(string styleName)
        {
            if (!Styles.TryGetValue(styleName, out GUIStyle style)) Styles[styleName] = style = new GUIStyle();
            return style;
        }
    }

    public static class GUI
    {
        static readonly GUISkin DefaultSkin = new GUISkin();
        static GUISkin CurrentSkin;

        // Cleared by the frame driver before each frame's OnGUI.
        public static readonly List<(string Kind, Rect Rect, string Text)> Drawn = new List<(string, Rect, string)>();

        // Setting null goes back to the default skin.
        public static GUISkin skin { get { return CurrentSkin ? CurrentSkin : DefaultSkin; } set { CurrentSkin = value; } }

        public static void Label(Rect position, string text) { Drawn.Add(("Label", position, text)); }
        public static void Box(Rect position, string text) { Drawn.Add(("Box", position, text)); }
        public static void DrawTexture(Rect position, Texture image) { Drawn.Add(("Texture", position, image ? image.name : "")); }
    }
}
