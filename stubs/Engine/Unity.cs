// Stand-in for the Unity engine: only the members the add-on calls, doing plain work.
// GUI calls write the frame's screen as text, and a button returns true once, when the
// pending click names its label. The stand-in game (stubs/Host) reads and sets these.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
    public class Object {
        public string name = "";
    }

    public class MonoBehaviour : Object {
        // The add-ons that DontDestroyOnLoad keeps across scene loads.
        public static HashSet<object> kept = new HashSet<object>();

        public static void print(object message) {
            Console.WriteLine(message);
        }

        public static void DontDestroyOnLoad(Object target) {
            kept.Add(target);
        }
    }

    public struct Rect {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }

        public void Set(float x, float y, float width, float height) {
            this = new Rect(x, y, width, height);
        }
    }

    public struct Vector2 {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Color {
        public float r, g, b;
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; }
        public static Color yellow = new Color(1, 0.92f, 0.016f);
        public static Color white = new Color(1, 1, 1);
        public static Color green = new Color(0, 1, 0);
        public static Color magenta = new Color(1, 0, 1);
    }

    public enum TextAnchor { UpperLeft, UpperRight }
    public enum TextureFormat { ARGB32 }

    public class RectOffset {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) {
            this.left = left; this.right = right; this.top = top; this.bottom = bottom;
        }
    }

    public class GUIStyleState {
        public Color textColor;
    }

    public class GUIStyle {
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public bool wordWrap;
        public TextAnchor alignment;
        public RectOffset padding = new RectOffset(0, 0, 0, 0);

        public GUIStyle() { }

        /// <summary>
        /// Copies only wordWrap, alignment and the normal text colour; Unity's copy constructor
        /// copies every setting of the style, including padding and the other states.
        /// </summary>
        public GUIStyle(GUIStyle other) {
            wordWrap = other.wordWrap;
            alignment = other.alignment;
            normal.textColor = other.normal.textColor;
        }
    }

    public class GUISkin {
        public GUIStyle box = new GUIStyle();
        public GUIStyle button = new GUIStyle();
    }

    public class GUILayoutOption { }

    public class Texture : Object {
        public byte[] data = new byte[0];
    }

    public class Texture2D : Texture {
        public int width, height;
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
            this.width = width; this.height = height;
        }
    }

    public class WWW {
        string path;

        public WWW(string url) {
            path = url.StartsWith("file://") ? url.Substring(7) : url;
        }

        // The texture takes the file's bytes and its name without extension.
        public void LoadImageIntoTexture(Texture2D texture) {
            if (!File.Exists(path)) return;
            texture.data = File.ReadAllBytes(path);
            texture.name = Path.GetFileNameWithoutExtension(path);
        }
    }

    public static class Screen {
        /// <summary>
        /// Fixed at 1280 by 720 here; Unity reports the real screen size.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
    }

    public static class Input {
        public static Vector3 mousePosition;
        // Set by the stand-in game for the one frame in which the left button goes down.
        public static bool mouseDown;

        /// <summary>
        /// Only the left button can report a press here; Unity also answers for the right and
        /// middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) {
            return button == 0 && mouseDown;
        }
    }

    public static class GUI {
        public delegate void WindowFunction(int id);

        public static GUISkin skin = new GUISkin();
        // The frame's screen, and the label of the button to press (the Nth one with it).
        public static StringBuilder screen = new StringBuilder();
        public static string click;
        public static int clickSkip;

        public static bool Button(Rect position, Texture image) {
            return press(image.name, " at " + position.x + "," + position.y);
        }

        /// <summary>
        /// Empty here, so windows never move by dragging; in Unity it lets the player drag the
        /// window by that area.
        /// </summary>
        public static void DragWindow(Rect position) { }

        internal static bool press(string label, string where) {
            screen.AppendLine("[" + label + "]" + where);
            if (click != label) return false;
            if (clickSkip-- > 0) return false;
            click = null;
            return true;
        }
    }

    public static class GUILayout {
        public static Rect Window(int id, Rect position, GUI.WindowFunction function, string title, params GUILayoutOption[] options) {
            GUI.screen.AppendLine("== " + title + " ==");
            function(id);
            return position;
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) {
            return GUI.press(text, "");
        }

        public static bool Button(Texture image, params GUILayoutOption[] options) {
            return GUI.press(image.name, "");
        }

        public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) {
            GUI.screen.AppendLine(text.Trim('\n'));
            return text;
        }

        /// <summary>
        /// Returns the position unchanged, so nothing ever scrolls; Unity returns the position as
        /// the player scrolls it.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 position, GUIStyle style, params GUILayoutOption[] options) {
            return position;
        }

        public static void EndScrollView() { }
        public static void BeginVertical() { }
        public static void EndVertical() { }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption MinWidth(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption MinHeight(float height) { return new GUILayoutOption(); }
    }
}
