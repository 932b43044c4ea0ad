/*
 * Drives the campaign screens by clicking rectangles taken from the recorded GUI draw calls.
 * ToCampaignTab switches to the map and clicks a named tab, and Pips recovers the skill pip
 * positions, which the skill case clicks to buy and sell against banked energy. The journal case
 * checks which lore keys are shown and that scrolling moves them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScreenTests {
    static void ToCampaignTab(Game g, string tab) {
        g.menu.SetState(MenuManager.eState.Map);
        g.Wait(0.2f);
        // Click returns false when the tab label is not on screen.
        Assert.True(g.Click(tab));
        g.Wait(1.5f);
    }

    // The skill pips in drawing order: three branches of five tiers, each followed by its base.
    static List<Rect> Pips(Game g) {
        var pips = new List<Rect>();
        // Stopping one short of the end keeps the draw call after each box within range.
        for (int i = 0; i + 1 < GUI.drawn.Count; i++) {
            GUI.Drawn box = GUI.drawn[i], pip = GUI.drawn[i + 1];
            // A pip is an energy texture drawn straight after a softBg box, with centres less than
            // one unit apart horizontally.
            if (box.texture == "softBg" && pip.texture != null && pip.texture.StartsWith("energy") &&
                Mathf.Abs(box.rect.x + box.rect.width * 0.5f - (pip.rect.x + pip.rect.width * 0.5f)) < 1f) {
                pips.Add(pip.rect);
            }
        }
        return pips;
    }

    [Fact]
    public void SkillsAreBoughtAndSoldWithBankedEnergyWithinTheLimits() {
        Game g = new Game();
        g.Play();
        ToCampaignTab(g, "Skills");
        Stats stats = g.save.stats;
        // With six entries per branch, index 6 is the first tier of the second branch, which sets
        // maxEnergy.
        Rect capacity1 = Pips(g)[6];
        g.save.energy = 8f;
        g.ClickAt(capacity1);
        Assert.Equal(25f, stats.maxEnergy);
        g.Wait(1f);
        g.save.energy = 9f;
        // Going from 9 to 5 shows that this tier costs 4.
        g.ClickAt(capacity1);
        Assert.Equal(30f, stats.maxEnergy);
        Assert.Equal(5f, g.save.energy);
        g.Wait(1f);
        // the refund of 4 may not overflow the 25 left after the sale
        g.save.energy = 22f;
        g.ClickAt(capacity1);
        Assert.Equal(30f, stats.maxEnergy);
        g.Wait(1f);
        g.save.energy = 21f;
        // At 21 the sale goes through: the refund of 4 brings energy to exactly 25.
        g.ClickAt(capacity1);
        Assert.Equal(25f, stats.maxEnergy);
        Assert.Equal(25f, g.save.energy);
        g.Wait(1f);
        g.save.energy = 20f;
        // Index 0 is the first branch's first tier and index 12 the third's; together they take 8
        // of the 20.
        g.ClickAt(Pips(g)[0]);
        Assert.Equal(1.25f, stats.drainSpeed);
        g.Wait(1f);
        g.ClickAt(Pips(g)[12]);
        Assert.Equal(1.25f, stats.feedSpeed);
        Assert.Equal(12f, g.save.energy);
    }

    [Fact]
    public void JournalListsFoundMemoriesWithTheirBranchAndScrolls() {
        Game g = new Game();
        g.Play();
        // The kind memory comes from the first island with an obelisk, the harsh one from the last
        // such island that is not a boss.
        int kind = g.menu.campaign.islandList.First(i => i.obelisk >= 0).idx;
        int harsh = g.menu.campaign.islandList.Last(i => i.obelisk >= 0 && !i.boss).idx;
        string first = g.save.FindLore(kind, 0);
        string second = g.save.FindLore(harsh, 1);
        ToCampaignTab(g, "Journal");
        // The first 10 characters drop the choice suffix, as STORY02_00 from STORY02_00_PP, so
        // both the fragment title and its ending text must be shown.
        Assert.True(g.Shows(StringTable.Get(first.Substring(0, 10))));
        Assert.True(g.Shows(StringTable.Get(first)));
        Assert.EndsWith("_PP", first);
        Assert.True(g.Shows(StringTable.Get(second)));
        Assert.EndsWith("_NN", second);
        float y = GUI.drawn.First(d => d.text == StringTable.Get(first)).rect.y;
        // A downward scroll must move the entry up by more than 50 units within a second.
        Input.mouseScrollDelta = new Vector2(0f, -20f);
        g.Wait(1f);
        Assert.True(GUI.drawn.First(d => d.text == StringTable.Get(first)).rect.y < y - 50f);
    }
}
