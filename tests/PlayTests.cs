using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests {
    [Fact]
    public void FeedingGrowsACellWithTheEnergyThePlayerGives() {
        Game g = new Game();
        g.Play();
        Cell c = g.AimAtEmptyCell();
        float before = g.picker.GetEnergy();
        g.Hold(KeyCode.Mouse0, 0.8f);
        Assert.Equal(Cell.eType.Sapling, c.type);
        Assert.True(c.energy > 0.5f);
        Assert.Equal(before - c.energy, g.picker.GetEnergy(), 1);
        Assert.Contains(Engine.objects, o => o.name == "fxThresholdRipple(Clone)" && o.activeInHierarchy);
        g.Hold(KeyCode.Mouse0, 1.5f);
        Assert.Equal(Cell.eType.Totem, c.type);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void FeedingIsRefusedAtOneEnergy() {
        Game g = new Game();
        g.Play();
        Cell c = g.AimAtEmptyCell();
        g.picker.AdjustEnergy(1f - g.picker.GetEnergy());
        g.Hold(KeyCode.Mouse0, 0.5f);
        Assert.Equal(0f, c.energy);
        Assert.True(g.menu.GetEnergyJitter() > 0f);
    }

    [Fact]
    public void DrainingTakesACellsEnergyUpToTheCapacity() {
        Game g = new Game();
        g.Play();
        Cell c = g.AimAtEmptyCell();
        g.isle.SetCell(c, Cell.eType.Tree, true);
        Assert.True(g.Aim(c, g.isle.GetGroundPosPure(c)));
        float before = g.picker.GetEnergy();
        g.Hold(KeyCode.Mouse1, 0.5f);
        Assert.True(g.picker.GetEnergy() > before + 0.3f);
        Assert.True(c.energy < 2f);

        g.save.stats.maxEnergy = g.picker.GetEnergy();
        float full = g.picker.GetEnergy();
        g.Hold(KeyCode.Mouse1, 0.3f);
        // a frame's drain may pass the capacity: the check comes before the gain
        Assert.True(g.picker.GetEnergy() <= full + Time.deltaTime);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void FeedingATotemForASecondMovesThePlayerOntoIt() {
        Game g = new Game();
        g.Play();
        Cell from = g.PlayerCell;
        Cell c = g.AimAtEmptyCell();
        g.isle.SetCell(c, Cell.eType.Totem, true);
        Vector3 skull = c.occupier.GetComponentInChildren<BoxCollider>().bounds.center;
        g.s.controller.LookAt(skull);
        float t0 = Time.time;
        Input.Press(KeyCode.Mouse0);
        for (int i = 0; i < 120 && c.type != Cell.eType.Player; i++) {
            g.Wait(1f / 60f);
        }
        Input.Release(KeyCode.Mouse0);
        Assert.InRange(Time.time - t0, 0.9f, 1.5f);
        Assert.Equal(Cell.eType.Player, c.type);
        Assert.Equal(Cell.eType.Totem, from.type);
        Assert.Same(c, g.isle.GetCellAtPosition(g.s.player.transform.position));
        Vector3 look = g.isle.GetGroundPos(from) + Vector3.up * 1.8f - g.picker.transform.position;
        Assert.True(Vector3.Angle(g.picker.transform.forward, look) < 1f);
        Assert.Empty(Engine.exceptions);
    }
}
