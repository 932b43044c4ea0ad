/*
 * Exercises the menu state machine through clicks, keys and waits: pause and options, saved
 * settings, credits, the demo splash, time trials, language choice, the attract video, continuing
 * a campaign, music and the cheat keys. Each test makes its own Game and reads
 * MenuManager.GetState after a Wait long enough for queued states to take effect. It then checks
 * the save, static engine settings, the log or GUI.drawn text. QueueState and SetState jump
 * straight into screens that would otherwise take several clicks to reach.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Video;
using Xunit;

public class MenuTests {
    [Fact]
    public void PauseResumesOpensOptionsAndExitsToTheMap() {
        Game g = new Game();
        g.Play();
        g.Press(KeyCode.Escape);
        Assert.Equal(MenuManager.eState.Paused, g.menu.GetState());
        // While paused, game time stops, so timeScale reads 0.
        Assert.Equal(0f, Time.timeScale);
        g.Click("Resume");
        Assert.Equal(MenuManager.eState.Gameplay, g.menu.GetState());
        g.Press(KeyCode.Escape);
        g.Click("Options");
        g.Wait(0.5f);
        // Options from the pause menu is a separate state, PausedOptions, and Back returns to
        // Paused rather than the title.
        Assert.Equal(MenuManager.eState.PausedOptions, g.menu.GetState());
        g.Click("Back");
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Paused, g.menu.GetState());
        g.Click("Exit");
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Map, g.menu.GetState());
    }

    [Fact]
    public void OptionsChangeTheSaveAndBackWritesIt() {
        Game g = new Game();
        g.Click("Options");
        g.Wait(0.5f);
        SaveGame save = g.save;
        // Each label shows the value before its click, and each click steps the option once.
        // Sensitivity 80% becomes 0.9, magnet strength 100% wraps to 0, the bar moves from Bottom
        // to top, and the frame cap 60 rises to 70.
        foreach (string option in new[] { "Invert Y ☐", "Look Sensitivity: 80%", "Magnet Strength: 100%", "Energy Bar: Bottom",
                                          "Music Volume: 80%", "Effects Volume: 80%", "Vertical Sync ☐", "Frame Cap 60" }) {
            // The label is the failure message, so an option that was not found names itself.
            Assert.True(g.Click(option), option);
        }
        Assert.True(save.invertY && save.vsync && save.energyBarTop);
        Assert.Equal(0.9f, save.sensitivity, 3);
        Assert.Equal(0f, save.magnetStrength, 3);
        Assert.Equal(0.9f, save.volumeMusic, 3);
        Assert.Equal(0.9f, save.volumeSfx, 3);
        Assert.Equal(70, save.framerateCap);
        // The changes reach the engine at once: vsync sets one sync per frame, and the cap sets
        // targetFrameRate.
        Assert.Equal(1, QualitySettings.vSyncCount);
        Assert.Equal(70, Application.targetFrameRate);
        g.Click("Back");
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Title, g.menu.GetState());
        // Back from options on the title writes savedGames.annwn into the temporary save folder.
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "savedGames.annwn")));
        g.Click("Options");
        g.Wait(0.5f);
        g.Click("Replay Tutorial");
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Tutorial, g.menu.GetState());
    }

    [Fact]
    public void CreditsScrollAndAnyKeyReturnsToTheTitle() {
        Game g = new Game();
        g.Click("Credits");
        g.Wait(1f);
        Assert.True(g.Shows("Design and Code"));
        // The heading's y is sampled twice, a second apart; a smaller y means it moved up the
        // screen.
        float y = GUI.drawn.First(d => d.text == "Design and Code").rect.y;
        g.Wait(1f);
        Assert.True(GUI.drawn.First(d => d.text == "Design and Code").rect.y < y);
        g.Press(KeyCode.Space);
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Title, g.menu.GetState());
        g.Click("Credits");
        // Left alone for 60 seconds, the credits end by themselves and also return to the title.
        g.Wait(60f);
        Assert.Equal(MenuManager.eState.Title, g.menu.GetState());
    }

    [Fact]
    public void DemoSplashOpensTheAddressesAndExitsToTheTitle() {
        Game g = new Game();
        g.menu.QueueState(MenuManager.eState.DemoSplash);
        g.Wait(1f);
        Assert.True(g.Shows("Thank you for playing"));
        foreach (string b in new[] { "Get the full game", "Buy from our shop", "Follow the game", "Follow the studio", "Join the chat" }) {
            g.Click(b);
        }
        // Each of the five buttons must log one OpenURL call to a secure web address.
        Assert.Equal(5, g.log.Count(l => l.StartsWith("OpenURL https://")));
        g.Click("Exit");
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Title, g.menu.GetState());
    }

    [Fact]
    public void TimeTrialPlaysTodaysIslandAndRecordsTheBestTime() {
        Game g = new Game();
        // after a campaign's ending, the credits lead back to the title
        g.Play();
        // After jumping straight to CampaignComplete, one Space press passes the ending and a
        // second passes the credits.
        g.menu.SetState(MenuManager.eState.CampaignComplete);
        g.Press(KeyCode.Space);
        g.Wait(1f);
        g.Press(KeyCode.Space);
        g.Wait(1f);
        Assert.Equal(MenuManager.eState.Title, g.menu.GetState());
        g.menu.QueueState(MenuManager.eState.TimeTrialMain);
        g.Wait(1.5f);
        string month = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(DateTime.Now.Month);
        // The screen names the current month, and the energyIcon button steps back to the month
        // before.
        Assert.True(g.Shows(month));
        g.ClickAt(GUI.drawn.First(d => d.kind == "button" && d.texture == "energyIcon").rect);
        g.Wait(0.1f);
        Assert.True(g.Shows(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(DateTime.Now.AddMonths(-1).Month)));

        // The daily seed is the day of the year multiplied by the year. Clicking Daily generates
        // that island before Play is pressed.
        int seed = DateTime.Now.DayOfYear * DateTime.Now.Year;
        g.Click("Daily");
        Assert.Equal(seed, g.isle.GetLastSeed());
        g.Wait(1f);
        g.Click("Play");
        g.Wait(4f);
        Assert.Equal(MenuManager.eState.Gameplay, g.menu.GetState());
        Assert.Equal(seed, g.isle.GetLastSeed());
        g.Wait(2f);
        g.isle.DrainCell(g.Watchman, 10f);
        Assert.Equal(MenuManager.eState.LevelComplete, g.menu.GetState());
        // Best times are keyed by 0.75 and the seed. The assertion expects 2 to 3 seconds,
        // following the 2-second wait before the drain.
        float best = SaveLoad.GetBestTime(0.75f, seed);
        Assert.InRange(best, 2f, 3f);
        g.Wait(0.1f);
        Assert.True(g.Shows("Best time: " + g.menu.TimeToString(best)));
        g.Wait(15f);
        Assert.Equal(MenuManager.eState.TimeTrialMain, g.menu.GetState());
        // The daily island is marked complete in the save under the same key.
        Assert.True(g.save.GetCompletionStatus(0.75f, seed));

        // a time trial paused and left goes back to the time-trial screen
        g.Click("Play");
        g.Wait(5f);
        g.Press(KeyCode.Escape);
        g.Click("Exit");
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.TimeTrialMain, g.menu.GetState());
        // and so does a time trial lost
        g.Click("Play");
        g.Wait(5f);
        // Losing goes through the game-over screen and back to the time-trial screen within 16
        // seconds, with no engine exceptions along the way.
        g.picker.AdjustEnergy(-50f);
        g.Wait(16f);
        Assert.Equal(MenuManager.eState.TimeTrialMain, g.menu.GetState());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void LanguageScreenListsTheCulturesAndLoadsTheChosenOne() {
        Game g = new Game();
        g.menu.QueueState(MenuManager.eState.Language);
        g.Wait(0.5f);
        Assert.True(g.Shows("Language"));
        // An unknown culture is set first, so the check below shows that clicking English wrote
        // en.
        g.save.culture = "xx";
        Assert.True(g.Click("English"));
        Assert.Equal("en", g.save.culture);
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Title, g.menu.GetState());
    }

    [Fact]
    public void AttractPlaysTheVideoUntilEscapeOrTimeout() {
        Game g = new Game();
        g.menu.QueueState(MenuManager.eState.Attract);
        g.Wait(1f);
        // Escape stops the video, hides its object and returns to the title. A second run with no
        // input reaches the title by itself within 30 seconds.
        Assert.True(g.menu.AttractVideo.GetComponent<VideoPlayer>().isPlaying);
        g.Press(KeyCode.Escape);
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Title, g.menu.GetState());
        Assert.False(g.menu.AttractVideo.activeSelf);
        g.menu.QueueState(MenuManager.eState.Attract);
        g.Wait(30f);
        Assert.Equal(MenuManager.eState.Title, g.menu.GetState());
    }

    [Fact]
    public void ContinueGameRestoresTheCampaignAndQuickDemoGameStartsPlaying() {
        Game g = new Game();
        g.Play();
        Island[] islands = g.menu.campaign.islandList;
        // ContinueGame lands on the map with the same island seeds in the same order as the
        // campaign just played.
        g.menu.SetState(MenuManager.eState.ContinueGame);
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Map, g.menu.GetState());
        Assert.Equal(islands.Select(i => i.seed), g.menu.campaign.islandList.Select(i => i.seed));

        g = new Game();
        // NewDemoGame skips the title and tutorial and goes straight into gameplay on the start
        // island.
        g.menu.SetState(MenuManager.eState.NewDemoGame);
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.Gameplay, g.menu.GetState());
        Assert.Equal(g.menu.campaign.islandList[g.menu.campaign.GetStartIsland()].seed, g.isle.GetLastSeed());
    }

    [Fact]
    public void MusicCrossfadesAndTheSavedVolumesReachTheMixer() {
        Game g = new Game();
        MusicManager music = g.menu.GetComponent<MusicManager>();
        Assert.True(music.mixer.GetFloat("MusicVol", out float v));
        // Both mixer readings fit 50 * (volume - 1) decibels: the default 0.8 gives -10, and 0.5
        // gives -25.
        Assert.Equal(-10f, v, 3);
        Assert.Equal(1f, music.src1.volume);
        g.Play();
        g.Wait(0.2f);
        Assert.StartsWith("track_island", music.src0.clip.name);
        // Starting play crossfades from src1 to src0. After 0.2 s both sources are audible and
        // src1 is fading; three seconds later src0 is at full volume and src1 has stopped.
        Assert.True(music.src0.volume > 0f && music.src1.volume > 0f && music.src1.volume < 1f);
        g.Wait(3f);
        Assert.Equal(1f, music.src0.volume);
        Assert.False(music.src1.isPlaying);
        g.save.volumeSfx = 0.5f;
        g.Wait(0.1f);
        Assert.True(music.mixer.GetFloat("SfxVol", out v));
        Assert.Equal(-25f, v, 3);

        // a game-over track shorter than the defeat screen plays once and is not restarted
        music.trackFailure = AudioClip.Create("track_failure", 5 * 44100, 1, 44100, false);
        g.picker.AdjustEnergy(-50f);
        g.Wait(8f);
        Assert.Equal(MenuManager.eState.GameOver, g.menu.GetState());
        // The clip may sit on either source, so the one holding it is found before checking that
        // it has stopped.
        AudioSource failure = music.src0.clip == music.trackFailure ? music.src0 : music.src1;
        Assert.Equal(music.trackFailure, failure.clip);
        Assert.False(failure.isPlaying);
    }

    [Fact]
    public void CheatsShowTheOverlayAndTheirKeys() {
        Game g = new Game();
        // Holding right Control with A, W and N turns the cheats on, and the overlay then shows
        // its menu depth line.
        g.Press(KeyCode.RightControl, KeyCode.A, KeyCode.W, KeyCode.N);
        g.Wait(0.1f);
        Assert.True(MenuManager.cheats_enabled);
        Assert.Contains(g.Texts, t => t.StartsWith("Menu depth: "));
        // On the title, W jumps to the demo splash; in play, E adds five energy and W completes
        // the level at once.
        g.Press(KeyCode.W);
        g.Wait(0.5f);
        Assert.Equal(MenuManager.eState.DemoSplash, g.menu.GetState());
        g.Click("Exit");
        g.Wait(0.5f);
        g.Play();
        float e = g.picker.GetEnergy();
        g.Press(KeyCode.E);
        Assert.Equal(e + 5f, g.picker.GetEnergy(), 1);
        g.Press(KeyCode.W);
        Assert.Equal(MenuManager.eState.LevelComplete, g.menu.GetState());
        // cheats_enabled is static, so it is turned off here for the games that follow.
        MenuManager.cheats_enabled = false;
    }
}
