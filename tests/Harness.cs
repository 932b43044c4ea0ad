/*
 * Wraps one run of the game for tests. The constructor points the save folder at a fresh temporary
 * directory, clears saves held in memory, turns cheats off, routes engine logging into log, builds
 * the scene and lets it run half a second. Every other method becomes a call on Program (frames,
 * clicks, held keys) or a read of GUI.drawn, so checks see what the last simulated frames drew.
 * These settings are static, so test parallelization is turned off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game as the host starts it, with the save folder in a temporary place.
public class Game {
    public readonly Scene s;
    public readonly List<string> log = new List<string>();
    public MenuManager menu => s.menu;
    public IslandGenerator isle => s.isle;
    public PlayerPicker picker => s.picker;
    public SaveGame save => menu.GetCurrentSave();

    public Game() {
        // A new GUID folder per game keeps a file saved by one test from being loaded by the next.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "island-tests", Guid.NewGuid().ToString("N"));
        // Saves loaded in an earlier game would otherwise carry over within the same process.
        SaveLoad.savedGames.Clear();
        MenuManager.cheats_enabled = false;
        // Engine log lines, such as OpenURL calls, land in log, which MenuTests counts.
        Engine.log = log.Add;
        s = Scene.Build();
        Wait(0.5f);
    }

    public void Wait(float seconds) { Program.Frames(seconds); }
    public bool Click(string text) => Program.Click(text);
    /// <summary>
    /// Press is a Hold of zero seconds for all the given keys together.
    /// </summary>
    public void Press(params KeyCode[] k) { Program.Hold(0f, k); }
    public void Hold(KeyCode k, float seconds) { Program.Hold(seconds, k); }
    public bool Shows(string text) => GUI.drawn.Any(d => d.text == text);
    public IEnumerable<string> Texts => GUI.drawn.Where(d => d.text != null).Select(d => d.text);
    public int Drawn(string texture) => GUI.drawn.Count(d => d.texture == texture);

    public void ClickAt(Rect r) {
        // Mouse positions count y from the bottom of the screen and GUI rects from the top, so the
        // rect's centre is flipped. A rect at y 100 with height 20 on a 600-high screen gives 600
        // - 110 = 490.
        Input.mousePosition = new Vector3(r.x + r.width * 0.5f, Screen.height - (r.y + r.height * 0.5f), 0f);
        Hold(KeyCode.Mouse0, 0f);
    }

    // New Game, then Continue on the tutorial screen, into the first level.
    public void Play() {
        Assert.True(Click("New Game"));
        Wait(1f);
        Assert.True(Click("Continue"));
        Wait(1.5f);
        // The two waits cover the step from title to tutorial and from the tutorial into the
        // level.
        Assert.Equal(MenuManager.eState.Gameplay, menu.GetState());
    }

    public Cell PlayerCell => isle.cells.First(c => c.type == Cell.eType.Player);
    public Cell Watchman => isle.cells.First(c => c.type == Cell.eType.Watchman);

    // An empty flat cell near the player that the player's ray lands on.
    public Cell AimAtEmptyCell() {
        Vector3 me = picker.transform.position;
        // Empty flat cells are tried nearest first, skipping the single nearest. The first one the
        // picker's ray actually hits is returned, and the method throws when none is hit.
        foreach (Cell c in isle.cells.Where(c => c.flat && c.type == Cell.eType.Null)
                     .OrderBy(c => (isle.GetGroundPosPure(c) - me).sqrMagnitude).Skip(1)) {
            if (Aim(c, isle.GetGroundPosPure(c))) {
                return c;
            }
        }
        throw new Exception("no empty cell in view");
    }

    public bool Aim(Cell c, Vector3 point) {
        // One frame at 60 per second lets the picker find its target again after the view turns.
        s.controller.LookAt(point);
        Wait(1f / 60f);
        return picker.GetTargetCell() == c;
    }
}
