/*
 * Tests what the player does in a level: feeding a cell with the left button, turning with the
 * mouse, draining with the right button and moving onto a totem; ObeliskAndHudTests covers obelisk
 * choices, tutorial tips and the HUD. Each test plays into the first level and uses
 * Game.AimAtEmptyCell or Aim to point the picker's ray at a chosen cell. It then presses or holds
 * mouse buttons over simulated frames. Checks cover cell type and energy, the player's energy,
 * spawned effect objects and GUI.drawn. Input.Press and Release keep a button down across several
 * waits, where Hold covers one stretch.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests {
    [Fact]
    public void FeedingGrowsACellWithTheEnergyThePlayerGives() {
        Game g = new Game();
        g.Play();
        Cell c = g.AimAtEmptyCell();
        Vector3 centre = g.isle.GetGroundPosPure(c);
        // Aiming 0.4 off centre in x and z still targets the cell and leaves an angle for the
        // magnet to close.
        Assert.True(g.Aim(c, centre + new Vector3(0.4f, 0f, 0.4f)));
        float before = g.picker.GetEnergy();
        float offCentre = Vector3.Angle(g.picker.transform.forward, centre - g.picker.transform.position);
        Input.Press(KeyCode.Mouse0);
        g.Wait(0.8f);
        Assert.Equal(Cell.eType.Sapling, c.type);
        Assert.True(c.energy > 0.5f);
        // Energy the player lost equals what the cell gained, to one decimal place, and after 0.8
        // s the cell has passed 0.5 and become a sapling.
        Assert.Equal(before - c.energy, g.picker.GetEnergy(), 1);
        // the surge streams from the player to the cell, and the magnet pulls the view onto it
        Assert.Contains(Engine.objects, o => o.name == "energySurge(Clone)" && o.GetComponent<ParticleSystem>().isPlaying);
        // While the button was down, the magnet has at least halved the angle to the cell's
        // centre.
        Assert.True(Vector3.Angle(g.picker.transform.forward, centre - g.picker.transform.position) < offCentre * 0.5f);
        Input.Release(KeyCode.Mouse0);
        g.Wait(0.1f);
        // Releasing removes the surge object and leaves the threshold ripple active.
        Assert.DoesNotContain(Engine.objects, o => o.name == "energySurge(Clone)");
        Assert.Contains(Engine.objects, o => o.name == "fxThresholdRipple(Clone)" && o.activeInHierarchy);
        // A further 1.5 seconds of feeding grows the sapling into a totem.
        g.Hold(KeyCode.Mouse0, 1.5f);
        Assert.Equal(Cell.eType.Totem, c.type);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TheMouseTurnsTheRigAndTheHead() {
        Game g = new Game();
        g.Play();
        Vector3 forward = g.picker.transform.forward;
        Input.mouseDelta = new Vector2(10f, 0f);
        g.Wait(1f / 60f);
        // A mouse x delta of 10 turns the view by 10 * 0.8 * 2 = 16 degrees in one frame; 0.8 is
        // the default 80% sensitivity the options test starts from.
        Assert.Equal(10f * 0.8f * 2f, Vector3.Angle(forward, g.picker.transform.forward), 1);
        float pitch = g.picker.transform.forward.y;
        Input.mouseDelta = new Vector2(0f, 5f);
        g.Wait(1f / 60f);
        Assert.True(g.picker.transform.forward.y > pitch);
        g.save.invertY = true;
        Input.mouseDelta = new Vector2(0f, 5f);
        g.Wait(1f / 60f);
        // A positive y delta raises the view. With invertY, the same delta lowers it back, so the
        // height returns to the earlier pitch.
        Assert.Equal(pitch, g.picker.transform.forward.y, 3);
    }

    [Fact]
    public void FeedingIsRefusedAtOneEnergy() {
        Game g = new Game();
        g.Play();
        Cell c = g.AimAtEmptyCell();
        // Energy is set to exactly 1, where feeding is refused: the cell stays at 0, and the
        // energy display jitters instead.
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

        // Setting maxEnergy to the current energy makes any further draining meet the capacity at
        // once.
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
        // The view is aimed at the centre of the totem's box collider rather than its ground
        // point.
        Vector3 skull = c.occupier.GetComponentInChildren<BoxCollider>().bounds.center;
        g.s.controller.LookAt(skull);
        float t0 = Time.time;
        Input.Press(KeyCode.Mouse0);
        // The button is held for up to 120 frames, two seconds, stopping once the player has
        // moved; the move must take between 0.9 and 1.5 s.
        for (int i = 0; i < 120 && c.type != Cell.eType.Player; i++) {
            g.Wait(1f / 60f);
        }
        Input.Release(KeyCode.Mouse0);
        Assert.InRange(Time.time - t0, 0.9f, 1.5f);
        Assert.Equal(Cell.eType.Player, c.type);
        // The swap leaves a totem on the cell the player left.
        Assert.Equal(Cell.eType.Totem, from.type);
        Assert.Same(c, g.isle.GetCellAtPosition(g.s.player.transform.position));
        // After moving, the view faces a point 1.8 above the old cell, to within one degree.
        Vector3 look = g.isle.GetGroundPos(from) + Vector3.up * 1.8f - g.picker.transform.position;
        Assert.True(Vector3.Angle(g.picker.transform.forward, look) < 1f);
        Assert.Empty(Engine.exceptions);
    }
}

public class ObeliskAndHudTests {
    /// <summary>
    /// Turns an empty cell in view into an obelisk and aims at it, which shows the message for lore
    /// fragment 0.
    /// </summary>
    static Cell ObeliskInView(Game g) {
        Cell c = g.AimAtEmptyCell();
        g.isle.SetCell(c, Cell.eType.Obelisk, true);
        Assert.True(g.Aim(c, g.isle.GetGroundPosPure(c)));
        return c;
    }

    [Fact]
    public void AnObeliskShowsItsMemoryAndKeepsTheKindOrHarshChoice() {
        Game g = new Game();
        g.Play();
        Cell c = ObeliskInView(g);
        TextMesh text = g.menu.messageTemplate.GetComponent<TextMesh>();
        string id = SaveGame.GetLoreId(g.save.storyid, 0);
        // The message joins the memory and both choice lines with newlines, looked up by the lore
        // id and the _P and _N suffixes.
        Assert.Equal(StringTable.Get(id) + "\n" + StringTable.Get(id + "_P") + "\n" + StringTable.Get(id + "_N"), text.text);
        g.Hold(KeyCode.Mouse0, 1.5f);
        Assert.Equal(Cell.eType.Null, c.type);
        Assert.Equal(StringTable.Get(id + "_PP"), text.text);
        // The kind choice removes the obelisk, shows the _PP reply and stores the island index
        // plus one. For island 0 that is 1 rather than 0, so the sign always tells the choice.
        Assert.Equal(g.menu.GetActiveIsland() + 1, g.save.storyfragments[g.save.storyid, 0]);
        g.Wait(4f);
        // Four seconds later the message is cleared.
        Assert.Equal("", text.text);

        g = new Game();
        g.Play();
        c = ObeliskInView(g);
        g.Hold(KeyCode.Mouse1, 1.5f);
        Assert.Equal(Cell.eType.Null, c.type);
        Assert.Equal(StringTable.Get(id + "_NN"), g.menu.messageTemplate.GetComponent<TextMesh>().text);
        // The harsh choice, taken in a fresh game with the right button, shows _NN and stores the
        // negated island index plus one.
        Assert.Equal(-(g.menu.GetActiveIsland() + 1), g.save.storyfragments[g.save.storyid, 0]);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TutorialMessagesAdvanceOnTimeAndOnTheActionsTheyAsk() {
        Game g = new Game();
        g.Play();
        g.Wait(1.5f);
        Assert.True(g.Shows(g.menu.tutorials[0].str));
        g.Wait(6f);
        // The first tip shows 1.5 s into play, and after six more seconds the stage has moved to 1
        // on time alone.
        Assert.Equal(1, g.save.tutorialStage);
        g.save.tutorialStage = (int)TutorialMessage.eTip.LMB;
        g.Wait(1.5f);
        Assert.True(g.Shows(g.menu.tutorials[(int)TutorialMessage.eTip.LMB].str));
        g.Wait(6f);
        // The LMB tip stays after its six seconds; only a left-button action moves it on to RMB.
        Assert.Equal((int)TutorialMessage.eTip.LMB, g.save.tutorialStage);
        g.AimAtEmptyCell();
        g.Hold(KeyCode.Mouse0, 0.3f);
        g.Wait(1.5f);
        Assert.Equal((int)TutorialMessage.eTip.RMB, g.save.tutorialStage);
    }

    [Fact]
    public void HudShowsEnergyPipsAndTheTimerOnTimeTrials() {
        Game g = new Game();
        g.Play();
        g.Wait(7f);
        float e = g.picker.GetEnergy();
        // One full pip per whole unit of energy out of 25: energy 7.6 draws 7 energy and 18
        // energyEmpty textures.
        Assert.Equal((int)e, g.Drawn("energy"));
        Assert.Equal(25 - (int)e, g.Drawn("energyEmpty"));
        // The timer text is absent while the campaign is in progress and appears once it is not,
        // as on a time trial.
        Assert.DoesNotContain(g.Texts, t => t.StartsWith("00:00:"));
        Rect first = GUI.drawn.First(d => d.texture == "energy").rect;
        g.menu.FlashEnergy(Color.red);
        g.Wait(0.1f);
        // FlashEnergy shifts the pips sideways, so the first pip's x differs after 0.1 seconds.
        Assert.NotEqual(first.x, GUI.drawn.First(d => d.texture == "energy").rect.x);
        g.menu.campaign.SetInProgress(false);
        g.Wait(0.1f);
        Assert.Contains(g.Texts, t => t.StartsWith("00:00:"));
    }
}
