/*
 * Exercises game rules through a fresh Game or SaveGame per case: the save file round trip, best
 * times per difficulty and level, story choice and lore endings, feeding and draining cells, and
 * the menu back stack. Several cases share static state (SaveLoad.savedGames, Engine.objects,
 * Application.persistentDataPath), so values set in one case remain visible to any case that runs
 * after it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

public class RuleTests {
    [Fact]
    public void TheSaveFileIsWrittenAndReadBackButNotLoadedInTheDemo() {
        Game g = new Game();
        g.Play();
        // Difficulty 0.75 and level 7 form the key that the read-back checks after serialization.
        g.save.LogBestTime(42f, 0.75f, 7);
        SaveLoad.Save();
        List<SaveGame> read;
        // The file is read with BinaryFormatter and SaveBinder directly, not through
        // SaveLoad.Load, so what was written is checked apart from how it gets loaded.
        using (FileStream f = File.OpenRead(Path.Combine(Application.persistentDataPath, "savedGames.annwn"))) {
            read = (List<SaveGame>)new BinaryFormatter { Binder = new SaveBinder() }.Deserialize(f);
        }
        Assert.Equal(g.save.worldSeed, read[0].worldSeed);
        Assert.Equal(g.save.storyfragments, read[0].storyfragments);
        Assert.Equal(42f, read[0].GetBestTime(0.75f, 7));

        // The list is cleared first so that anything Load adds would be visible; it must stay
        // empty even though the file now exists.
        SaveLoad.savedGames = new List<SaveGame>();
        SaveLoad.Load();
        Assert.Empty(SaveLoad.savedGames);
    }

    [Fact]
    public void BestTimesAreKeptPerSeedAndDifficultyAndOnlyImprove() {
        SaveGame save = new SaveGame();
        // persistentDataPath is static, so this temporary folder also stays in effect for cases
        // that run afterwards.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "island-tests", "times");
        save.Init(0);
        // -1 means no time has been recorded for this difficulty and level.
        Assert.Equal(-1f, save.GetBestTime(0.75f, 5));
        // Lower is better: 30 is stored, 31 is refused, and 20 replaces 30.
        Assert.True(save.LogBestTime(30f, 0.75f, 5));
        Assert.False(save.LogBestTime(31f, 0.75f, 5));
        Assert.True(save.LogBestTime(20f, 0.75f, 5));
        // A new difficulty or a new level is a separate slot, so its first time is always
        // accepted.
        Assert.True(save.LogBestTime(50f, 0.9f, 5));
        Assert.True(save.LogBestTime(60f, 0.75f, 6));
        Assert.Equal(20f, save.GetBestTime(0.75f, 5));
        Assert.Equal(50f, save.GetBestTime(0.9f, 5));
        Assert.True(save.GetCompletionStatus(0.75f, 6));
        // Level 6 has a time only at difficulty 0.75, so difficulty 1 reports it as not completed.
        Assert.False(save.GetCompletionStatus(1f, 6));
    }

    [Fact]
    public void StoriesArePickedBySeedAndTheLastFragmentEndsByTheChoicesMade() {
        SaveGame save = new SaveGame();
        // The story follows the seed: -1, 0 and 1 give stories 0, 1 and 2.
        save.Init(-1);
        Assert.Equal(0, save.storyid);
        Assert.Equal(4, save.totalLoreCount);
        save.Init(0);
        Assert.Equal(1, save.storyid);
        save.Init(1);
        Assert.Equal(2, save.storyid);

        // Without a choice, FindLore returns the bare fragment key and loreCount stays 0.
        Assert.Equal("STORY02_00", save.FindLore(3));
        Assert.Equal(0, save.loreCount);
        // Choice 0 appends _PP and choice 1 appends _NN, and asking again returns the same keys.
        Assert.Equal("STORY02_00_PP", save.FindLore(3, 0));
        Assert.Equal("STORY02_01_NN", save.FindLore(5, 1));
        Assert.Equal("STORY02_00", save.FindLore(3));
        Assert.Equal("STORY02_00_PP", save.FindLore(3, 0));
        Assert.Equal("STORY02_02_PP", save.AddLore(8, 0));
        // Row 2 stores each found fragment as island + 1, negated for choice 1 (3→4, 5→-6, 8→9),
        // so 0 marks a fragment not yet found.
        Assert.Equal(new[] { 4, -6, 9, 0 }, Enumerable.Range(0, 4).Select(i => save.storyfragments[2, i]));
        // two kind choices of three: the kind ending
        Assert.Equal("STORY02_03_PPP", save.AddLore(9, 0));
        Assert.Equal(4, save.loreCount);
        // With all four fragments found, nothing more can be added.
        Assert.Null(save.AddLore(10, 0));

        // Re-initialising with seed 1 restarts the story; choices 1, 1, 0, 1 are mostly harsh, so
        // the ending is NNN.
        save.Init(1);
        save.AddLore(1, 1);
        save.AddLore(2, 1);
        save.AddLore(3, 0);
        Assert.Equal("STORY02_03_NNN", save.AddLore(4, 1));
    }

    [Fact]
    public void FeedingCrossesThresholdsOnceAndReturnsTheEnergyTaken() {
        Game g = new Game();
        g.Play();
        // Watchmen are switched off so that none of them drains the cells fed below.
        foreach (GameObject o in Engine.objects.Where(o => o.GetComponent<Watchman>() != null)) {
            o.GetComponent<Watchman>().enabled = false;
        }
        Cell c = g.isle.cells.First(x => x.flat && x.type == Cell.eType.Null);
        int Ripples() => Engine.objects.Count(o => o.name == "fxThresholdRipple(Clone)" && o.activeSelf);
        int earlier = Ripples();
        // FeedCell returns the energy taken as a negative number; 0.4 stays below the first
        // threshold, so no ripple appears.
        Assert.Equal(-0.4f, g.isle.FeedCell(c, 0.4f), 4);
        Assert.Equal(earlier, Ripples());
        // Reaching 0.6 crosses one threshold, and the further 2 crosses two more and turns the
        // cell into a Totem.
        g.isle.FeedCell(c, 0.2f);
        Assert.Equal(earlier + 1, Ripples());
        g.isle.FeedCell(c, 2f);
        Assert.Equal(earlier + 3, Ripples());
        Assert.Equal(Cell.eType.Totem, c.type);
        // The ripple effects are gone 2.5 seconds later.
        g.Wait(2.5f);
        Assert.Equal(0, Ripples());
        Assert.Equal(3f, c.energy);

        Cell watch = g.Watchman;
        // The watchman's cell takes no energy.
        Assert.Equal(0f, g.isle.FeedCell(watch, 1f));
        Cell cairn = g.isle.cells.First(x => x.flat && x.type == Cell.eType.Null);
        g.isle.SetCell(cairn, Cell.eType.Cairn, true);
        Assert.Equal(-0.5f, g.isle.FeedCell(cairn, 0.5f), 4);
        // Going beyond what the cairn takes clears it back to an empty cell.
        g.isle.FeedCell(cairn, 0.6f);
        Assert.Equal(Cell.eType.Null, cairn.type);
    }

    [Fact]
    public void DrainingThePlayerCellTakesFromThePlayerNotTheCell() {
        Game g = new Game();
        g.Play();
        Cell me = g.PlayerCell;
        float e = g.picker.GetEnergy();
        // Draining the player's cell takes from the picker while the cell keeps its energy of 3.
        Assert.Equal(1f, g.isle.DrainCell(me, 1f));
        Assert.Equal(e - 1f, g.picker.GetEnergy());
        Assert.Equal(3f, me.energy);
        // A request larger than what remains empties the picker, returns 0 and leaves the cell a
        // Player without throwing.
        Assert.Equal(0f, g.isle.DrainCell(me, 10f));
        Assert.Equal(0f, g.picker.GetEnergy());
        Assert.Equal(Cell.eType.Player, me.type);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void KeysMoveThroughTheMenuAndBackReturnsDownTheStack() {
        Game g = new Game();
        // Down then Return opens the second title entry, Options.
        g.Press(KeyCode.DownArrow);
        g.Press(KeyCode.Return);
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Options, g.menu.GetState());
        g.Press(KeyCode.Backspace);
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Title, g.menu.GetState());
        // Back on the title screen has nowhere further to go.
        g.Press(KeyCode.Backspace);
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Title, g.menu.GetState());

        g.Play();
        g.Press(KeyCode.Escape);
        g.Click("Options");
        g.Wait(0.5f);
        // During play, Back walks Options → Paused → Gameplay → Map.
        g.Press(KeyCode.Backspace);
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Paused, g.menu.GetState());
        g.Press(KeyCode.Backspace);
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Gameplay, g.menu.GetState());
        g.Press(KeyCode.Backspace);
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Map, g.menu.GetState());
    }
}
