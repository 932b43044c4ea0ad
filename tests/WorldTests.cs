/*
 * Checks world behaviour over simulated time: a watchman turns, summons a hound and drains what it
 * sees into empty cells, and each island hazard is reached by trying seeds until one produces it.
 * Sounds counts the audio sources under the menu that use a given clip.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests {
    [Fact]
    public void WatchmanTurnsAndDrainsWhatItSeesIntoEmptyCells() {
        Game g = new Game();
        g.Play();
        // Setting the stage to the number of tutorials puts it past the last one.
        g.save.tutorialStage = g.menu.tutorials.Length;
        Transform w = g.Watchman.occupier.transform;
        float turned = 0f;
        // Sixty steps of 0.1 s add up six seconds of turning, which must total more than 20
        // degrees.
        for (int i = 0; i < 60; i++) {
            Quaternion before = w.rotation;
            g.Wait(0.1f);
            turned += Quaternion.Angle(before, w.rotation);
        }
        Assert.True(turned > 20f);
        // it half saw something at the start, and summoned a hound next to it
        Assert.Contains(g.isle.cells, c => c.type == Cell.eType.Hound);

        Transform eye = w.Find("eye");
        // The target is the first empty flat cell with a clear line of sight from the eye, so the
        // watchman can see it.
        Cell target = g.isle.cells.Where(c => c.flat && c.type == Cell.eType.Null)
            .First(c => g.isle.TestLineOfSight(eye.position, c) == IslandGenerator.eLOS.Clear);
        g.isle.SetCell(target, Cell.eType.Totem, true);
        Vector3 d = g.isle.GetGroundPosPure(target) - w.position;
        // Height is dropped from the direction so the watchman turns only about the vertical axis.
        w.rotation = Quaternion.LookRotation(new Vector3(d.x, 0f, d.z));
        // These values are captured so that the later checks can compare against them.
        float[] energies = g.isle.cells.Select(c => c.energy).ToArray();
        float playerEnergy = g.picker.GetEnergy();
        bool surge = false;
        for (int i = 0; i < 20; i++) {
            g.Wait(0.1f);
            surge |= Engine.objects.Any(o => o.name == "energySurge(Clone)");
        }
        Assert.True(surge);
        // The drain may fall on the totem or on the player, so either is accepted.
        Assert.True(target.energy < 3f || g.picker.GetEnergy() < playerEnergy - 0.5f);
        // Some cell that had no energy must now hold some.
        Assert.Contains(Enumerable.Range(0, energies.Length), i => energies[i] == 0f && g.isle.cells[i].energy > 0f);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void HazardsDrainShakeAndStrike() {
        Game g = new Game();
        g.Play();
        IslandGenerator isle = g.isle;
        foreach (IsleEnvironment.eHazard hazard in new[] { IsleEnvironment.eHazard.EnergyDrain, IsleEnvironment.eHazard.Earthquake, IsleEnvironment.eHazard.Lightning }) {
            int seed = 0;
            // Seeds 1, 2, … are tried until the generated environment has the hazard being
            // checked.
            do {
                isle.Generate(-1, ++seed, 0.5f);
            } while (isle.GetEnvironmentData().hazard != hazard);
            isle.InitGameplay();
            float energy = g.picker.GetEnergy();
            float playerY = g.s.player.transform.position.y;
            // 160 updates of 0.3 s make 48 s, so a drain of 0.025 per second removes 1.2 energy.
            for (int i = 0; i < 160; i++) {
                isle.UpdateEnvironment(0.3f, g.picker);
            }
            switch (hazard) {
                case IsleEnvironment.eHazard.EnergyDrain:
                    Assert.Equal(energy - 48f * 0.025f, g.picker.GetEnergy(), 0.001f);
                    break;
                case IsleEnvironment.eHazard.Earthquake:
                    // five rumbles on the way down, one quake, and the island and player sink together
                    Assert.Equal(5, Sounds(g, "rumble_Quake"));
                    Assert.Equal(1, Sounds(g, "event_Quake"));
                    Assert.InRange(isle.transform.position.y, -2f, -1f);
                    // The player's height must move by the same amount as the island's.
                    Assert.Equal(playerY + isle.transform.position.y, g.s.player.transform.position.y, 3);
                    break;
                case IsleEnvironment.eHazard.Lightning:
                    Assert.Equal(1, Sounds(g, "event_Storm"));
                    break;
            }
        }
    }

    /// <summary>
    /// The ?. operators skip children that have no AudioSource or no clip.
    /// </summary>
    static int Sounds(Game g, string clip) =>
        Enumerable.Range(0, g.menu.transform.childCount).Count(i => g.menu.transform.GetChild(i).GetComponent<AudioSource>()?.clip?.name == clip);
}
