// The host: plays the engine's part. It builds the scene, runs frames of 1/60 s and reads one
// command a line from standard input until the game quits or the input ends:
//   wait SECONDS | screen | click TEXT | press KEY... | hold KEY SECONDS | look DX DY | scroll N
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program {
    public const float FrameTime = 1f / 60f;

    public static void Frames(float seconds) {
        for (int i = 0, n = Math.Max(1, (int)Math.Round(seconds / FrameTime)); i < n && !Engine.quit; i++) {
            Engine.Step(FrameTime);
        }
    }

    // Presses the left mouse button on the first button of the last frame whose text is this.
    public static bool Click(string text) {
        foreach (GUI.Drawn d in GUI.drawn) {
            if (d.kind == "button" && d.text != null && d.text.Trim() == text) {
                Input.mousePosition = new Vector3(d.rect.x + d.rect.width * 0.5f, Screen.height - (d.rect.y + d.rect.height * 0.5f), 0f);
                Hold(0f, KeyCode.Mouse0);
                return true;
            }
        }
        return false;
    }

    // Presses the keys in their order, a frame apart as fingers do a chord, holds the last for
    // the time and releases them all together.
    public static void Hold(float seconds, params KeyCode[] keys) {
        for (int i = 0; i < keys.Length; i++) {
            Input.Press(keys[i]);
            Frames(i < keys.Length - 1 ? FrameTime : seconds);
        }
        Array.ForEach(keys, Input.Release);
        Frames(FrameTime);
    }

    public static string ScreenText(Scene scene) {
        var lines = new List<string> { "state: " + scene.menu.GetState() };
        var textures = new SortedDictionary<string, int>();
        foreach (GUI.Drawn d in GUI.drawn) {
            if (d.kind == "texture" || d.text == null) {
                string name = d.texture ?? "(none)";
                textures[name] = textures.TryGetValue(name, out int n) ? n + 1 : 1;
            } else if (d.text.Length > 0) {
                lines.Add(d.kind + ": " + d.text.Replace("\n", " / "));
            }
        }
        lines.Add("textures: " + string.Join(", ", textures.Select(kv => kv.Key + " x" + kv.Value)));
        foreach (GameObject g in Engine.objects) {
            TextMesh t = g.GetComponent<TextMesh>();
            if (t != null && !string.IsNullOrEmpty(t.text) && g.activeInHierarchy) {
                lines.Add("text in the world: " + t.text.Replace("\n", " / "));
            }
        }
        return string.Join("\n", lines);
    }

    public static void Main() {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Scene scene = Scene.Build();
        Frames(FrameTime);
        string line;
        while (!Engine.quit && (line = Console.ReadLine()) != null) {
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) {
                continue;
            }
            Console.WriteLine("> " + line.Trim());
            switch (w[0]) {
                case "wait":
                    Frames(float.Parse(w[1]));
                    break;
                case "screen":
                    Console.WriteLine(ScreenText(scene));
                    break;
                case "click":
                    if (!Click(string.Join(" ", w.Skip(1)))) {
                        Console.WriteLine("no button \"" + string.Join(" ", w.Skip(1)) + "\" on screen");
                    }
                    break;
                case "press":
                    Hold(0f, w.Skip(1).Select(Enum.Parse<KeyCode>).ToArray());
                    break;
                case "hold":
                    Hold(float.Parse(w[2]), Enum.Parse<KeyCode>(w[1]));
                    break;
                case "look":
                    Input.mouseDelta = new Vector2(float.Parse(w[1]), float.Parse(w[2]));
                    Input.lastMouse = true;
                    Frames(FrameTime);
                    break;
                case "scroll":
                    Input.mouseScrollDelta = new Vector2(0f, float.Parse(w[1]));
                    Frames(FrameTime);
                    break;
                default:
                    Console.WriteLine("unknown command: " + w[0]);
                    break;
            }
        }
        Console.WriteLine("exit");
    }
}
