/*
 * Checks island generation directly through IslandGenerator. The first test generates each
 * campaign island that has an obelisk or a difficulty over 0.8, plus several seed and difficulty
 * pairs, and checks the mesh, texture, collider and which inhabitants exist. It then covers a tiny
 * zero-difficulty island and the empty-cell search. Snapshot turns every cell's type, energy and
 * ground height into one string, so two generations can be compared. The last test checks the
 * totem stack height at set energies.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class IslandTests {
    static string Snapshot(IslandGenerator isle) =>
        string.Join(",", isle.cells.Select(c => (int)c.type + ":" + c.energy + ":" + c.GetGroundPos().y));

    [Fact]
    public void ASeedBuildsTerrainCellsAndEveryInhabitant() {
        Game g = new Game();
        g.Click("New Game");
        g.Wait(1f);
        IslandGenerator isle = g.isle;
        foreach (Island island in g.menu.campaign.islandList.Where(i => i.obelisk >= 0 || i.difficulty > 0.8f)) {
            isle.Generate(island);
            MeshCollider mc = isle.GetComponent<MeshCollider>();
            // A 64 by 64 grid has 4096 quads of two triangles with three indices each: 64 * 64 * 6
            // = 24576 entries.
            Assert.Equal(64 * 64 * 6, mc.sharedMesh.triangles.Length);
            Texture2D tex = (Texture2D)isle.GetComponent<MeshRenderer>().material.mainTexture;
            Assert.Equal(64, tex.width);
            Cell start = g.PlayerCell;
            Assert.True(start.flat);
            // A ray 20 long, cast down from 10 above the start cell, must hit the island's own
            // collider.
            Assert.True(Physics.Raycast(isle.GetGroundPosPure(start) + Vector3.up * 10f, Vector3.down, out RaycastHit hit, 20f));
            Assert.Equal(isle.transform, hit.transform);
            float peak = isle.cells.Where(c => c.flat).Max(c => c.GetGroundPos().y);
            // The Watchman stands on the highest flat ground.
            Assert.Equal(peak, g.Watchman.GetGroundPos().y);
            // Hunters appear exactly when difficulty plus a seed term passes HunterThreshold. For
            // example, difficulty 0.85 with a seed ending in 7 gives 0.85 + 0.07 = 0.92.
            Assert.Equal(island.difficulty + (island.seed % 10) * 0.01f > isle.HunterThreshold, isle.cells.Any(c => c.type == Cell.eType.Hunter));
            Assert.Contains(isle.cells, c => c.type == Cell.eType.Tree);
            Assert.Contains(isle.cells, c => c.type == Cell.eType.Totem);
            Assert.Equal(island.obelisk >= 0, isle.cells.Any(c => c.type == Cell.eType.Obelisk));
            // Types after Player in the enum are inhabitants, and each must have an active
            // occupier object.
            Assert.All(isle.cells.Where(c => c.type > Cell.eType.Player), c => Assert.True(c.occupier.activeInHierarchy));
        }
        // the title's island, and time-trial islands at low and high difficulty
        foreach ((int seed, float difficulty) in new[] { (-1, 1f), (727200, 0.1f), (747200, 0.9f), (1014000, 1f) }) {
            isle.Generate(-1, seed, difficulty, -1, seed < 0);
            Assert.Single(isle.cells, c => c.type == Cell.eType.Player);
            Assert.Single(isle.cells, c => c.type == Cell.eType.Watchman);
            Assert.Contains(isle.cells, c => c.type == Cell.eType.Totem);
        }
        // difficulty 0, three flat cells: fewer than the ten the plant draw leaves out, too few for all plants
        Assert.True(Task.Run(() => isle.Generate(-1, 86, 0f)).Wait(10000));
        Assert.Single(isle.cells, c => c.type == Cell.eType.Player);
        // Any exception the engine recorded during these generations fails the test.
        Assert.Empty(Engine.exceptions);

        // the empty-cell search reaches the high side of each ring and rings that cross the grid edge
        isle.Generate(-1, 1234, 0.2f);
        // The chosen cell has the smallest x + z, nearest the grid's low corner. Giving every
        // other cell energy makes it the only one the search should return.
        Cell free = isle.cells.Where(c => c.flat && c.type == Cell.eType.Null).OrderBy(c => c.GetGroundPos().x + c.GetGroundPos().z).First();
        foreach (Cell c in isle.cells.Where(c => c != free)) {
            c.energy = 1f;
        }
        Assert.Same(free, isle.ScanForEmptyCellNearby(0f, 9999f, free.GetGroundPos() - new Vector3(2f, 0f, 2f), 256, false));
        Assert.Same(free, isle.ScanForEmptyCellNearby(0f, 9999f, new Vector3(0.5f, 0f, 0.5f), 256, false));
    }

    [Fact]
    public void TheSameSeedGivesTheSameIsland() {
        Game g = new Game();
        g.isle.Generate(-1, 1234, 0.2f);
        // A different seed and difficulty in between must change the snapshot. Matching the first
        // snapshot afterwards shows nothing carries over between generations.
        string first = Snapshot(g.isle);
        g.isle.Generate(-1, 99, 0.95f);
        Assert.NotEqual(first, Snapshot(g.isle));
        g.isle.Generate(-1, 1234, 0.2f);
        Assert.Equal(first, Snapshot(g.isle));
    }

    [Fact]
    public void StackHeightGrowsAboveThreeEnergyInShrinkingSteps() {
        Game g = new Game();
        // Below 3 energy there is no stack, and 3.5 gives 0.15 and 4 gives 0.3. Each further whole
        // unit adds 0.95 times the last step, so 5.5 gives 0.3 + 0.285 + half of 0.27075 =
        // 0.720375.
        Assert.Equal(0f, g.isle.GetTotemStackHeight(2.9f));
        Assert.Equal(0.15f, g.isle.GetTotemStackHeight(3.5f), 4);
        Assert.Equal(0.3f, g.isle.GetTotemStackHeight(4f), 4);
        Assert.Equal(0.3f + 0.285f + 0.5f * 0.27075f, g.isle.GetTotemStackHeight(5.5f), 4);
    }
}
