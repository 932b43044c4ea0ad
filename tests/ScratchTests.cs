using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ScratchTests {
    readonly ITestOutputHelper o;
    public ScratchTests(ITestOutputHelper o) { this.o = o; }
    [Fact]
    public void ManySeeds() {
        Game g = new Game();
        var sw = Stopwatch.StartNew();
        int n = 0, fails = 0;
        var rnd = new System.Random(1);
        foreach (float d in new[] { 0f, 0.1f, 0.3f, 0.5f, 0.75f, 0.9f, 1f }) {
            for (int i = 0; i < 15; i++) {
                int seed = rnd.Next(0, 100000);
                try {
                    g.isle.Generate(-1, seed, d);
                    int flat = g.isle.cells.Count(c => c.flat);
                    if (i < 2) o.WriteLine($"d={d} seed={seed} flat={flat} saplings={g.isle.cells.Count(c => c.type == Cell.eType.Sapling)} hunter={g.isle.cells.Count(c => c.type == Cell.eType.Hunter)} env={g.isle.GetEnvironmentData().name}");
                } catch (Exception e) { fails++; if (fails < 2) o.WriteLine(e.ToString()); }
                n++;
            }
        }
        o.WriteLine($"{n} islands, {fails} failures, {sw.ElapsedMilliseconds} ms");
    }
}
public class Scratch2 {
    readonly ITestOutputHelper o;
    public Scratch2(ITestOutputHelper o) { this.o = o; }
    [Fact]
    public void W() {
        Game g = new Game();
        g.Play();
        g.save.tutorialStage = g.menu.tutorials.Length;
        var wm = g.Watchman.occupier.GetComponent<Watchman>();
        var f = typeof(Watchman).GetField("state", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance);
        for (int i = 0; i < 10; i++) { g.Wait(0.1f); o.WriteLine($"{f.GetValue(wm)} {wm.transform.rotation.eulerAngles} {wm.enabled} {wm.gameObject.activeInHierarchy} pe {g.picker.GetEnergy()} intut {g.menu.IsInTutorial()}"); }
        foreach (var e in Engine.exceptions) o.WriteLine(e.ToString());
    }
}
