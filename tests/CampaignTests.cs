/*
 * Drives whole campaign flows through the Game harness. Each test starts a fresh game, plays into
 * the first level, and checks which MenuManager state follows: game over, a drained Watchman, the
 * demo and boss endings, or a choice on the map. Two static helpers share the map work.
 * IslandIcons collects the island buttons from GUI.drawn, and Select clicks one and reports the
 * active island, so icons are read only after a Wait that lets the map draw. Tests write save
 * fields such as levelState and loreCount directly, then wait so the map's next frames see the new
 * locks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CampaignTests {
    // From gameplay through Pause and Exit to the campaign map.
    static void ToMap(Game g) {
        g.Play();
        g.Press(KeyCode.Escape);
        g.Wait(0.2f);
        g.Click("Exit");
        g.Wait(1f);
        // Fails inside the helper when Pause then Exit did not reach the map, so callers can
        // assume the map is showing.
        Assert.Equal(MenuManager.eState.Map, g.menu.GetState());
    }

    /// <summary>
    /// Both icon textures count, islandEnemy and island; other buttons such as Play are left out,
    /// so the list holds only island icons.
    /// </summary>
    static List<Rect> IslandIcons(Game g) =>
        GUI.drawn.Where(d => d.kind == "button" && (d.texture == "islandEnemy" || d.texture == "island")).Select(d => d.rect).ToList();

    [Fact]
    public void GameOverAtZeroEnergyReturnsToTheMap() {
        Game g = new Game();
        g.Play();
        int island = g.menu.GetActiveIsland();
        // A change of -50 drives energy to zero, the condition this test names, and the game-over
        // state follows within 0.1 seconds.
        g.picker.AdjustEnergy(-50f);
        g.Wait(0.1f);
        Assert.Equal(MenuManager.eState.GameOver, g.menu.GetState());
        Assert.True(g.Shows("Your Light Fades"));
        g.Wait(1.5f);
        // Space after the 1.5-second wait dismisses the screen; the lost island stays unlocked and
        // not completed, so it can be played again.
        g.Press(KeyCode.Space);
        g.Wait(1f);
        Assert.Equal(MenuManager.eState.Map, g.menu.GetState());
        Assert.False(g.save.levelState[island].locked);
        Assert.False(g.save.levelState[island].completed);
    }

    [Fact]
    public void DrainingTheWatchmanCompletesTheIslandUnlocksItsLinksAndBanksEnergy() {
        Game g = new Game();
        g.Play();
        CampaignManager campaign = g.menu.campaign;
        int island = g.menu.GetActiveIsland();
        // The 3 added here feeds the banked total: the drain below ends the level with no Wait,
        // and the save's energy is then exactly 8.
        g.picker.AdjustEnergy(3f);
        g.isle.DrainCell(g.Watchman, 10f);
        Assert.Equal(MenuManager.eState.LevelComplete, g.menu.GetState());
        Assert.True(g.save.levelState[island].completed);
        // Only non-negative connection entries are checked, since each one indexes levelState;
        // every such neighbour must be unlocked.
        Assert.All(campaign.islandList[island].connections.Where(c => c >= 0), c => Assert.False(g.save.levelState[c].locked));
        Assert.Equal(8f, g.save.energy);
        // After 15 seconds the level-complete screen gives way to the map, unlike the next test,
        // where three islands are complete.
        g.Wait(15f);
        Assert.Equal(MenuManager.eState.Map, g.menu.GetState());
    }

    [Fact]
    public void AfterThreeIslandsTheDemoSplashAndAfterTheBossTheEnding() {
        Game g = new Game();
        g.Play();
        // Islands 1 and 2 are marked complete so that, with the level drained below, three islands
        // count as done and the demo splash replaces the map.
        g.save.levelState[1].completed = g.save.levelState[2].completed = true;
        g.isle.DrainCell(g.Watchman, 10f);
        g.Wait(15f);
        Assert.Equal(MenuManager.eState.DemoSplash, g.menu.GetState());

        // A second fresh game is used for the boss path, since the first now sits on the demo
        // splash.
        g = new Game();
        g.Play();
        int boss = g.menu.campaign.islandList.First(i => i.boss).idx;
        // Only the boss stays unlocked, so the map draws exactly one island icon, which Single
        // below requires.
        g.menu.SetState(MenuManager.eState.Map);
        for (int i = 0; i < g.save.levelState.Length; i++) {
            g.save.levelState[i].locked = i != boss;
        }
        // One short of the total lore is the count at which TheBossIslandWaitsForTheLore shows the
        // boss icon becoming selectable.
        g.save.loreCount = g.save.totalLoreCount - 1;
        g.Wait(0.5f);
        Assert.Equal(boss, Select(g, IslandIcons(g).Single()));
        g.Click("Play");
        g.Wait(5f);
        Assert.Equal(MenuManager.eState.Gameplay, g.menu.GetState());
        g.isle.DrainCell(g.Watchman, 10f);
        g.Wait(15f);
        // Finishing the boss leads to the ending rather than the map or demo splash, and Space
        // then moves on to the credits.
        Assert.Equal(MenuManager.eState.CampaignComplete, g.menu.GetState());
        Assert.True(g.Shows("The end."));
        g.Press(KeyCode.Space);
        g.Wait(1f);
        Assert.Equal(MenuManager.eState.Credits, g.menu.GetState());
    }

    // Clicks an island icon and tells which island it selected.
    static int Select(Game g, Rect r) {
        g.ClickAt(r);
        // The short wait lets the click be handled before the active island is read.
        g.Wait(0.1f);
        return g.menu.GetActiveIsland();
    }

    [Fact]
    public void MapChoosesAnUnlockedIslandAndPlaysIt() {
        Game g = new Game();
        ToMap(g);
        CampaignManager campaign = g.menu.campaign;
        int start = campaign.GetStartIsland();
        // Completing and unlocking through CampaignManager, not through play, opens the start
        // island's connections, so connections[0] below is unlocked and drawn.
        campaign.Complete(start, g.save);
        campaign.UnlockLinked(start, g.save);
        g.Wait(0.5f);
        int next = campaign.islandList[start].connections[0];
        // Select runs on each icon in turn until one picks the linked island. Selecting on the map
        // already generates that island, as the seed check shows before Play is pressed.
        Rect icon = IslandIcons(g).First(r => Select(g, r) == next);
        Assert.Equal(campaign.islandList[next].seed, g.isle.GetLastSeed());
        Assert.True(g.Shows("Play"));
        g.Click("Play");
        // Play first enters the zoom state; gameplay follows within 4 seconds, on the same island
        // and seed.
        Assert.Equal(MenuManager.eState.ZoomIntoLevel, g.menu.GetState());
        g.Wait(4f);
        Assert.Equal(MenuManager.eState.Gameplay, g.menu.GetState());
        Assert.Equal(next, g.menu.GetActiveIsland());
        Assert.Equal(campaign.islandList[next].seed, g.isle.GetLastSeed());
    }

    [Fact]
    public void TheBossIslandWaitsForTheLore() {
        Game g = new Game();
        ToMap(g);
        CampaignManager campaign = g.menu.campaign;
        int boss = campaign.islandList.First(i => i.boss).idx;
        for (int i = 0; i < g.save.levelState.Length; i++) {
            g.save.levelState[i].locked = i != boss;
        }
        g.Wait(0.5f);
        Rect icon = IslandIcons(g).Single();
        // With only the boss unlocked and lore below the threshold, clicking its icon must not
        // pick the boss. Raising loreCount to one short of the total lets the same icon pick it.
        Assert.NotEqual(boss, Select(g, icon));
        g.save.loreCount = g.save.totalLoreCount - 1;
        Assert.Equal(boss, Select(g, icon));
    }
}
