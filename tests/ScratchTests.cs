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
    public void Drain() {
        Game g = new Game();
        g.Play();
        Cell c = g.AimAtEmptyCell();
        g.isle.SetCell(c, Cell.eType.Tree, true);
        o.WriteLine($"aim {g.Aim(c, g.isle.GetGroundPosPure(c))} type {c.type} e {c.energy} pe {g.picker.GetEnergy()} state {g.menu.GetState()}");
        Cell from = g.PlayerCell;
        Vector3 skull = c.occupier.GetComponentInChildren<BoxCollider>().bounds.center;
        g.s.controller.LookAt(skull);
        for (int i = 0; i < 80; i++) { Input.Press(KeyCode.Mouse0); g.Wait(1/60f);
          if (i % 10 == 0) o.WriteLine($"tgt {(g.picker.GetTargetCell() == c)} {g.picker.GetTargetCell()?.type} c {c.type} from {from.type} fwd {g.picker.transform.forward} skull {skull} head {g.picker.transform.position}"); }
        foreach (var l in g.log.TakeLast(5)) o.WriteLine(l);
    }
}
