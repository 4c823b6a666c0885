// Stand-in for the Unity engine's input, screen and device information (Input, KeyCode, Touch, Screen, Display,
// Cursor, SystemInfo) and the immediate-mode GUI types: written from the callers in this repository. Members only:
// no key is ever down and there are no touches; the screen is 1920x1080 unless a caller changes it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadPeriod,
        KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Exclaim = 33, DoubleQuote, Hash, Dollar, Percent, Ampersand, Quote, LeftParen, RightParen, Asterisk, Plus, Comma,
        Minus, Period, Slash, Colon = 58, Semicolon, Less, Equals, Greater, Question, At,
        LeftBracket = 91, Backslash, RightBracket, Caret, Underscore, BackQuote,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe, RightCurlyBracket, Tilde,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum TouchType { Direct, Indirect, Stylus }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
    }

    public static class Input
    {
        public static bool anyKey => false;
        public static bool anyKeyDown => false;
        /// <summary>
        /// It can be set here so callers can place the pointer. In Unity this property is read-only
        /// and follows the real mouse.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches => new Touch[0];
        public static Vector3 acceleration => Vector3.zero;
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKey(string name) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetKeyUp(string name) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static float GetAxis(string axisName) => 0f;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public struct DisplayInfo
    {
        public ulong handle;
        public int width;
        public int height;
        public RefreshRate refreshRate;
        public RectInt workArea;
        public string name;
    }

    public struct RectInt
    {
        public RectInt(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public int x { get; set; }
        public int y { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public int xMin => Math.Min(x, x + width);
        public int yMin => Math.Min(y, y + height);
        public int xMax => Math.Max(x, x + width);
        public int yMax => Math.Max(y, y + height);
        public Vector2Int position => new Vector2Int(x, y);
        public Vector2Int size => new Vector2Int(width, height);
        public bool Contains(Vector2Int p) => p.x >= xMin && p.y >= yMin && p.x < xMax && p.y < yMax;
    }

    public static class Screen
    {
        private static int _width = 1920, _height = 1080;

        public static int width => _width;
        public static int height => _height;
        /// <summary>
        /// This is a fixed 96, while Unity reports the device's DPI, or 0 when it can't be found.
        /// </summary>
        public static float dpi => 96f;
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static Resolution currentResolution =>
            new Resolution { width = _width, height = _height, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };

        public static Resolution[] resolutions => new[] { currentResolution };

        public static DisplayInfo mainWindowDisplayInfo =>
            new DisplayInfo { width = _width, height = _height, name = "Display", refreshRate = currentResolution.refreshRateRatio, workArea = new RectInt(0, 0, _width, _height) };

        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        /// <summary>
        /// The refresh rate argument is dropped in this overload and the next one, while Unity
        /// applies it.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate) => SetResolution(width, height, fullscreenMode);

        /// <summary>
        /// The change applies at once, so Screen.width changes before this returns. Unity applies a
        /// resolution change when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            _width = width;
            _height = height;
            fullScreenMode = fullscreenMode;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }
    }

    public class Display
    {
        private static readonly Display Main = new Display();
        public static Display main => Main;
        public static Display[] displays => new[] { Main };
        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
        public bool active => true;
        /// <summary>
        /// Both Activate overloads do nothing, and displays always holds only the main display.
        /// Unity can turn on further connected displays.
        /// </summary>
        public void Activate() { }
        public void Activate(int width, int height, RefreshRate refreshRate) { }
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        /// <summary>
        /// The value comes from an environment variable, or else from a random GUID made once per
        /// process, so it changes between runs, unlike Unity's per-device identifier.
        /// </summary>
        private static readonly string Id = Environment.GetEnvironmentVariable("UNITY_STANDIN_DEVICE_ID") ?? Guid.NewGuid().ToString("N");

        public static string deviceUniqueIdentifier => Id;
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => "PC";
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string processorType => "CPU";
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// This is the memory the .NET garbage collector sees as available, in MiB, not the
        /// physical memory Unity reports. For example, 17179869184 bytes / 1048576 = 16384.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
    }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }
        public static bool visible => false;
        public static bool isSupported => false;
        public static Rect area => new Rect();
        public string text { get; set; }
        public bool active { get; set; }
        public Status status => Status.Done;
        /// <summary>
        /// Nothing is shown and every argument but text is ignored, and status always reads Done.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "") =>
            new TouchScreenKeyboard { text = text };
    }

    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress, Social = 9, Search = 10, DecimalPad = 11 }

    // ---- immediate-mode GUI (OnGUI): members only ----
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }
    [Flags] public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }

    public class Event
    {
        public static Event current { get; set; } = new Event();
        public EventType type { get; set; } = EventType.Layout;
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public EventModifiers modifiers { get; set; }
        public bool shift => (modifiers & EventModifiers.Shift) != 0;
        public bool control => (modifiers & EventModifiers.Control) != 0;
        public bool alt => (modifiers & EventModifiers.Alt) != 0;
        public bool command => (modifiers & EventModifiers.Command) != 0;
        public void Use() => type = EventType.Used;
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Only fontSize, fontStyle, alignment, wordWrap, richText and normal are copied, while
        /// Unity's copy takes the whole style.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }
        public static GUIStyle none => new GUIStyle();
        public string name { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextClipping clipping { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        /// <summary>
        /// The value is a fixed 1.2 times fontSize, or 16 when fontSize is 0, rather than one
        /// measured from the font as in Unity.
        /// </summary>
        public float lineHeight => fontSize > 0 ? fontSize * 1.2f : 16f;
        /// <summary>
        /// This builds a fresh empty style that carries the name, while Unity looks the name up in
        /// the current GUI skin.
        /// </summary>
        public static implicit operator GUIStyle(string str) => new GUIStyle { name = str };
    }

    public class GUIContent
    {
        public static GUIContent none => new GUIContent("");
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public string text { get; set; } = "";
        public string tooltip { get; set; } = "";
        public Texture image { get; set; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle toggle { get; set; } = new GUIStyle();
        public GUIStyle window { get; set; } = new GUIStyle();
        public Font font { get; set; }
    }

    public sealed class GUILayoutOption { }

    public class GUI
    {
        public static GUISkin skin { get; set; } = ScriptableObject.CreateInstance<GUISkin>();
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>
        /// No GUI or GUILayout call draws anything, and buttons are never reported as clicked.
        /// Toggle, TextField, TextArea, the sliders and the scroll views return their input
        /// unchanged.
        /// </summary>
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Label(Rect position, Texture image) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content) { }
        public static bool Button(Rect position, string text) => false;
        public static bool Button(Rect position, string text, GUIStyle style) => false;
        public static bool Button(Rect position, GUIContent content) => false;
        public static bool Toggle(Rect position, bool value, string text) => value;
        public static string TextField(Rect position, string text) => text;
        public static string TextField(Rect position, string text, GUIStyle style) => text;
        public static string TextArea(Rect position, string text) => text;
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => value;
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static void EndScrollView() { }
        /// <summary>
        /// This returns clientRect without ever calling func, while Unity runs the window function
        /// to draw the window's contents.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) => clientRect;
        public static void DragWindow() { }
        public static void DragWindow(Rect position) { }
        public delegate void WindowFunction(int id);
    }

    public class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Label(GUIContent content, params GUILayoutOption[] options) { }
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static void Box(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => false;
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => false;
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;
        public static string TextField(string text, params GUILayoutOption[] options) => text;
        public static string TextArea(string text, params GUILayoutOption[] options) => text;
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
        public static void Space(float pixels) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void BeginArea(Rect screenRect) { }
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption();
    }

    // Screen/local point conversions for RectTransforms, from the rect transform's world corners (no camera projection).
    public sealed class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
        }

        /// <summary>
        /// The camera is ignored, the screen point is treated as a world point, and the result is
        /// true for any non-null rect. Unity projects through the camera and returns false when the
        /// point misses the rect's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect == null ? Vector2.zero : (Vector2)rect.InverseTransformPoint(screenPoint);
            return rect != null;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos) => cam == null ? new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward) : cam.ScreenPointToRay(screenPos);
        /// <summary>
        /// Only child's own corners are measured, in root's local space. Unity also takes in every
        /// RectTransform below child.
        /// </summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var corners = new Vector3[4];
            if (!(child is RectTransform rt)) return new Bounds();
            rt.GetWorldCorners(corners);
            var b = new Bounds(root.InverseTransformPoint(corners[0]), Vector3.zero);
            for (var i = 1; i < 4; i++) b.Encapsulate(root.InverseTransformPoint(corners[i]));
            return b;
        }
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);
    }
}
