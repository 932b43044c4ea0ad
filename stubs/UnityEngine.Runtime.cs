// Stand-in for the engine's runtime services (UnityEngine: Time, Debug, Application, Screen,
// Cursor, QualitySettings, RenderSettings, Input, KeyCode, Event) and its immediate-mode GUI
// (GUI, GUIUtility, GUIStyle). Input is state the host sets for each frame; the GUI records what
// each frame draws so the host can show it, and a press of the left mouse button inside a button
// clicks the first button drawn there. The engine itself cannot be had here.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public static class Time {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float timeSinceLevelLoad => time;
        public static float fixedDeltaTime = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float timeScale = 1f;
        internal static void Reset() { deltaTime = unscaledDeltaTime = time = fixedTime = 0f; timeScale = 1f; }
        internal static void Advance(float dt) {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public static class Debug {
        public static void Log(object message) { Engine.log?.Invoke(message?.ToString()); }
        public static void LogError(object message) { Engine.log?.Invoke("ERROR: " + message); }
    }

    public static class Application {
        static string dataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IslandGame");
        // As in the engine the folder always exists; the stand-in lets the host and tests choose it.
        public static string persistentDataPath {
            get { System.IO.Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = value; }
        }
        public static int targetFrameRate;
        public static void Quit() { Engine.quit = true; }
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
    }

    public static class Screen {
        public static int width = 1920;
        public static int height = 1080;
    }

    public enum CursorLockMode { None, Locked }
    public static class Cursor {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class QualitySettings { public static int vSyncCount; }

    public static class RenderSettings {
        public static Color fogColor;
        public static float fogDensity;
    }

    public enum KeyCode { None, Backspace, Return, Escape, Space, Minus, A, D, E, N, Q, W, UpArrow, DownArrow, RightArrow, LeftArrow, RightControl, Mouse0, Mouse1 }

    public static class Input {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static Vector3 mousePosition;
        public static Vector2 mouseScrollDelta;
        // Stand-in only: the mouse movement of this frame, and whether the mouse was the last device used.
        public static Vector2 mouseDelta;
        public static bool lastMouse;

        // Stand-in only: the host presses and releases keys and buttons between frames.
        public static void Press(KeyCode k) {
            if (held.Add(k)) down.Add(k);
            lastMouse = k >= KeyCode.Mouse0;
        }
        public static void Release(KeyCode k) { held.Remove(k); }
        internal static void Reset() {
            held.Clear();
            mousePosition = Vector3.zero;
            lastMouse = false;
            EndFrame();
        }
        internal static void EndFrame() {
            down.Clear();
            mouseScrollDelta = Vector2.zero;
            mouseDelta = Vector2.zero;
        }
        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetMouseButton(int b) => held.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => down.Contains(KeyCode.Mouse0 + b);
        public static bool anyKeyDown => down.Count > 0;
    }

    public class Event {
        public static Event current { get; } = new Event();
        public Vector2 mousePosition => new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
    }

    public class GUIStyleState { public Color textColor = Color.white; }
    public class RectOffset { public int left; }
    public class GUIStyle {
        public int fontSize;
        public RectOffset padding = new RectOffset();
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
    }

    public enum ScaleMode { StretchToFill }

    public static class GUI {
        // Stand-in only: one entry for each label, button or texture drawn this frame.
        public struct Drawn {
            public string kind, text, texture;
            public Rect rect;
            public override string ToString() => kind + " \"" + (text ?? texture) + "\" " + rect;
        }
        public static readonly List<Drawn> drawn = new List<Drawn>();
        static bool clickTaken;

        public static Color color = Color.white;
        public static Matrix4x4 matrix;

        internal static void BeginFrame() {
            drawn.Clear();
            clickTaken = false;
            color = Color.white;
            matrix = Matrix4x4.identity;
        }
        static void Record(string kind, Rect r, string text, Texture tex) {
            drawn.Add(new Drawn { kind = kind, text = text, texture = tex?.name, rect = r });
        }
        public static void Label(Rect r, string text) { Record("label", r, text, null); }
        public static void Label(Rect r, string text, GUIStyle style) { Record("label", r, text, null); }
        static bool Press(Rect r) {
            if (clickTaken || !Input.GetMouseButtonDown(0) || !r.Contains(Event.current.mousePosition)) return false;
            clickTaken = true;
            return true;
        }
        public static bool Button(Rect r, string text, GUIStyle style) { Record("button", r, text, null); return Press(r); }
        public static bool Button(Rect r, Texture tex, GUIStyle style) { Record("button", r, null, tex); return Press(r); }
        public static void DrawTexture(Rect r, Texture tex) { Record("texture", r, null, tex); }
        public static void DrawTexture(Rect r, Texture tex, ScaleMode mode, bool alphaBlend, float aspect, Color c, float borderWidth, float borderRadius) {
            Record("texture", r, null, tex);
        }
        public static void DrawTextureWithTexCoords(Rect r, Texture tex, Rect uv) { Record("texture", r, null, tex); }
    }

    public static class GUIUtility {
        public static void RotateAroundPivot(float angle, Vector2 pivot) { GUI.matrix.rotation += angle; }
    }
}
