/*
 * Checks the start of the game: the title screen's buttons, island and music, New Game through the
 * tutorial into the first island, and Exit ending the program. No case may leave entries in
 * Engine.exceptions.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests {
    [Fact]
    public void TitleShowsMenuIslandAndMusic() {
        Game g = new Game();
        Assert.Equal(MenuManager.eState.Title, g.menu.GetState());
        foreach (string b in new[] { "New Game", "Options", "Credits", "Exit", "V1.2" }) {
            Assert.True(g.Shows(b), b);
        }
        Assert.Contains(g.isle.cells, c => c.flat);
        MusicManager music = g.menu.GetComponent<MusicManager>();
        // src1 plays the title track, while the island track plays on src0.
        Assert.True(music.src1.isPlaying && music.src1.clip.name == "track_title");
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void NewGameGoesThroughTheTutorialScreenIntoTheLevel() {
        Game g = new Game();
        Assert.True(g.Click("New Game"));
        g.Wait(1f);
        Assert.Equal(MenuManager.eState.Tutorial, g.menu.GetState());
        Assert.True(g.save.IsActive());
        CampaignManager campaign = g.menu.campaign;
        int start = campaign.GetStartIsland();
        // After New Game, only the campaign's start island is unlocked.
        Assert.Equal(new[] { start }, Enumerable.Range(0, g.save.levelState.Length).Where(i => !g.save.levelState[i].locked));
        g.Click("Continue");
        g.Wait(1.5f);
        Assert.Equal(MenuManager.eState.Gameplay, g.menu.GetState());
        // The island played is generated from the start island's seed.
        Assert.Equal(campaign.islandList[start].seed, g.isle.GetLastSeed());
        MusicManager music = g.menu.GetComponent<MusicManager>();
        Assert.StartsWith("track_island", music.src0.clip.name);
        Assert.True(music.src0.isPlaying);
        // The player stands on a cell marked Player.
        Assert.Equal(Cell.eType.Player, g.isle.GetCellAtPosition(g.s.player.transform.position).type);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ExitEndsTheProgram() {
        Game g = new Game();
        g.Click("Exit");
        g.Wait(1f);
        Assert.True(Engine.quit);
    }
}
