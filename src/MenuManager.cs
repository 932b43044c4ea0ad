/*
 * Runs the game's front end as a state machine over eState. QueueState records a target state;
 * Update raises a full-screen black fade and calls SetState once the screen is opaque. SetState
 * runs the exit and entry work, keeps a back stack and picks the music. Update also reads Rewired
 * input for pad navigation, lowers and restores the time scale, and animates the level-end and
 * zoom states. OnGUI draws the IMGUI screen for the current state, and GUIMenuEntry counts entries
 * so Update can wrap the pad selection. Awake must load the save and the Rewired player before
 * Start publishes the static menu and enters Title.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Rewired;
using UnityEngine;
using UnityEngine.Video;

public class MenuManager : MonoBehaviour {
    /// <summary>
    /// Invalid plays two roles. It is the initial value of menuState, so the first SetState(Title)
    /// is not swallowed by the same-state early return. It is also the "nothing queued" marker for
    /// menuStateQueued, which Update tests before fading out.
    /// </summary>
    public enum eState {
        Title,
        Attract,
        NewGame,
        NewDemoGame,
        ContinueGame,
        TimeTrialMain,
        ZoomIntoLevel,
        Tutorial,
        BeginLevel,
        Gameplay,
        Paused,
        PausedOptions,
        Options,
        Language,
        LevelComplete,
        CampaignComplete,
        Map,
        GameOver,
        DemoSplash,
        Credits,
        Exit,
        Invalid
    }

    /// <summary>
    /// Picks which campaign panel is expanded. Update moves the chosen panel's expand weight toward
    /// 1 and the other two toward 0, so switching tabs cross-fades the panels instead of snapping.
    /// </summary>
    public enum eCampaignTab {
        Map,
        Skills,
        Lore
    }

    /// <summary>
    /// GuiTimeTrialMain uses this the same way for the time-trial panels. The Daily, Weekly and
    /// Monthly weights added together also slide the Play button in.
    /// </summary>
    public enum eTimeTrialTab {
        Calendar,
        Daily,
        Weekly,
        Monthly,
        Custom
    }

    public GameObject player;
    public GameObject orbitCam;
    public GameObject zoomCam;
    public GameObject messageTemplate;
    public GameObject sfxTemplate;
    public GameObject tutorialObj;

    public AudioClip sfxAccept;
    public AudioClip sfxCancel;
    public AudioClip sfxSelect;
    public AudioClip sfxPurchase;
    public AudioClip sfxPurchaseFail;
    public AudioClip sfxPurchaseRefund;

    public GUIStyle style;
    public GUIStyle stylePadHighlight;
    public GUIStyle styleRightAlign;
    public GUIStyle titleStyle;
    public GUIStyle creditsStyle;
    public GUIStyle splashStyle;
    public GUIStyle tutorialStyle;
    public GUIStyle tooltipStyle;
    public GUIStyle greyStyle;
    public GUIStyle messageStyle;
    public GUIStyle loreStyle;
    public GUIStyle loreStyleExpand;
    public GUIStyle loreSubStyle;
    public GUIStyle imageButtonStyle;

    public AnimationCurve loreFadeoff;
    public AnimationCurve totemAnimTweak;

    public IslandGenerator isle;
    public Texture knotTexture;
    public Texture knotTextureSquare;
    public Texture knotTextureTriangle;
    public Texture titleTexture;
    public Texture blackTexture;
    public Texture logoTexture;
    public Texture s4cTexture;
    public Texture mouseTexture;
    public Texture softBgTexture;
    public Texture energyTexture;
    public Texture energyEmptyTexture;
    public Texture energyFailTexture;
    public Texture energyEmptyHaloTexture;
    public Texture energyIconTexture;
    public Texture energyCapacityTexture;
    public Texture islandTexture;
    public Texture islandTextureEnemy;
    public Texture islandLinkTexture;
    public Texture tooltipBgTexture;
    public Texture loadingTexture;
    public Texture verticalClaw;


    public float skillRotation;

    /// <summary>
    /// Passed unchanged to currentSave.Init when a new game or demo game starts. The Gameplay entry
    /// path passes -1 directly instead of this field.
    /// </summary>
    public int lockSeed = -1;
    public float buttonHeight = 50;
    public float buttonWidth = 500;
    public float titleHeight = 60;
    public float titleWidth = 600;
    /// <summary>
    /// Seconds between background island regenerations on the CampaignComplete and Credits screens;
    /// Update counts the shared timer field against it.
    /// </summary>
    public float cycleTime = 3f;
    /// <summary>
    /// Alpha of the black overlay that OnGUI draws last. Starting at 1 makes the first frames fade
    /// in from black. While a state is queued, reaching 1 is what triggers SetState.
    /// </summary>
    public float fade = 1f;

    public float skillCurvature = 10f;

    public Color guiHaloGlow = Color.cyan;
    public Color obeliskGlow = Color.yellow;
    
    public static bool cheats_enabled = false;
    public static int versionMajor = 1;
    public static int versionMinor = 2;

    /// <summary>
    /// Set only at the end of SetState, so code running inside SetState still sees the previous
    /// state through GetState.
    /// </summary>
    private MenuManager.eState menuState = MenuManager.eState.Invalid;
    private MenuManager.eState menuStateQueued = MenuManager.eState.Invalid;
    private TutorialMessage.eTip tutorialPendingComplete = TutorialMessage.eTip.none;
    private static float DEMOTIMEOUT = 35f;
    public AnimationCurve campaignTabTransition;
    public AnimationCurve campaignPanelTransition;
    public AnimationCurve energyPipTransition;
    public AnimationCurve buttonClickTransition;
    public AnimationCurve loreScrollBounce;
    /// <summary>
    /// The menuDepthStep that goes with menuStateQueued. Update hands it to SetState when the fade
    /// completes, so a queued backward move still pops the stack.
    /// </summary>
    private int menuStateQueuedStep;
    private float timer;
    /// <summary>
    /// Reset by every SetState and advanced with scaled Time.deltaTime. It therefore stops while
    /// the time scale is 0, for example while paused. Most screen animations and timeouts read it.
    /// </summary>
    private float timeInState;
    /// <summary>
    /// Advances only while the fade overlay is fully clear, so a tutorial hint's timing does not
    /// start until the screen is visible.
    /// </summary>
    private float tutorialTimer;
    private float fadeTutorial;
    private float selectedIslandFade;

    private MenuManager.eCampaignTab currentTab;
    private MenuManager.eTimeTrialTab currentTabTT;
    private float expandWeightSkill;
    private float expandWeightLore;
    private float loreOffset;
    private float expandWeightTTDaily;
    private float expandWeightTTWeekly;
    private float expandWeightTTMonthly;
    private float expandWeightTTCustom;
    /// <summary>
    /// Climbs toward 10 while the calendar tab is open; the unclamped value drives the staggered
    /// reveal of the grid cells. The clamped copy below keeps the 0 to 1 range for colours and the
    /// month pip.
    /// </summary>
    private float calendarPageWeight;
    private float calendarPageWeightClamped;
    private float calendarNextBounce;
    private float calendarPrevBounce;

    /// <summary>
    /// Reset to 0 by LogActivity whenever menu input, a state change or a Cancel press happens.
    /// </summary>
    private float inactivityTime;
    private Vector3 prevMousePosition;
    /// <summary>
    /// Each difficulty is half of the key, together with a seed, under which time-trial completion
    /// and best times are stored and looked up.
    /// </summary>
    private static float dailyDifficulty = 0.75f;
    private static float weeklyDifficulty = 0.9f;
    private static float monthlyDifficulty = 1f;

    /// <summary>
    /// Index into campaign.islandList, or -1 for none. The value -1 also marks an unlisted
    /// time-trial island: LevelComplete then logs a best time instead of completing a campaign
    /// island.
    /// </summary>
    private int selectedIsland = -1;
    /// <summary>
    /// Keeps the last non-negative selection so the Play/Replay panel in GuiMap can finish fading
    /// out after selectedIsland has been reset to -1.
    /// </summary>
    private int selectedIslandCached = -1;
    private float expandWeightMap = 1f;
    private float expandWeightTTCalendar = 1f;


    /// <summary>
    /// Month shown by the calendar. It starts at the current month when the component is
    /// constructed, and the calendar's arrow buttons change it.
    /// </summary>
    private int calendarYear = DateTime.Now.Year;
    private int calendarMonth = DateTime.Now.Month;

    /// <summary>
    /// Ring buffer of the last 200 scaled frame times (allocated in Awake); debugTimeIndex is the
    /// next slot to write. GuiDebug draws it as a bar graph.
    /// </summary>
    private float[] debugTimeDeltas;
    private int debugTimeIndex;

    [HideInInspector] public MusicManager music;
    [HideInInspector] public FxManager fx;
    [HideInInspector] public CampaignManager campaign;
    [HideInInspector] public PlayerPicker playerPicker;
    [HideInInspector] public Balance balance;

    public GameObject AttractVideo;    // shown during attraction mode

    public float energyJitterFreq = 3f;
    public float energyJitterDist = 0.01f;
    public Color energyFullColor = Color.cyan;
    private Color energyColor = Color.white;
    private float energyJitter;
    /// <summary>
    /// Shared time-scale request. Callers can only lower it during a frame. Update applies it to
    /// Time.timeScale and then lets it recover by 2 per second toward 1, so after a pause that
    /// requested 0 ends, normal speed returns in about half a second.
    /// </summary>
    private static float timeScale = 1f;

    /// <summary>
    /// Full-texture UV rect. The second one has a negative height, which samples the texture
    /// flipped vertically; GuiLore uses it to draw the upper claw mirrored.
    /// </summary>
    private static Rect wholeUV = new Rect(0, 0, 1, 1);
    private static Rect wholeUVupsidedown = new Rect(0, 1, 1, -1);
    /// <summary>
    /// These field initialisers read Screen when the component is constructed. InitUISize
    /// recomputes them, and GuiCampaign rewrites the corner y values each frame to line up with the
    /// tabs.
    /// </summary>
    private Vector2 mapCornerPos = new Vector2(Screen.width * 0.2f, Screen.height * 0.6f);
    private Vector2 mapCentrePos = new Vector2(Screen.width * 0.65f, Screen.height * 0.5f);
    private Vector2 journalCornerPos = new Vector2(Screen.width * 0.2f, Screen.height * 0.4f);
    private Vector2 journalCentrePos = new Vector2(Screen.width * 0.65f, Screen.height * 0.5f);
    private Vector2 skillCornerPos = new Vector2(Screen.width * 0.2f, Screen.height * 0.8f);
    private Vector2 skillCentrePos = new Vector2(Screen.width * 0.65f, Screen.height * 0.5f);
    private Cell messageCell;
    private bool messageActive;
    private string messageText;
    private string messageOption1;
    private string messageOption2;
    private float messageFade;

    /// <summary>
    /// Displayed energy and capacity. GuiEnergy eases them toward the real values at 4 pips per
    /// second, so changes animate instead of jumping.
    /// </summary>
    private static float s_energy = 0f;
    private static float s_energyMax = 0f;

    public TutorialMessage[] tutorials;

    private Vector3 lastGameplayPos;
    private SaveGame currentSave;
    private Transform killedBy;

    /// <summary>
    /// Back stack with the current menu at index 0. Push-type states are inserted at the front,
    /// Back reads index 1, and the root (Title) is last.
    /// </summary>
    private List<eState> menuStack;
    /// <summary>
    /// Kept equal to menuStack.Count by SetState. It indexes menuModeSelection, so each menu depth
    /// remembers its own highlighted entry; that array has room for 10 depths.
    /// </summary>
    private int menuModeDepth;
    private int menuModeCounter;        // counts up from 0 between OnGUI/Update calls
    private int menuModeInputFocus;     // focus is on Nth GUI element
    /// <summary>
    /// Seconds that focus has been off the list column. GuiLore uses it to animate the scroll
    /// claws, and it resets to 0 when focus returns.
    /// </summary>
    private float menuModeInputFocusTime;
    private bool menuModePad = true;    // pad mode is rendering UI selection highlight
    private int[] menuModeSelection = new int[10];
    /// <summary>
    /// Number of focus columns for left/right input. SetState resets it to 1, and GuiLore, GuiMap
    /// and GuiSkill raise it to 2 while their panel is more than 0.75 expanded.
    /// </summary>
    private int menuModeInputWidth = 1;

    private static Color softBG = new Color(0f, 0f, 0f, 0.4f);
    private static Color softKnot = new Color(0f, 0f, 0f, 0.15f);

    /// <summary>
    /// Lore list scroll: scrollOffset eases toward scrollOffsetTgt in GuiLore. Both are static, so
    /// the scroll position outlives a single visit to the journal.
    /// </summary>
    private static float scrollOffset = 0f;
    private static float scrollOffsetTgt = 0f;
    /// <summary>
    /// Repeat delay for pad navigation. Moves set it to 0.3 s and a Select to 0.25 s. Releasing up
    /// and down clears it early, so quick taps are not throttled but a held direction repeats every
    /// 0.3 s.
    /// </summary>
    private float menuInputBlockTimer;
    /// <summary>
    /// Number of pad-selectable entries drawn during the previous OnGUI pass. Update wraps the
    /// selection against it.
    /// </summary>
    private int menuCurrentCount = 1;

    /// <summary>
    /// Pip size in pixels at a 1024-pixel-wide screen. It is scaled by Screen.width, so at 1920
    /// wide a pip is 16 × 1920 / 1024 = 30 px.
    /// </summary>
    private float energyPixels = 16f;

    /// <summary>
    /// Rescales layout to a 1920×1080 reference. At 1280×720: buttonHeight = 720 × 50 / 1080 ≈
    /// 33.3, buttonWidth = 1280 × 400 / 1920 ≈ 266.7. titleHeight uses the width over 1080: 1280 ×
    /// 60 / 1080 ≈ 71.1, so titleWidth ≈ 711. It reruns on entering Map and TimeTrialMain.
    /// </summary>
    void InitUISize() {
        buttonHeight = Screen.height * 50f / 1080f;
        buttonWidth = Screen.width * 400f / 1920f;
        titleHeight = Screen.width * 60f / 1080f;
        titleWidth = titleHeight * 10f;     // regardless of font size

        mapCornerPos = new Vector2(Screen.width * 0.2f, Screen.height * 0.6f);
        mapCentrePos = new Vector2(Screen.width * 0.65f, Screen.height * 0.5f);
        journalCornerPos = new Vector2(Screen.width * 0.2f, Screen.height * 0.4f);
        journalCentrePos = new Vector2(Screen.width * 0.65f, Screen.height * 0.5f);
        skillCornerPos = new Vector2(Screen.width * 0.2f, Screen.height * 0.8f);
        skillCentrePos = new Vector2(Screen.width * 0.65f, Screen.height * 0.5f);

        InitStyleFontSize(ref style, 32f);
        InitStyleFontSize(ref stylePadHighlight, 32f);
        InitStyleFontSize(ref styleRightAlign, 32f);
        InitStyleFontSize(ref titleStyle, 48f);
        InitStyleFontSize(ref creditsStyle, 32f);
        InitStyleFontSize(ref splashStyle, 32f);
        InitStyleFontSize(ref tutorialStyle, 32f);
        InitStyleFontSize(ref tooltipStyle, 32f);
        InitStyleFontSize(ref messageStyle, 32f);
        InitStyleFontSize(ref loreStyle, 32f);
        InitStyleFontSize(ref loreStyleExpand, 25f);
        InitStyleFontSize(ref loreSubStyle, 28f);
    }

    private void InitStyleFontSize(ref GUIStyle s, float targetSize) {
        // Font size follows screen height and is truncated to an int. A 32-point target becomes 32
        // × 720 / 1080 = 21.33, which truncates to 21 at 720p.
        s.fontSize = (int)(targetSize * Screen.height / 1080f);
    }

    // public interface
    public static void RequestTimeScale(float t) {
        // The lowest request in a frame wins, for example a pause asking for 0 and a fading
        // message asking for 0.4. Update raises the value back toward 1 after applying it.
        if (t < MenuManager.timeScale) {
            timeScale = t;
        }
    }

    /// <summary>
    /// Returns true. SetState's Map entry reads it and preselects the campaign start island.
    /// </summary>
    public static bool IsDemo() {
        return true;
    }
    public static bool IsShowDemo() {
        return false;
    }

    public int GetActiveIsland() {
        return selectedIsland;
    }

    private void Awake() {
        // The framerate cap read from the save a few lines below replaces this value.
        Application.targetFrameRate = 60;
        debugTimeDeltas = new float[200];

        // Loads the saves and takes the first one, or creates a new save when none exist. Later
        // code indexes SaveLoad.savedGames[0] directly in several places.
        SaveLoad.Load();
        if (SaveLoad.savedGames.Count > 0) {
            currentSave = SaveLoad.savedGames[0];
        } else {
            currentSave = SaveLoad.New(-1);
        }

        // Video settings come from the save before anything is drawn; the Options menu changes the
        // same fields and applies them again.
        QualitySettings.vSyncCount = currentSave.vsync ? 1 : 0;
        Application.targetFrameRate = currentSave.framerateCap;
        StringTable.LoadCulture(ref currentSave.culture);

        // Player 0's Rewired handle is stored in a static field that Update and the GUI methods
        // poll for every menu action, so it has to exist before the first Update.
        rewPlayer = Rewired.ReInput.players.GetPlayer(0);

        // Clears the remembered selection at every depth so each menu opens on its first entry.
        for (int i = 0; i < menuModeSelection.Length; ++i) {
            menuModeSelection[i] = 0;
        }

        menuStack = new List<eState>();
        // Sizes and styles must be set before the first OnGUI, which can run right after Start.
        InitUISize();

        // The music, fx, campaign and balance components are expected on the same GameObject, and
        // PlayerPicker is expected under the player object.
        music = GetComponent<MusicManager>();
        fx = GetComponent<FxManager>();
        campaign = GetComponent<CampaignManager>();
        balance = GetComponent<Balance>();
        playerPicker = player.GetComponentInChildren<PlayerPicker>();
    }

    private void Start() {
        // The static menu must be set before any SetState. The LevelComplete entry reaches the
        // save through MenuManager.menu, and GuiMap reads menu.currentSave.
        menu = this;
        // Moving from Invalid to Title clears the stack, pushes Title, generates a background
        // island and starts the title music.
        SetState(eState.Title);
        tutorialObj.SetActive(false);
    }

    public SaveGame GetCurrentSave() {
        return currentSave;
    }

    public void LogActivity() {
        // Any recorded input or state change sets the inactivity counter back to 0.
        inactivityTime = 0;
    }

    public void SetKilledBy(Transform t) {
        killedBy = t;
    }

    public bool IsInGame() {
        // IsInGame covers live play and its pause menus. IsPaused leaves out Gameplay but includes
        // Language, and Update freezes the time scale whenever IsPaused is true.
        switch (GetState()) {
            case eState.Gameplay:
            case eState.Paused:
            case eState.PausedOptions:
                return true;
        }

        return false;
    }

    public bool IsPaused() {
        switch (GetState()) {
            case eState.Paused:
            case eState.PausedOptions:
            case eState.Language:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Only records the target; Update performs it once the fade is opaque. A request for the state
    /// that is already current is ignored. A later request replaces an earlier one that has not run
    /// yet. menuDepthStep: a negative value pops the stack back, 0 or positive allows a push.
    /// </summary>
    public void QueueState(eState s, int menuDepthStep = 1) {
        if (GetState() == s) {
            return;
        }

        // The attract video starts preparing at queue time, so it can be ready by the time the
        // fade completes.
        if (s == MenuManager.eState.Attract) {
            VideoPlayer vs = AttractVideo.GetComponent<VideoPlayer>();
            if (vs) {
                vs.Prepare();
            }
        }

        menuStateQueued = s;
        menuStateQueuedStep = menuDepthStep;
    }

    public MenuManager.eState GetState() {
        return menuState;
    }

    /// <summary>
    /// Runs, in order: exit work for the old state, back-stack update, entry work for the new
    /// state, music choice, then the assignment of menuState. Asking for the state that is already
    /// current does nothing.
    /// </summary>
    public void SetState(eState s, int menuDepthStep = 1) {
        if (GetState() == s) {
            return;
        }

        // Exit the previous state
        MenuManager.eState oldState = GetState();
        // The queued state is cleared before the entry work, so an entry case that queues or
        // assigns a follow-up state (NewGame, BeginLevel, ContinueGame) keeps that follow-up.
        menuStateQueued = MenuManager.eState.Invalid;
        timeInState = 0;
        tutorialTimer = 0;
        menuModeInputWidth = 1;
        LogActivity();

        // Exit work. The attract video is stopped and prepared again for its next use, the zoom
        // camera is put back at its origin, and the tutorial object is hidden.
        switch (oldState) {
            case MenuManager.eState.Attract:
                AttractVideo.SetActive(false);

                VideoPlayer vs = AttractVideo.GetComponent<VideoPlayer>();
                if (vs) {
                    vs.Stop();
                    vs.Prepare();
                }
                break;
            case MenuManager.eState.ZoomIntoLevel:
                zoomCam.transform.localPosition = Vector3.zero;
                break;
            case MenuManager.eState.Tutorial:
                tutorialObj.SetActive(false);
                break;
        }

        // End of previous state

        bool doMenuStackPush = false;
        // Only the states listed below join the back stack. Transient states such as NewGame,
        // BeginLevel, ZoomIntoLevel or LevelComplete leave it unchanged. Title empties the stack
        // and forces depth step 0, so it always becomes the only entry.
        bool clearMenuStack = false;
        switch (s) {
            case MenuManager.eState.Title:
                clearMenuStack = true;
                doMenuStackPush = true;
                menuDepthStep = 0;
                break;
            case MenuManager.eState.PausedOptions:
            case MenuManager.eState.Options:
            case MenuManager.eState.Language:
            case MenuManager.eState.Map:
            case MenuManager.eState.Gameplay:
            case MenuManager.eState.Paused:
            case MenuManager.eState.Credits:
            case MenuManager.eState.TimeTrialMain:
                doMenuStackPush = true;
                break;
        }

        if (clearMenuStack) {
            // back at the root menu
            menuStack.Clear();
        }

        // Backward move. If the target is already in the stack, everything above it is removed.
        // For example, with [PausedOptions, Paused, Gameplay, Map, Title], going back to Paused
        // removes index 0 and leaves [Paused, Gameplay, Map, Title]. If the target is not in the
        // stack, only the top entry is dropped.
        if (menuDepthStep < 0) {
            int backStackIndex = menuStack.IndexOf(s);

            if (backStackIndex >= 0) {
                // going back to a state already in the stack
                menuStack.RemoveRange(0, backStackIndex);
            } else if (menuStack.Count > 0) {
                // not in the stack, just back up one step
                menuStack.RemoveAt(0);
            }
        } else if (doMenuStackPush) {
            // Forward move into a push state. A state that is already in the stack is returned to
            // instead of duplicated, so the stack cannot hold the same state twice this way.
            // Otherwise the state is added on top, so Options from Title gives [Options, Title].
            int existingState = menuStack.IndexOf(s);

            if (existingState >= 0) {
                menuStack.RemoveRange(0, existingState);
            } else {
                menuStack.Insert(0, s);
            }
        }

        // Depth follows the stack size so Update and GUIMenuEntry read the selection slot for the
        // menu now on top.
        if (menuModeDepth != menuStack.Count) {
            menuModeDepth = menuStack.Count;
        }

        switch (s) {
            // The demo path generates the start island from its seed and difficulty. It then
            // assigns menuStateQueued directly, so the next frame goes to Gameplay while the fade
            // is still opaque.
            case eState.NewDemoGame:
                currentSave.Init(lockSeed);
                campaign.Generate(currentSave);
                selectedIsland = campaign.GetStartIsland();
                isle.Generate(selectedIsland, campaign.islandList[selectedIsland].seed, campaign.islandList[selectedIsland].difficulty);
                playerPicker.Init();
                menuStateQueued = eState.Gameplay;
                break;

            // Fresh campaign: tutorial progress and hints are reset, the start island is unlocked
            // and generated, and Map is inserted on top of the stack by hand. From Title this
            // gives [Map, Title], so Gameplay later pushes over Map and backing out of a level
            // returns to the map.
            case eState.NewGame:
                currentSave.Init(lockSeed);
                currentSave.tutorialStage = 0;

                for (int i = 0; i < tutorials.Length; ++i) {
                    tutorials[i].Reset();
                }
                playerPicker.ResetHints();

                campaign.Generate(currentSave);
                selectedIsland = campaign.GetStartIsland();
                campaign.Unlock(selectedIsland, currentSave);
                isle.Generate(campaign.islandList[selectedIsland]);
                playerPicker.Init();
                menuStack.Insert(0, eState.Map);

                // With tutorialStage just set to 0, this is true whenever the tutorials array is
                // not empty. GuiAnimTutorial then sees Map on top of the stack and continues to
                // BeginLevel.
                if (IsInTutorial())
                    QueueState(eState.Tutorial);
                else
                    QueueState(eState.Gameplay);
                break;

            case eState.ContinueGame:
                // Reloads from disk and restores the campaign from saved slot 0, which therefore
                // must exist, and then goes to the map.
                SaveLoad.Load();
                currentSave = SaveLoad.savedGames[0];
                campaign.Restore(currentSave);
                QueueState(eState.Map);
                break;

            case eState.ZoomIntoLevel:
                break;

            case eState.Tutorial:
                tutorialObj.SetActive(true);
                break;

            case eState.BeginLevel:
                // A campaign island is regenerated from its data. With -1, the island already
                // generated by the time-trial menu is kept. A follow-up Gameplay state is then
                // assigned directly, as in the demo path.
                if (selectedIsland >= 0)
                    isle.Generate(campaign.islandList[selectedIsland]);

                playerPicker.Init();
                isle.InitGameplay();
                menuStateQueued = eState.Gameplay;
                break;

            case eState.Gameplay:
                // Entering play with an inactive save, for example on a path that did not pass
                // through NewGame, starts a new save with -1 and restarts the tutorial timer.
                if (!currentSave.IsActive()) {
                    tutorialTimer = 0f;
                    currentSave.Init(-1);
                    playerPicker.Init();
                }
                break;

            case eState.Paused:
                break;

            case eState.PausedOptions:
            case eState.Options:
                break;

            case eState.Language:
                break;

            case MenuManager.eState.Attract:
                AttractVideo.SetActive(true);
                playerPicker.SetVictoryEffects(0);
                playerPicker.SetDeathEffects(0);
                break;

            // The non-playing showcase screens clear the victory and death effects and generate a
            // background island with fixed arguments.
            case eState.CampaignComplete:
            case eState.DemoSplash:
            case eState.Title:
            case eState.Credits:
                playerPicker.SetVictoryEffects(0);
                playerPicker.SetDeathEffects(0);
                isle.Generate(-1, -1, 1f, -1, true);
                break;

            case eState.Map:
                playerPicker.SetVictoryEffects(0);
                playerPicker.SetDeathEffects(0);
                InitUISize();
                // selectedIsland still holds the island just played or paused, so coming back from
                // a level end or the pause menu regenerates that island for the map view before
                // the selection is cleared.
                if (oldState == eState.LevelComplete ||
                    oldState == eState.GameOver ||
                    oldState == eState.Paused) {
                    isle.Generate(campaign.islandList[selectedIsland]);
                }
                selectedIsland = -1;

                if (IsDemo()) {
                    selectedIsland = campaign.GetStartIsland();
                }
                break;

            case eState.TimeTrialMain:
                playerPicker.SetVictoryEffects(0);
                playerPicker.SetDeathEffects(0);
                InitUISize();
                // Marks the campaign as not in progress. Pause-menu exit, GameOver, LevelComplete
                // and the ZoomIntoLevel drawing all branch on this flag to choose time-trial
                // screens.
                campaign.SetInProgress(false);
                break;

            case eState.LevelComplete:
                // Stores the player position for the rising camera in Update. A campaign island is
                // marked complete, its links are unlocked, and the energy left at the end is saved
                // rounded to an int.
                lastGameplayPos = player.transform.position;
                if (selectedIsland >= 0) {
                    campaign.Complete(selectedIsland, currentSave);
                    campaign.UnlockLinked(selectedIsland, currentSave);
                    menu.GetCurrentSave().energy = Mathf.RoundToInt(playerPicker.GetEnergy());
                } else {
                    // unlisted island, submit time trial result
                    if (SaveLoad.LogNewBestTime(playerPicker.timeInLevel, isle.GetLastDifficulty(), isle.GetLastSeed()))
                    {
                        // best time was recorded
                    }
                }
                break;

            case eState.GameOver:
                // Stores the position the death camera starts from, and calls Unlock on the island
                // just failed.
                lastGameplayPos = player.transform.position;
                if (selectedIsland >= 0) {                    
                    campaign.Unlock(selectedIsland, currentSave);
                }
                break;

            case eState.Exit:
                Application.Quit();
                break;
        }

        // Music choices. Gameplay music restarts unless the game is resuming from Paused, and
        // Title music restarts unless the player is returning from Options or Credits, so those
        // moves keep the current track. The pause and options states leave the music as it is.
        switch (s) {
            case eState.Gameplay:
                if (oldState != eState.Paused) {
                    music.PlayMusic(MusicManager.eTrack.Gameplay);
                }
                break;
            case eState.Paused:
            case eState.PausedOptions:
            case eState.Options:
            case eState.Language:
                break;
            case eState.Title:
                if (oldState != eState.Options && oldState != eState.Credits) {
                    music.PlayMusic(MusicManager.eTrack.Title);
                }
                break;

            case MenuManager.eState.Attract:
                music.StopMusic();
                break;
            case eState.CampaignComplete:
                music.PlayMusic(MusicManager.eTrack.Title);
                break;
            case eState.Credits:
                break;
            case eState.GameOver:
                music.PlayMusic(MusicManager.eTrack.Failure, false);
                break;
            case eState.LevelComplete:
                music.PlayMusic(MusicManager.eTrack.Success);
                break;
            case eState.Map:
                music.PlayMusic(MusicManager.eTrack.Success);
                break;
        }

        menuState = s;
    }

    private void Back() {
        // Does nothing at the root. Otherwise it saves and queues the entry below the current one
        // with step -1, so SetState pops back to it.
        if (menuStack.Count > 1) {
            eState s = menuStack[1];
            SaveLoad.Save();
            QueueState(s, -1);
        }
    }

    public void RequestMessage(Cell cell, string msg, string option1 = null, string option2 = null) {
        // Moves the message template 0.5 units from the player toward the cell's ground position
        // and turns it to face the player before handing the text and options to its Hint3D.
        Hint3D h = messageTemplate.GetComponent<Hint3D>();
        Vector3 towardsPlayer = isle.GetGroundPosPure(cell) - playerPicker.gameObject.transform.position;
        towardsPlayer.Normalize();
        Vector3 newPos = playerPicker.gameObject.transform.position + towardsPlayer * 0.5f;
        messageTemplate.transform.position = newPos;
        messageTemplate.transform.LookAt(playerPicker.gameObject.transform.position);

        h.Request(cell, msg, option1, option2);
    }

    public static MenuManager menu;
    public static AgnosticController agController;
    public static Rewired.Player rewPlayer;

    /// <summary>
    /// Per-frame order: pad input and selection wrap, time scale, fade and queued transition,
    /// message fade, cursor, per-state logic, then panel weights and player visibility.
    /// </summary>
    private void Update() {
        float deltaTime = Time.unscaledDeltaTime;

        // cap deltaTime at lower end for some fixed UI calcs
        if (deltaTime > 0.02f) {
            // UI animation uses unscaled time capped at 0.02 s. A hitch or low frame rate slows
            // fades instead of skipping them, and pausing, which sets the time scale to 0, does
            // not freeze menus.
            deltaTime = 0.02f;
        }

        // Records the scaled, uncapped frame time for the GuiDebug graph, wrapping after 200
        // frames.
        debugTimeDeltas[debugTimeIndex] = Time.deltaTime;
        if (++debugTimeIndex >= debugTimeDeltas.Length) {
            debugTimeIndex = 0;
        }

        // The device used last decides pad mode. Joystick and keyboard turn on the highlight-based
        // navigation. The mouse turns it off, which also sends focus back to the list column.
        Controller lastActiveController = rewPlayer.controllers.GetLastActiveController();
        if (lastActiveController != null) {
            switch (lastActiveController.type) {
                case ControllerType.Joystick:
                case ControllerType.Keyboard:
                    menuModePad = true;
                    break;
                case ControllerType.Mouse:
                    menuModePad = false;
                    break;
            }
        }

        if (!menuModePad) {
            menuModeInputFocus = 0;
        }

        if (menuModeInputFocus == 0) {
            menuModeInputFocusTime = 0f;
        } else {
            menuModeInputFocusTime += deltaTime;
        }

        // While the block timer runs, no navigation is read.
        if (menuInputBlockTimer > 0) {
            menuInputBlockTimer -= Time.unscaledDeltaTime;
            if (rewPlayer.GetAxis("Menu up button") == 0f && rewPlayer.GetAxis("Menu down button") == 0f)
                menuInputBlockTimer = 0f;
        } else {
            // Count of entries from the last OnGUI pass, at least 1. It wraps the selection: with
            // 4 entries, moving up from 0 gives -1, which becomes 3, and moving down from 3 gives
            // 4, which becomes 0.
            int c = Mathf.Max(1, menuCurrentCount); // max GUI entries for this depth
            // Up and down move the list selection only while focus is on the list column. With
            // focus on a panel, GuiLore reads the same axes for scrolling.
            if (menuModeInputFocus == 0) {
                if (rewPlayer.GetAxis("Menu up button") > 0f) {
                    --menuModeSelection[menuModeDepth];
                    LogActivity();
                    menuInputBlockTimer = 0.3f;
                } else if (rewPlayer.GetAxis("Menu down button") < 0f) {
                    ++menuModeSelection[menuModeDepth];
                    LogActivity();
                    menuInputBlockTimer = 0.3f;
                }
            }

            // Left and right move focus between column 0 and menuModeInputWidth - 1; panels set
            // that width to 2 when they can take focus.
            if (rewPlayer.GetAxis("Menu right button") > 0f) {
                if (menuModeInputFocus < (menuModeInputWidth - 1)) {
                    ++menuModeInputFocus;
                    LogActivity();
                    menuInputBlockTimer = 0.3f;
                }
            } else if (rewPlayer.GetAxis("Menu left button") < 0f) {
                if (menuModeInputFocus > 0) {
                    --menuModeInputFocus;
                    LogActivity();
                    menuInputBlockTimer = 0.3f;
                }
            }

            // Cancel first returns focus from a panel to the list, and only a second press goes
            // back a menu.
            if (rewPlayer.GetButtonDown("Cancel")) {
                if (menuModeInputFocus > 0) {
                    menuModeInputFocus = 0;
                } else {
                    Back();
                }

                LogActivity();
            }

            // menu loop-around
            if (menuModeSelection[menuModeDepth] < 0) {
                menuModeSelection[menuModeDepth] = c - 1;
            } else if (menuModeSelection[menuModeDepth] >= c) {
                menuModeSelection[menuModeDepth] = 0;
            }
        }

        // Paused states ask for a time scale of 0 every frame, which holds gameplay still; the
        // menus keep running on unscaled time.
        if (IsPaused()) {
            RequestTimeScale(0f);
        }

        // Applies this frame's request and then starts the recovery. Any RequestTimeScale later in
        // this frame therefore takes effect on the next frame.
        Time.timeScale = MenuManager.timeScale;
        MenuManager.timeScale += deltaTime * 2f;

        if (MenuManager.timeScale > 1f) {
            MenuManager.timeScale = 1f;
        }

        timeInState += Time.deltaTime;
        if (fade <= 0) {
            tutorialTimer += Time.deltaTime;
        }

        // A pending state fades to black at 6 per second, at least 9 frames with the capped step,
        // and switches when fully opaque. With nothing pending the overlay clears at 4 per second.
        // If the entry work queued another state, the fade stays at 1 and the chain continues
        // without showing the in-between state.
        if (menuStateQueued != MenuManager.eState.Invalid) {
            fade += deltaTime * 6f;
            if (fade > 1f) {
                fade = 1f;
                SetState(menuStateQueued, menuStateQueuedStep);
            }
        } else {
            if (fade > 0f) {
                fade -= deltaTime * 4f;
                if (fade < 0f) {
                    fade = 0f;
                }
            }
        }

        // A message fades in while it has text. Once fully visible it closes at once outside
        // Gameplay, or on Space, Return or a mouse click during play.
        if (messageActive) {
            if (messageText != null) {
                messageFade += deltaTime * 4f;
                if (messageFade > 1f) {
                    messageFade = 1f;
                }
            }

            if (messageFade >= 1f) {
                if (GetState() != eState.Gameplay ||
                    Input.GetKeyDown(KeyCode.Space) ||
                    Input.GetKeyDown(KeyCode.Return) ||
                    Input.GetMouseButtonDown(0) ||
                    Input.GetMouseButtonDown(1)) {
                    messageActive = false;
                }
            }
        } else {
            messageFade -= deltaTime * 4f;
            if (messageFade < 0f) {
                messageFade = 0f;
            }
        }

        // A visible message slows the game in proportion to its opacity; at full opacity gameplay
        // is stopped.
        RequestTimeScale(1.0f - messageFade);
        if (Input.GetKey(KeyCode.RightControl) && Input.GetKey(KeyCode.A) && Input.GetKey(KeyCode.W) && Input.GetKeyDown(KeyCode.N)) {
            cheats_enabled = !cheats_enabled;
        }

        if (cheats_enabled && Input.GetKeyDown(KeyCode.Minus)) {
            menu.playerPicker.CameraShake(1f);
        }

        // Cursor is locked and hidden in the play and showcase states listed. In menus it is
        // hidden only in pad mode.
        bool cursorShouldBeHidden;

        switch (menuState) {
            case eState.LevelComplete:
            case eState.CampaignComplete:
            case eState.GameOver:
            case eState.Credits:
            case eState.Attract:
            case eState.Gameplay:
                cursorShouldBeHidden = true;
                break;
            default:
                cursorShouldBeHidden = menuModePad;
                break;
        }

        if (cursorShouldBeHidden) {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        } else {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        switch (menuState) {
            case eState.Gameplay:

                // Pausing and resuming use SetState directly, so they skip the fade.
                if (rewPlayer.GetButtonDown("Pause")) {
                    SetState(eState.Paused);
                }

                if (cheats_enabled) {
                    if (Input.GetKeyDown(KeyCode.W)) {
                        SetState(eState.LevelComplete);
                    }
                    if (Input.GetKeyDown(KeyCode.D)) {
                        playerPicker.AdjustEnergy(1f);
                    }
                    if (Input.GetKeyDown(KeyCode.A)) {
                        playerPicker.AdjustEnergy(-1f);
                    }
                    if (Input.GetKeyDown(KeyCode.E)) {
                        playerPicker.AdjustEnergy(5f);
                    }
                    if (Input.GetKeyDown(KeyCode.Q)) {
                        playerPicker.AdjustEnergy(-5f);
                    }
                }

                break;

            case eState.Map:
                if (cheats_enabled) {
                    if (Input.GetKeyDown(KeyCode.D)) {
                        // With cheats on, the map keys change saved energy by 5, and the value is
                        // kept inside 0 to maxEnergy.
                        GetCurrentSave().energy = Mathf.Clamp(GetCurrentSave().energy + 5, 0, GetCurrentSave().stats.maxEnergy);
                    }

                    if (Input.GetKeyDown(KeyCode.A)) {
                        GetCurrentSave().energy = Mathf.Clamp(GetCurrentSave().energy - 5, 0, GetCurrentSave().stats.maxEnergy);
                    }

                    GetCurrentSave().energy = Mathf.Clamp(GetCurrentSave().energy, 0, GetCurrentSave().stats.maxEnergy);
                }
                break;

            case eState.Paused:
            case eState.PausedOptions:
                if (rewPlayer.GetButtonDown("Pause")) {
                    SetState(eState.Gameplay);
                }
                break;

            case MenuManager.eState.Attract:
                // Until the video is prepared, the fade is pinned at 1 so the screen stays black.
                // Escape, a held left mouse button or 29 seconds in the state send the game back
                // to Title with depth step 0.
                VideoPlayer vp = AttractVideo.GetComponent<VideoPlayer>();
                if (vp) {
                    if (vp.isPrepared) {
                        vp.Play();
                    } else {
                        fade = 1f;
                    }
                }
                if (Input.GetKeyDown(KeyCode.Escape) ||
                    Input.GetMouseButton(0)) {
                        QueueState(MenuManager.eState.Title, 0);
                }

                if (timeInState > 29f) {
                    QueueState(MenuManager.eState.Title, 0);
                }
                break;

            case eState.CampaignComplete:
                // Regenerates the background island every cycleTime seconds; any key moves on.
                timer += Time.deltaTime;
                if (timer > cycleTime) {
                    isle.Generate(-1, -1, 1f, -1, false);
                    timer = 0f;
                }
                if (Input.anyKeyDown) {
                    QueueState(eState.Credits);
                }
                break;

            case eState.Credits:
                timer += Time.deltaTime;
                if (timer > cycleTime) {
                    isle.Generate(-1, -1, 1f, -1, false);
                    timer = 0f;
                }
                if (Input.anyKeyDown) {
                    QueueState(eState.Title, -1);
                }
                break;

            case eState.GameOver:
            {
                // t1 = (min(time, 15) / 15)², an ease-in over 15 s. At 7.5 s it is 0.25, and it
                // passes 0.9 after about 14.2 s, which ends the screen if no key was pressed after
                // the first second.
                float t1 = Mathf.Min(timeInState, 15f) / 15f;
                t1 = t1 * t1;
                // With no recorded killer the island's watchman is used. The camera target is the
                // killer's eye lowered by 1.8, or, when the killer has no Watchman, a point 10
                // units above the last play position.
                if (killedBy == null) {
                    killedBy = isle.watchman.transform;
                }
                
                GameObject kb = killedBy.gameObject;
                Watchman watch = kb != null ? kb.GetComponent<Watchman>() : null;
                Vector3 killedPos = watch != null ? watch.eyeTransform.position : lastGameplayPos + Vector3.up * 10f;
                killedPos.y -= 1.8f;
                Vector3 delta = killedPos - lastGameplayPos;
                Vector3 newPos = lastGameplayPos;
                newPos += t1 * delta;
                player.transform.position = newPos;
                playerPicker.SetDeathEffects(t1);
                if ((timeInState > 1f && Input.anyKeyDown) || t1 > 0.9f) {
                    // The destination depends on the mode: the map during a campaign, otherwise
                    // the time-trial menu.
                    if (campaign.IsInProgress()) {
                        QueueState(eState.Map);
                    } else {
                        QueueState(eState.TimeTrialMain);
                    }
                }
            }
            break;

            case eState.DemoSplash:
                break;

            case eState.LevelComplete:
            {
                // Same 15 s ease-in as GameOver, lifting the camera 20 units above the last play
                // position while the victory effects build.
                float t1 = Mathf.Min(timeInState, 15f) / 15f;
                t1 = t1 * t1;
                Vector3 newPos = lastGameplayPos;
                newPos.y += t1 * 20f;
                player.transform.position = newPos;
                playerPicker.SetVictoryEffects(t1);

                if ((timeInState > 1f && Input.anyKeyDown) || t1 > 0.9f) {
                    SaveLoad.Log("ISLANDS COMPLETED: " + GetCurrentSave().GetNumCompletedIslands());
                    // Three completed islands end the demo with the splash screen. Otherwise a
                    // campaign boss island leads to CampaignComplete, other campaign islands to
                    // the map, and time trials to their menu. The campaign branch indexes
                    // islandList with selectedIsland, so that value must be valid there.
                    if (GetCurrentSave().GetNumCompletedIslands() >= 3) {
                        SaveLoad.Log("DEMO_SPLASH");
                        QueueState(eState.DemoSplash);
                    } else if (campaign.IsInProgress()) {
                        if (campaign.islandList[selectedIsland].boss) {
                            QueueState(eState.CampaignComplete);
                        } else {
                            QueueState(eState.Map);
                        }
                    } else {
                        QueueState(eState.TimeTrialMain);
                    }
                }
                break;
            }

            case eState.Title:
                if (cheats_enabled && Input.GetKeyDown(KeyCode.W))
                {
                    QueueState(eState.DemoSplash);
                }
                break;

            case eState.ZoomIntoLevel:
            {
                // t1 = (time / 3)²: the zoom camera moves down 3·t1 and forward 10·t1, and after 3
                // seconds BeginLevel is queued. Requesting it again on later frames only
                // overwrites the same queued state.
                float t1 = timeInState / 3f;
                t1 = t1 * t1;
                Vector3 pos = new Vector3(0, -t1 * 3, t1 * 10f);
                zoomCam.transform.localPosition = pos;

                if (t1 > 1f) {
                    QueueState(eState.BeginLevel);
                }
               break;
            }
        }

        // Panel weights move at 2 per second, so a full expand or collapse takes half a second.
        // During ZoomIntoLevel every target is 0 and all panels fold away.
        float dt = Time.deltaTime * 2f;
        float t = menuState == eState.ZoomIntoLevel ? 0 : 1;
        switch (currentTab) {
            case eCampaignTab.Lore:
                expandWeightLore = Mathf.MoveTowards(expandWeightLore, t, dt);
                expandWeightMap = Mathf.MoveTowards(expandWeightMap, 0, dt);
                expandWeightSkill = Mathf.MoveTowards(expandWeightSkill, 0, dt);
                break;
            case eCampaignTab.Map:
                expandWeightLore = Mathf.MoveTowards(expandWeightLore, 0, dt);
                expandWeightMap = Mathf.MoveTowards(expandWeightMap, t, dt);
                expandWeightSkill = Mathf.MoveTowards(expandWeightSkill, 0, dt);
                break;
            case eCampaignTab.Skills:
                expandWeightLore = Mathf.MoveTowards(expandWeightLore, 0, dt);
                expandWeightMap = Mathf.MoveTowards(expandWeightMap, 0, dt);
                expandWeightSkill = Mathf.MoveTowards(expandWeightSkill, t, dt);
                break;
        }

        // The player model is shown and the orbit camera turned off only in play and its end and
        // pause states; every other state shows the orbit view.
        switch (menuState) {
            case eState.Gameplay:
            case eState.Paused:
            case eState.PausedOptions:
            case eState.LevelComplete:
            case eState.GameOver:
                playerPicker.Hide(false);
                orbitCam.SetActive(false);
                break;
            default:
                playerPicker.Hide(true);
                orbitCam.SetActive(true);
                break;
        }
    }

    public void PlaySFX(ref AudioClip clip, Vector3 pos, float vol = 1f) {
        // Each call creates a new sfxTemplate instance under this object and starts the clip once
        // at the given position and volume.
        GameObject newAudio = Instantiate(sfxTemplate, pos, Quaternion.identity, transform);
        AudioSource source = newAudio.GetComponent<AudioSource>();
        source.clip = clip;
        source.loop = false;
        source.volume = vol;
        source.Play();
    }

    public void PlaySFXLoop(ref AudioClip clip, Transform parent, float vol = 1f, float pitch = 1f) {
        // search for existing loops
        for (int i = 0; i < parent.childCount; ++i) {
            Transform child = parent.GetChild(i);
            sfxOneShot sfx = child.GetComponent<sfxOneShot>();
            if (sfx && sfx.GetClip() == clip) {
                sfx.PlayLoop(ref clip, vol, pitch);
                return;
            }
        }

        // otherwise, create one
        GameObject newAudio = Instantiate(sfxTemplate, parent.position, Quaternion.identity, parent);
        sfxOneShot newSfx = newAudio.GetComponent<sfxOneShot>();
        newSfx.PlayLoop(ref clip, vol, pitch);
    }

    public bool IsObeliskPresent(int island_id) {
        // An island keeps its obelisk while no story fragment of the current story refers to it.
        // Fragments store the island as ±(id + 1), so island 4 is matched by 5 or -5. The +1 keeps
        // island 0 apart from the empty value 0 that GuiLore skips.
        if (island_id < 0) {
            return false;
        }

        Island i = campaign.islandList[island_id];
        if (i.obelisk >= 0) {
            for (int l = 0; l < currentSave.totalLoreCount; ++l)
            {
                int fragment = currentSave.storyfragments[currentSave.storyid, l];
                if (fragment == (island_id + 1) || fragment == -(island_id + 1))
                {
                    return false;
                }
            }
            return true;
        }

        return false;
    }

    void OnGUI() {
        // Screenshot mode hides the whole menu layer, including the fade overlay.
        if (AnnwnFirstPersonController.s_ScreenShotMode) {
            return;
        }

        // IMGUI calls OnGUI more than once per frame for its layout and input passes. The counter
        // is reset on each call, so the saved count is the number of entries in the last single
        // pass, not a sum over passes.
        menuCurrentCount = menuModeCounter;
        menuModeCounter = 0;

        switch (menuState) {
            case eState.Attract:
                break;
            case eState.Tutorial:
                GuiAnimTutorial();
                break;
            case eState.Title:
                GuiTitle();
                break;
            case eState.TimeTrialMain:
                GuiTimeTrialMain();
                break;
            case eState.Map:
                GuiCampaign();
                break;
            case eState.ZoomIntoLevel:
                // During the zoom the screen that launched it stays visible, chosen by whether a
                // campaign is in progress.
                if (campaign.IsInProgress()) {
                    GuiCampaign();
                }
                else
                {
                    GuiTimeTrialMain();
                }
                break;
            case eState.Paused:
            case eState.PausedOptions:
            case eState.Options:
            case eState.Language:
                GuiPaused();
                break;
            case eState.GameOver:
                GuiGameOver();
                break;
            case eState.LevelComplete:
                // Both are drawn. GuiTimeTrialComplete returns at once during a campaign, so the
                // best time appears only for time trials.
                GuiSuccess();
                GuiTimeTrialComplete();
                break;
            case eState.DemoSplash:
                GuiDemoSplash();
                break;
            case eState.Credits:
                GuiCredits();
                break;
            case eState.CampaignComplete:
                GuiWon();
                break;
        }

        GuiMessage();
        GuiDebug();

        // Drawn last so the black overlay covers every menu element; its alpha is the fade value.
        if (fade > 0f) {
            Color actualColor = GUI.color;
            actualColor.a = fade;
            GUI.color = actualColor;
            GUI.DrawTextureWithTexCoords(new Rect(0, 0, Screen.width, Screen.height), blackTexture, wholeUV);
        }
    }

    public void GuiEnergyPip(Vector2 centre, float scale, Color col, Texture tex) {
        // Pip edge length s = energyPixels × width / 1024 × scale, centred on the given point. The
        // col argument does not affect the draw.
        float s = energyPixels * Screen.width / 1024 * scale;
        GUI.DrawTextureWithTexCoords(new Rect(centre.x - s * 0.5f, centre.y - s * 0.5f, s, s), tex, wholeUV);
    }

    public void GuiEnergy(float energy, bool underAttack = false) {
        // Nothing is drawn until a save with stats exists.
        if (currentSave == null || currentSave.stats == null) {
            // during secondary scenes ignore GUI
            return;
        }

        s_energy = Mathf.MoveTowards(s_energy, energy, 4f * Time.deltaTime);
        s_energyMax = Mathf.MoveTowards(s_energyMax, currentSave.stats.maxEnergy, 4f * Time.deltaTime);

        float s = energyPixels * Screen.width / 1024;
        Vector2 centre;
        // Anchored one and a third pips from the left edge, at the top or bottom as the save
        // chooses.
        centre.x = s * 1.3f;

        if (GetCurrentSave().energyBarTop) {
            centre.y = s * 1.3f;
        } else {
            centre.y = Screen.height - s * 1.3f;
        }

        if (underAttack) {
            Color c = Color.red;
            float l = 0.5f + 0.5f * Mathf.Sin(Time.fixedTime * 2f);
            c.g *= l;
            c.b *= l;
            GUI.color = c;
        } else {
            GUI.color = energyColor;
        }

        float dt = Time.deltaTime;
        float ft = dt * 2f;
        // After FlashEnergy the tint relaxes toward white at a rate of 2 per second, a quick
        // exponential fade of the flash colour.
        energyColor.r += (1f - energyColor.r) * ft;
        energyColor.g += (1f - energyColor.g) * ft;
        energyColor.b += (1f - energyColor.b) * ft;
        energyColor.a += (1f - energyColor.a) * ft;

        // Jitter adds a Perlin-noise offset scaled by energyJitterDist × screen height. It decays
        // at 2 per second, so a flash shakes the bar for half a second; GuiSkill refuses purchases
        // until this reaches 0.
        if (energyJitter > 0f) {
            centre.x += energyJitterDist * Screen.height * Mathf.PerlinNoise(Time.timeSinceLevelLoad * energyJitterFreq, 0f) * energyJitter;
            centre.y += energyJitterDist * Screen.height * Mathf.PerlinNoise(Time.timeSinceLevelLoad * 1.13f * energyJitterFreq, 0f) * energyJitter;

            energyJitter = Mathf.MoveTowards(energyJitter, 0f, ft);
        }

        // Pips are drawn in groups of five with a quarter-pip gap after each group. With energy
        // 7.4 and capacity 12: seven full pips (gap after the fifth), then a full pip scaled by
        // the curve at 0.4. That partial pip does not advance the position, so the first of the
        // five empty pips is drawn in the same slot.
        int batch = 0;
        int fullPips = (int)s_energy;
        float pipFraction = s_energy - fullPips;
        int capacityPips = (int)s_energyMax;
        float capacityFraction = s_energyMax - capacityPips;

        for (int i = 0; i < fullPips; ++i) {
            GuiEnergyPip(centre, 1f, Color.white, energyTexture);
            centre.x += s;

            if (++batch >= 5) {
                centre.x += s * 0.25f;
                batch = 0;
            }
        }

        if (pipFraction > 0) {
            float u = energyPipTransition.Evaluate(pipFraction);
            GuiEnergyPip(centre, u, Color.white, energyTexture);
        }

        for (int i = fullPips; i < capacityPips; ++i) {
            GuiEnergyPip(centre, 1f, Color.white, energyEmptyTexture);
            centre.x += s;

            if (++batch >= 5) {
                centre.x += s * 0.25f;
                batch = 0;
            }
        }

        if (capacityFraction > 0) {
            float u = energyPipTransition.Evaluate(capacityFraction);
            GuiEnergyPip(centre, u, Color.white, energyEmptyTexture);
        }

        GUI.color = Color.white;
    }

    public void FlashEnergy(Color col) {
        // Tints the bar with the given colour and starts a full-strength shake; both fade out in
        // GuiEnergy.
        energyColor = col;
        energyJitter = 1f;
    }

    public float GetEnergyJitter() {
        return energyJitter;
    }

    public string TimeToString(float time)
    {
        // Formats as hh:mm:ss.mmm from the TimeSpan components, so whole days are dropped. 75.5 s
        // gives 00:01:15.500, and 90000 s (one day and one hour) gives 01:00:00.000.
        TimeSpan t = TimeSpan.FromSeconds(time);
        return string.Format("{0:00}:{1:00}:{2:00}.{3:000}",
                        t.Hours,
                        t.Minutes,
                        t.Seconds,
                        t.Milliseconds);
    }

    public void GuiTimer(float time) {
        // The run timer is shown only in time trials.
        if (campaign.IsInProgress()) { return; }

        string s = TimeToString(time);

        GUI.Label(new Rect(0, Screen.height-buttonHeight*1.5f, Screen.width, buttonHeight), s, tutorialStyle);
    }

    /// <summary>
    /// Draws one menu button at y and advances y past it, adding a gap of a tenth of buttonHeight.
    /// In pad mode an entry is focused when its order in this pass equals the remembered selection
    /// and focus is on the list. With the mouse, hovering decides focus. Returns true on a click,
    /// or on Select while focused and not blocked.
    /// </summary>
    bool GUIMenuEntry(string str, ref float y, float overrideHeight = 0f, float offset = 0f) {
        bool ret = false;
        bool inFocus = false;

        float pixelHeight = overrideHeight > 0 ? overrideHeight : buttonHeight;
        Rect rect = new Rect(0f, y, buttonWidth, pixelHeight);
        if (menuModePad) {
            // Entries are numbered only in pad mode. With the mouse the count stays 0, and Update
            // then treats the menu as having one entry.
            bool isCurrentInput = (menuModeCounter++ == menuModeSelection[menuModeDepth]);
            inFocus = isCurrentInput && (menuModeInputFocus == 0);
        } else {
            inFocus = rect.Contains(Event.current.mousePosition);
        }

        int padL = style.padding.left;
        // The shared style's left padding is shifted for this entry's slide-in and put back
        // afterwards, so later entries are not indented.
        style.padding.left = padL + (int)offset;

        // The shared style's normal text colour is rewritten for each entry, taking the hover
        // colour when focused and the active colour otherwise.
        style.normal.textColor = inFocus ? style.hover.textColor : style.active.textColor;
        if (
            GUI.Button(new Rect(0f, y, buttonWidth, pixelHeight), str, menuModePad && inFocus ? stylePadHighlight : style) ||
            (menuModePad && inFocus && menuInputBlockTimer == 0 && rewPlayer.GetButtonDown("Select"))) {
            PlaySFX(ref sfxAccept, transform.position);
            ret = true;
            menuInputBlockTimer = 0.25f;
        }

        y += pixelHeight + buttonHeight * 0.1f;
        style.padding.left = padL;

        return ret;
    }

    private void GuiPaused() {
        float y = Screen.height * 0.05f;

        switch (menuState) {
            case eState.Paused:
                GUI.Label(new Rect(0, y, titleWidth, titleHeight), StringTable.Get("MENU_PAUSED"), titleStyle);
                y += titleHeight + buttonHeight * 0.2f;
                // Resume uses SetState, so it is instant; Options and Exit are queued and fade.
                // Exit steps back to the map or the time-trial menu depending on the mode.
                if (GUIMenuEntry(StringTable.Get("MENU_RESUME"), ref y)) {
                    SetState(eState.Gameplay);
                }
                if (GUIMenuEntry(StringTable.Get("MENU_OPTIONS"), ref y)) {
                    QueueState(eState.PausedOptions);
                }
                if (GUIMenuEntry(StringTable.Get("MENU_EXIT"), ref y)) {
                    QueueState(campaign.IsInProgress() ? eState.Map : eState.TimeTrialMain, -1);
                }

                // tutorial
                float h = 256f;
                // Fixed 512-pixel help image in the top-right corner, drawn whatever the screen
                // size.
                GUI.DrawTextureWithTexCoords(new Rect(Screen.width - h * 2.1f, 0, h * 2f, h * 2f), mouseTexture, wholeUV);
                break;

            case eState.PausedOptions:
            case eState.Options:
                GUI.Label(new Rect(0, y, titleWidth, titleHeight), StringTable.Get("OPTIONS_OPTIONS"), titleStyle);
                y += titleHeight + buttonHeight * 0.2f;
                if (GUIMenuEntry(StringTable.Get("OPTIONS_TUTORIAL"), ref y)) {
                    QueueState(eState.Tutorial);
                }
                // Each entry cycles a setting on every press. Percent settings rise in steps of
                // 0.1, and the 1.05 threshold absorbs float drift: 1.0 + 0.1 wraps. Look
                // sensitivity wraps to 0.1 and the others to 0. The frame cap runs 20 to 100 in
                // steps of 10, and 100 + 10 wraps to 20.
                if (GUIMenuEntry(StringTable.Get("OPTIONS_INVY") + (currentSave.invertY ? " ☑" : " ☐"), ref y)) {
                    currentSave.invertY = !currentSave.invertY;
                }
                string str = StringTable.Get("OPTIONS_LOOK_SENS") + (int)(currentSave.sensitivity * 100f) + "%";
                if (GUIMenuEntry(str, ref y)) {
                    currentSave.sensitivity += 0.1f;
                    if (currentSave.sensitivity > 1.05f) {
                        currentSave.sensitivity = 0.1f;
                    }
                }
                str = StringTable.Get("OPTIONS_MAGNET_SENS") + (int)(currentSave.magnetStrength * 100f) + "%";
                if (GUIMenuEntry(str, ref y)) {
                    currentSave.magnetStrength += 0.1f;
                    if (currentSave.magnetStrength > 1.05f) {
                        currentSave.magnetStrength = 0f;
                    }
                }
                str = StringTable.Get("OPTIONS_ENERGY_BAR_POS") + StringTable.Get(currentSave.energyBarTop ? "OPTIONS_ENERGY_BAR_TOP" : "OPTIONS_ENERGY_BAR_BOT");
                if (GUIMenuEntry(str, ref y)) {
                    currentSave.energyBarTop = !currentSave.energyBarTop;
                }
                str = StringTable.Get("OPTIONS_MUSIC_VOL") + (int)(currentSave.volumeMusic * 100f) + "%";
                if (GUIMenuEntry(str, ref y)) {
                    currentSave.volumeMusic += 0.1f;
                    if (currentSave.volumeMusic > 1.05f) {
                        currentSave.volumeMusic = 0f;
                    }
                }
                str = StringTable.Get("OPTIONS_SFX_VOL") + (int)(currentSave.volumeSfx * 100f) + "%";
                if (GUIMenuEntry(str, ref y)) {
                    currentSave.volumeSfx += 0.1f;
                    if (currentSave.volumeSfx > 1.05f) {
                        currentSave.volumeSfx = 0f;
                    }
                }
                if (GUIMenuEntry(StringTable.Get("OPTIONS_VSYNC") + (currentSave.vsync ? " ☑" : " ☐"), ref y)) {
                    currentSave.vsync = !currentSave.vsync;
                    // V-sync and the frame cap are applied as they change; the options Back entry
                    // writes them to disk.
                    QualitySettings.vSyncCount = currentSave.vsync ? 1 : 0;
                }
                str = StringTable.Get("OPTIONS_FRAMERATE") + " " + currentSave.framerateCap;
                if (GUIMenuEntry(str, ref y)) {
                    currentSave.framerateCap += 10;
                    if (currentSave.framerateCap > 100) {
                        currentSave.framerateCap = 20;
                    }
                    Application.targetFrameRate = currentSave.framerateCap;
                }
                if (GUIMenuEntry(StringTable.Get("OPTIONS_BACK"), ref y)) {
                    SaveLoad.Save();
                    Back();
                }
                break;

            case eState.Language:
                GUI.Label(new Rect(0, y, titleWidth, titleHeight), StringTable.Get("OPTIONS_LANGUAGE"), titleStyle);
                y += titleHeight + buttonHeight * 0.2f;
                // One entry per supported culture. Picking one loads it, stores its code in the
                // save, saves and goes back a menu.
                for (int i = 0; i < StringTable.GetSupportedCultures(); ++i) {
                    if (GUIMenuEntry(StringTable.GetCultureName(i), ref y)) {
                        currentSave.culture = StringTable.GetCultureCode(i);
                        StringTable.LoadCulture(ref currentSave.culture);
                        SaveLoad.Save();
                        Back();
                    }
                }

                if (GUIMenuEntry(StringTable.Get("OPTIONS_BACK"), ref y)) {
                    SaveLoad.Save();
                    Back();
                }
                break;

        }
    }

    private void GuiTitle() {
        // The entry order fixes the pad indices: New Game 0, Options 1, Credits 2, Exit 3.
        float y = Screen.height * 0.05f;

        float elementHeight = titleHeight * 2;

        GUI.Label(new Rect(0, y, titleWidth, elementHeight), "", titleStyle);
        GUI.DrawTextureWithTexCoords(new Rect(10, y-elementHeight*0.1f, elementHeight*1.2f, elementHeight*1.2f), knotTexture, wholeUV);
        GUI.DrawTextureWithTexCoords(new Rect(elementHeight * 1.2f, y, elementHeight * 4f, elementHeight), titleTexture, wholeUV);
        y += elementHeight + buttonHeight;
        if (GUIMenuEntry(StringTable.Get("MENU_NEWGAME"), ref y)) {
            QueueState(eState.NewGame);
            SaveLoad.Log("NEW_GAME");
        }
        if (GUIMenuEntry(StringTable.Get("MENU_OPTIONS"), ref y)) {
            QueueState(eState.Options);
        }
        if (GUIMenuEntry(StringTable.Get("MENU_CREDITS"), ref y)) {
            QueueState(eState.Credits);
            SaveLoad.Log("CREDITS");
        }
        if (GUIMenuEntry(StringTable.Get("MENU_EXIT"), ref y)) {
            QueueState(eState.Exit);
        }
        GUI.Label(new Rect(Screen.width - 200, Screen.height - titleHeight, 200, titleHeight), "V" + MenuManager.versionMajor + "." + MenuManager.versionMinor, tutorialStyle);
    }

    private void RegenerateTimeTrialIsland() {
    }

    private void DrawHalo(float x, float y, float r, Color col) {
        // Draws the halo twice. The first pass turns at +30° per second, and the second undoes
        // twice that, so it turns at -30° per second and the layers counter-rotate. GUI.matrix is
        // reset to identity afterwards, which also drops any rotation the caller had applied.
        Color oldColor = GUI.color;
        GUI.color = col;
        Rect rect = new Rect(x - r, y - r, r * 2, r * 2);
        Vector2 pivot = new Vector2(x, y);
        GUIUtility.RotateAroundPivot(Time.timeSinceLevelLoad * 30f, pivot);
        GUI.DrawTexture(rect, energyEmptyHaloTexture);
        GUIUtility.RotateAroundPivot(-Time.timeSinceLevelLoad * 60f, pivot);
        GUI.DrawTexture(rect, energyEmptyHaloTexture);
        GUI.matrix = Matrix4x4.identity;
        GUI.color = oldColor;
    }

    /// <summary>
    /// Draws a month grid: seven day columns plus an eighth column for weekly trials, a monthly pip
    /// below, and previous/next arrows. Each pip shows completed, missed or open, with a halo on
    /// the current day, week or month. A weight of 0 skips everything.
    /// </summary>
    private void GuiCalendar(ref int year, ref int month, ref float weight) {
        if (weight == 0f) {
            return;
        }

        float offsetX = Screen.width * 0.35f;
        float offsetY = Screen.height * 0.25f;
        float cw = Screen.width * 0.045f;
        float ch = cw;
        float cwp = cw * 0.18f;
        float chp = ch * 0.15f;

        float scaleOnMouseover = 1.25f;
        float scaleToday = 1.75f;
        int numRows = 4;
        string monthName = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month);
        float cellW = cw + cwp;
        float cellH = ch + chp;
        float x;
        float y;
        Rect r;
        bool mouseOver = false;

        Color colArchive = new Color(1f, 1f, 1f, 0.15f * calendarPageWeightClamped);
        Color colToday = new Color(guiHaloGlow.r, guiHaloGlow.g, guiHaloGlow.b, 0.25f * calendarPageWeightClamped);
        Color c = new Color(1, 1, 1, weight);
        DateTime date = new DateTime(year, month, 1);
        DateTime currentDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
        // Cell n in the day columns maps to day n - DayOfWeek(first) + 1. If the first falls on a
        // Friday (5), cell 0 gives day -4, which is hidden, and cell 5 gives day 1.
        int dayOffset = -(int)date.DayOfWeek;
        int day = 0;
        int numDays = DateTime.DaysInMonth(year, month);
        // Rows grow until the offset plus the days fit. For a 31-day month starting on Friday, 36
        // > 28 gives a fifth row and 36 > 35 a sixth.
        while (numDays + ((int)date.DayOfWeek) > numRows * 7) {
            ++numRows; // month runs over the 4 rows
        }
        string tooltip = null;

        GUI.color = c;
        GUI.DrawTexture(new Rect(offsetX - cellW * 1f, offsetY - cellH * 0.5f, cellW * 10f, cellH * 7f), tooltipBgTexture);

        // month label
        x = offsetX - cellW;
        // The month name is written rotated 90° down the left edge of the grid; the inverse
        // rotation restores the matrix.
        y = offsetY + cellH * 7.5f;
        Vector2 pivot = new Vector2(x, y);
        GUIUtility.RotateAroundPivot(-90f, pivot);
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, ch), monthName, tutorialStyle);
        GUIUtility.RotateAroundPivot(90f, pivot);

        bool completed = false;
        bool isImpossible = false;
        bool isToday;
        Calendar cal = CultureInfo.CurrentCulture.Calendar;

        for (int col = 0; col < 8; ++col) {
            // weekday label
            x = offsetX + col * cellW;
            if (col < 7) {
                string wday = CultureInfo.CurrentCulture.DateTimeFormat.GetDayName((DayOfWeek)col);
                GUI.Label(new Rect(x, offsetY - ch * 0.5f, cw, ch * 0.5f), wday.Substring(0, 3).ToUpper(), tutorialStyle);
            }

            // day or week or month
            for (int row = 0; row < numRows; ++row) {
                y = offsetY + row * cellH;

                // The reveal is staggered by distance to the right and down from the grid origin:
                // tWeight = clamp(3 × (pageWeight - distance / width) + 1.6). A cell at 0.3 of the
                // width starts at 0.7 when the page resets and is full once pageWeight reaches
                // 0.1.
                float distance = x - offsetX + (y - offsetY) * 0.4f;
                float TRANSITION1 = 0.8f / 0.5f;
                float TRANSITION2 = 1.5f / 0.5f;
                float tWeight = Mathf.Clamp(TRANSITION2 * (calendarPageWeight - (distance / Screen.width)) + TRANSITION1, 0f, 1f);
                tWeight = energyPipTransition.Evaluate(tWeight);

                bool isFuture = false;
                isImpossible = false;
                isToday = false;
                completed = false;

                DateTime dd = new DateTime(year, month, 1);
                if (col < 7) {
                    // day
                    int n = col + 7 * row;
                    day = n + dayOffset + 1;
                    if (day > 0 && day <= numDays) {
                        dd = new DateTime(year, month, day);
                        int seed = GetDailySeed(dd);
                        // Completion is read from saved slot 0 under the daily difficulty and that
                        // day's seed. Earlier days count as missed and later days as not yet open.
                        completed = SaveLoad.savedGames[0].GetCompletionStatus(dailyDifficulty, seed);
                        isFuture = dd > currentDate;
                        isImpossible = dd < currentDate;
                        isToday = dd == currentDate;
                    }
                } else {
                    // week
                    int n = 7 * row;
                    // The week pip uses the first day of its row, moved up to the 1st for a first
                    // row that starts before the month does.
                    day = n + dayOffset + 1;
                    if (day < 1) {
                        day = 1; // for sundays at the very beginning of the month
                    }
                    dd = new DateTime(year, month, day);
                    int weekNumber = GetWeeklySeed(dd);
                    completed = SaveLoad.savedGames[0].GetCompletionStatus(weeklyDifficulty, weekNumber);

                    // Weeks are compared as week-of-year plus 52 × year, giving one increasing
                    // number for ordering against the current week.
                    int dWeek = cal.GetWeekOfYear(dd, CalendarWeekRule.FirstFullWeek, DayOfWeek.Sunday) + (52 * dd.Year);
                    int toWeek = cal.GetWeekOfYear(currentDate, CalendarWeekRule.FirstFullWeek, DayOfWeek.Sunday) + (52 * currentDate.Year);
                    isToday = dWeek == toWeek;
                    isFuture = dWeek > toWeek;
                    isImpossible = dWeek < toWeek;
                }

                r = new Rect(x, y, cellW, cellH);
                mouseOver = r.Contains(Event.current.mousePosition);

                if (col == 7) {
                    float w = cw * scaleOnMouseover * tWeight;
                    float h = ch * scaleOnMouseover * tWeight;

                    float wSmaller = cw * scaleOnMouseover * 0.5f * (1f - tWeight);
                    float hSmaller = ch * scaleOnMouseover * 0.5f * (1f - tWeight);

                    // Texture priority: completed beats missed, which beats open. Future pips are
                    // dimmed with the faint archive colour, and GUI.color is restored to the panel
                    // colour right after.
                    Texture t = completed ? energyTexture : (isImpossible ? energyFailTexture : energyEmptyTexture);
                    // not yet available
                    if (isFuture) {
                        GUI.color = colArchive;
                    }
                    GUI.DrawTexture(new Rect(x + wSmaller, y + hSmaller - ch * 0.5f * (scaleOnMouseover - 1f), w, h), t);
                    GUI.color = c;

                    if (isToday) {
                        DrawHalo(x + cw * scaleOnMouseover * 0.5f, y + ch * 0.5f, cw * 0.5f * scaleOnMouseover * tWeight * 1.05f, colToday);
                    }

                    if (mouseOver) {
                        int w2 = cal.GetWeekOfYear(dd, CalendarWeekRule.FirstFullWeek, DayOfWeek.Sunday);
                        tooltip = StringTable.Get("MENU_TIMETRIALWEEK") + w2 + ": " + StringTable.Get(completed ? "MENU_TIMETRIALCOMPLETE" : "MENU_TIMETRIALINCOMPLETE");
                    }
                } else if (day > 0 && day <= numDays) {
                    // day
                    Texture t = completed ? energyTexture : (isImpossible ? energyFailTexture : energyEmptyTexture);
                    // not yet available
                    if (isFuture) {
                        GUI.color = colArchive;
                    }
                    GUI.DrawTexture(new Rect(x + cw*(1f - tWeight)*0.5f, y + ch * (1f - tWeight) * 0.5f, cw * tWeight, ch * tWeight), t);
                    GUI.color = c;
                    if (isToday) {
                        DrawHalo(x + cw * 0.5f, y + ch * 0.5f, cw * 0.5f * tWeight * 1.05f, colToday);
                    }

                    if (mouseOver) {
                        tooltip = day + " " + monthName + ": " + StringTable.Get(completed ? "MENU_TIMETRIALCOMPLETE" : "MENU_TIMETRIALINCOMPLETE");
                    }
                }
            }
        }

        // month
        {
            float tMonth = energyPipTransition.Evaluate(calendarPageWeightClamped);
            // The monthly pip grows from its centre below the grid as the clamped page weight
            // eases in. Its state compares month + 12 × year with today's.
            x = offsetX + 4 * cellW - cw * scaleToday * 0.5f * tMonth - cwp * 0.5f;
            y = offsetY + 5 * cellH + ch * scaleToday * 0.5f * (1f - tMonth);
            r = new Rect(x, y, cw * scaleToday * tMonth, ch * scaleToday * tMonth);
            mouseOver = r.Contains(Event.current.mousePosition);
                completed = SaveLoad.savedGames[0].GetCompletionStatus(monthlyDifficulty, GetMonthlySeed(date));
                isToday = date.Month == currentDate.Month && date.Year == currentDate.Year;
                isImpossible = date.Month + (date.Year * 12) < currentDate.Month + (currentDate.Year * 12);
            Texture t = completed ? energyTexture : (isImpossible ? energyFailTexture : energyEmptyTexture);
            GUI.DrawTexture(r, t);
            if (isToday) {
                DrawHalo(r.x+r.width*0.5f, r.y + r.height * 0.5f, cw * 0.5f * scaleToday * 1.05f * tMonth, colToday);
            }

            if (mouseOver) {
                tooltip = monthName + ": " + StringTable.Get(completed ? "MENU_TIMETRIALCOMPLETE" : "MENU_TIMETRIALINCOMPLETE");
            }
        }

        // controls - previous
        {
            // Both arrows use the same icon, rotated -90° and +90° so they point opposite ways. A
            // click steps the month with year wrap-around, sets pageWeight to 0 so the grid
            // replays its reveal, and sets a bounce that decays at 2 per second.
            float transitionGrow = buttonClickTransition.Evaluate(1f - calendarPrevBounce);
            float sizeComp = cw * weight * transitionGrow;
            float offComp = cw * 0.5f * (1f - weight * transitionGrow);
            x = offsetX;
            y = offsetY + 6 * cellH;
            pivot = new Vector2(x + cw * 0.5f, y + ch * 0.5f);
            GUIUtility.RotateAroundPivot(-90f, pivot);
            if (GUI.Button(new Rect(x + offComp, y + offComp, sizeComp, sizeComp), energyIconTexture, imageButtonStyle)) {
                month--;
                if (month < 1) {
                    month = 12;
                    year--;
                }
                calendarPageWeight = 0f;
                calendarPrevBounce = 1f;
            }
            GUIUtility.RotateAroundPivot(90f, pivot);
            // controls - next
            transitionGrow = buttonClickTransition.Evaluate(1f - calendarNextBounce);
            sizeComp = cw * weight * transitionGrow;
            offComp = cw * 0.5f * (1f - weight * transitionGrow);
            x = offsetX + 7f * cellW;
            pivot.x = x + cw * 0.5f;
            GUIUtility.RotateAroundPivot(90f, pivot);
            if (GUI.Button(new Rect(x + offComp, y + offComp, sizeComp, sizeComp), energyIconTexture, imageButtonStyle)) {
                month++;
                if (month > 12) {
                    month = 1;
                    year++;
                }
                calendarPageWeight = 0f;
                calendarNextBounce = 1f;
            }
            GUIUtility.RotateAroundPivot(-90f, pivot);
        }

        GUI.color = Color.white;

        // The tooltip is drawn after the whole grid so it sits above every cell.
        if (tooltip != null) {
            // tooltip at end in case it falls off the edge
            GuiTooltip(tooltip);
        }
    }

    private string GetRemainingString(TimeSpan remaining) {
        // Shows whole days when at least one day remains, otherwise hh:mm:ss.
        string s = StringTable.Get("MENU_TIMETRIALEXPIRES");
        if (remaining.Days > 0) {
            s = s + remaining.Days.ToString() + StringTable.Get("MENU_TIMETRIALDAYS");
        } else {
            s = s + String.Format("{0:00}:{1:00}:{2:00}", remaining.Hours, remaining.Minutes, remaining.Seconds);
        }
        return s;
    }

    private int GetDailySeed(DateTime d) {
        // Seed = day-of-year × year, so day 40 gives 40 times the year. Weekly seeds start at
        // (week + 366) × year and monthly at (month + 500) × year. The three ranges for one year
        // do not overlap: daily at most 366 × year, weekly at most about 419 × year, monthly at
        // least 501 × year.
        return (d.DayOfYear * d.Year);
    }

    private int GetWeeklySeed(DateTime d) {
        Calendar cal = CultureInfo.CurrentCulture.Calendar;
        int weekNumber = cal.GetWeekOfYear(d, CalendarWeekRule.FirstFullWeek, DayOfWeek.Sunday);
        return ((weekNumber + 366) * d.Year);
    }

    private int GetMonthlySeed(DateTime d) {
        return ((d.Month + 500) * d.Year);
    }

    private void GuiTimeTrialMain() {
        // Cleared on every draw, so an island started from here runs as an unlisted island and its
        // finish is logged as a best time.
        selectedIsland = -1;
        bool backObscure = false;
        float y = Screen.height * 0.2f;
        // Ease-out over the first second, 1 - (1 - t)². During the zoom it becomes 1 - 3t²,
        // sliding the title off, and backObscure stops the buttons from reacting.
        float t = 1f - ((1f - Mathf.Min(1f, timeInState)) * (1f - Mathf.Min(1f, timeInState)));

        if (menuState == eState.ZoomIntoLevel) {
            t = 1f - (3 * (timeInState * timeInState));
            backObscure = true;
        }

        y = (Screen.height - titleHeight) * 0.1f * t;
        GUI.Label(new Rect(0, y, titleWidth, titleHeight), StringTable.Get("MENU_TIMETRIALTITLE"), titleStyle);
        y += titleHeight + buttonHeight * 0.4f;

        float dt = 2f * Time.deltaTime;
        switch (currentTabTT) {
            case eTimeTrialTab.Calendar:
                expandWeightTTCalendar = Mathf.MoveTowards(expandWeightTTCalendar, 1, dt);
                expandWeightTTDaily = Mathf.MoveTowards(expandWeightTTDaily, 0, dt);
                expandWeightTTWeekly = Mathf.MoveTowards(expandWeightTTWeekly, 0, dt);
                expandWeightTTMonthly = Mathf.MoveTowards(expandWeightTTMonthly, 0, dt);
                expandWeightTTCustom = Mathf.MoveTowards(expandWeightTTCustom, 0, dt);
                break;
            case eTimeTrialTab.Daily:
                expandWeightTTCalendar = Mathf.MoveTowards(expandWeightTTCalendar, 0, dt);
                expandWeightTTDaily = Mathf.MoveTowards(expandWeightTTDaily, 1, dt);
                expandWeightTTWeekly = Mathf.MoveTowards(expandWeightTTWeekly, 0, dt);
                expandWeightTTMonthly = Mathf.MoveTowards(expandWeightTTMonthly, 0, dt);
                expandWeightTTCustom = Mathf.MoveTowards(expandWeightTTCustom, 0, dt);
                break;
            case eTimeTrialTab.Weekly:
                expandWeightTTCalendar = Mathf.MoveTowards(expandWeightTTCalendar, 0, dt);
                expandWeightTTDaily = Mathf.MoveTowards(expandWeightTTDaily, 0, dt);
                expandWeightTTWeekly = Mathf.MoveTowards(expandWeightTTWeekly, 1, dt);
                expandWeightTTMonthly = Mathf.MoveTowards(expandWeightTTMonthly, 0, dt);
                expandWeightTTCustom = Mathf.MoveTowards(expandWeightTTCustom, 0, dt);
                break;
            case eTimeTrialTab.Monthly:
                expandWeightTTCalendar = Mathf.MoveTowards(expandWeightTTCalendar, 0, dt);
                expandWeightTTDaily = Mathf.MoveTowards(expandWeightTTDaily, 0, dt);
                expandWeightTTWeekly = Mathf.MoveTowards(expandWeightTTWeekly, 0, dt);
                expandWeightTTMonthly = Mathf.MoveTowards(expandWeightTTMonthly, 1, dt);
                expandWeightTTCustom = Mathf.MoveTowards(expandWeightTTCustom, 0, dt);
                break;
            case eTimeTrialTab.Custom:
                expandWeightTTCalendar = Mathf.MoveTowards(expandWeightTTCalendar, 0, dt);
                expandWeightTTDaily = Mathf.MoveTowards(expandWeightTTDaily, 0, dt);
                expandWeightTTWeekly = Mathf.MoveTowards(expandWeightTTWeekly, 0, dt);
                expandWeightTTMonthly = Mathf.MoveTowards(expandWeightTTMonthly, 0, dt);
                expandWeightTTCustom = Mathf.MoveTowards(expandWeightTTCustom, 1, dt);
                break;
        }

        // While open, the page weight runs up to 10 so even the furthest cells reach full size.
        // When closing, it is clamped to 1 first so the fade-out starts at once instead of first
        // counting down from 10.
        if (currentTabTT == eTimeTrialTab.Calendar) {
            calendarPageWeight = Mathf.MoveTowards(calendarPageWeight, 10f, dt);
        } else {
            calendarPageWeight = Mathf.Clamp01(calendarPageWeight);
            calendarPageWeight = Mathf.MoveTowards(calendarPageWeight, 0f, dt);
        }

        calendarPageWeightClamped = Mathf.Clamp01(calendarPageWeight);
        calendarNextBounce = Mathf.MoveTowards(calendarNextBounce, 0, dt);
        calendarPrevBounce = Mathf.MoveTowards(calendarPrevBounce, 0, dt);

        TimeSpan time = DateTime.Now.TimeOfDay;
        Calendar cal = CultureInfo.CurrentCulture.Calendar;
        DayOfWeek weekday = cal.GetDayOfWeek(DateTime.Now);
        int seed;
        int weekNumber;
        int monthNumber;

        // Today's daily, weekly and monthly seeds, used both for generation and for the completion
        // ticks.
        seed = GetDailySeed(DateTime.Now);
        weekNumber = GetWeeklySeed(DateTime.Now);
        monthNumber = GetMonthlySeed(DateTime.Now);

        float buttonHeight2 = buttonHeight * 0.3f;
        float offsetColumn = style.padding.left*1.3f;

        float xoff = campaignTabTransition.Evaluate(expandWeightTTCalendar) * 50f;
        GuiCalendar(ref calendarYear, ref calendarMonth, ref expandWeightTTCalendar);
        if (GUIMenuEntry(StringTable.Get("MENU_TIMETRIALCALENDAR"), ref y, 0, xoff) && !backObscure) {
            currentTabTT = eTimeTrialTab.Calendar;
        }
        GUI.Label(new Rect(xoff + style.padding.left, y-buttonHeight, Screen.width * 0.3f, buttonHeight), StringTable.Get("MENU_TIMETRIALCALENDARINFO"), greyStyle);

        xoff = campaignTabTransition.Evaluate(expandWeightTTDaily) * 50f;
        if (GUIMenuEntry(StringTable.Get("MENU_TIMETRIALDAILY"), ref y, 0, xoff) && !backObscure) {
            currentTabTT = eTimeTrialTab.Daily;
            // Picking a trial generates its island at once. Play then goes through ZoomIntoLevel
            // and BeginLevel, which keeps this island because selectedIsland is -1.
            isle.Generate(-1, seed, dailyDifficulty);
        }
        TimeSpan remaining = (TimeSpan.FromHours(24f) - DateTime.Now.TimeOfDay);
        GUI.Label(new Rect(xoff + offsetColumn+buttonHeight2, y - buttonHeight, Screen.width * 0.3f, buttonHeight), GetRemainingString(remaining), greyStyle);
        Texture tex = SaveLoad.savedGames[0].GetCompletionStatus(dailyDifficulty, seed) ? energyTexture : energyEmptyTexture;
        GUI.color = greyStyle.normal.textColor;
        GUI.DrawTexture(new Rect(xoff + style.padding.left, y - buttonHeight, buttonHeight2, buttonHeight2), tex);
        GUI.color = Color.white;

        xoff = campaignTabTransition.Evaluate(expandWeightTTWeekly) * 50f;
        // Time left in the week is (7 - weekday) days minus the time elapsed today. Wednesday (3)
        // at 18:00 gives 4 days - 18 h = 3 days 6 h, shown as 3 days.
        int endOfWeekOffset = 7 - (int)weekday;
        TimeSpan ts2 = new TimeSpan(time.Days + endOfWeekOffset, 0, 0, 0);

        if (GUIMenuEntry(StringTable.Get("MENU_TIMETRIALWEEKLY"), ref y, 0, xoff) && !backObscure) {
            currentTabTT = eTimeTrialTab.Weekly;
            isle.Generate(-1, weekNumber, weeklyDifficulty);
        }
        remaining = (ts2 - time);
        GUI.Label(new Rect(xoff + offsetColumn+buttonHeight2, y - buttonHeight, Screen.width * 0.3f, buttonHeight), GetRemainingString(remaining), greyStyle);
        tex = SaveLoad.savedGames[0].GetCompletionStatus(weeklyDifficulty, weekNumber) ? energyTexture : energyEmptyTexture;
        GUI.color = greyStyle.normal.textColor;
        GUI.DrawTexture(new Rect(xoff + style.padding.left, y - buttonHeight, buttonHeight2, buttonHeight2), tex);
        GUI.color = Color.white;

        xoff = campaignTabTransition.Evaluate(expandWeightTTMonthly) * 50f;
        // Today counts as a day left, so on the last day of the month the time until midnight is
        // shown.
        int daysLeftInMonth = cal.GetDaysInMonth(DateTime.Now.Year, DateTime.Now.Month) - cal.GetDayOfMonth(DateTime.Now) + 1;
        ts2 = new TimeSpan(time.Days + daysLeftInMonth, 0, 0, 0);

        if (GUIMenuEntry(StringTable.Get("MENU_TIMETRIALMONTHLY"), ref y, 0, xoff) && !backObscure) {
            currentTabTT = eTimeTrialTab.Monthly;
            isle.Generate(-1, monthNumber, monthlyDifficulty);
        }
        remaining = (ts2 - time);
        GUI.Label(new Rect(xoff + offsetColumn+buttonHeight2, y - buttonHeight, Screen.width * 0.3f, buttonHeight), GetRemainingString(remaining), greyStyle);
        tex = SaveLoad.savedGames[0].GetCompletionStatus(monthlyDifficulty, monthNumber) ? energyTexture : energyEmptyTexture;
        GUI.color = greyStyle.normal.textColor;
        GUI.DrawTexture(new Rect(xoff + style.padding.left, y - buttonHeight, buttonHeight2, buttonHeight2), tex);
        GUI.color = Color.white;

        if (GUIMenuEntry(StringTable.Get("OPTIONS_BACK"), ref y) && !backObscure) {
            SaveLoad.Save();
            Back();
        }

        // The Play button slides in with the summed trial weights: at 0 it sits at 1.25 × width,
        // off screen, and at 1 at 0.75 × width. It enters ZoomIntoLevel directly, without a fade.
        float schedTabWeight = expandWeightTTDaily + expandWeightTTWeekly + expandWeightTTMonthly;
        if (GUI.Button(new Rect(Screen.width * 0.75f + Screen.width * 0.5f * (1f - schedTabWeight), Screen.height - buttonHeight * 2 - 9f*t, Screen.width * 0.25f, buttonHeight * 1.5f), StringTable.Get("CAMP_PLAY"), styleRightAlign) && !backObscure) {
            SetState(eState.ZoomIntoLevel);
        }
    }

    private void GuiTimeTrialComplete() {
        if (campaign.IsInProgress()) {
            return;
        }

        // Looks up the best time stored for the island just played, by its difficulty and seed.
        float best = SaveLoad.GetBestTime(isle.GetLastDifficulty(), isle.GetLastSeed());
        string s2 = StringTable.Get("MENU_TIMETRIALBESTTIME") + TimeToString(best);
        float h = titleHeight * 2;
        float t = 1f - ((1f - Mathf.Min(1f, timeInState)) * (1f - Mathf.Min(1f, timeInState)));
        float y;

        y = (Screen.height - h) * 0.5f * t + h * 1.1f;
        GUI.Label(new Rect(0, y, titleWidth, titleHeight), s2, titleStyle);
    }

    public void SetTutorialComplete(TutorialMessage.eTip stage) {
        // Marks only the first tutorial with a matching tip.
        foreach(TutorialMessage t in tutorials) {
            if (t.tip == stage) {
                t.SetComplete();
                break;
            }
        }
    }

    public bool IsInTutorial() {
        // In the tutorial while the saved stage has not passed the last entry of the tutorials
        // array.
        return (GetCurrentSave().tutorialStage < tutorials.Length);
    }

    /// <summary>
    /// Draws the current tutorial hint during Gameplay and moves through the stages. An incomplete
    /// hint fades in at 1 per second. Once complete, it fades out and the saved stage advances when
    /// it reaches 0. The hint's alpha is also reduced by any visible message.
    /// </summary>
    public void GuiTutorial() {
        if (GetState() != eState.Gameplay) {
            return;
        }

        if (GetCurrentSave().tutorialStage >= tutorials.Length) {
            return;
        }

        if (tutorials[GetCurrentSave().tutorialStage].IsComplete()) {
            fadeTutorial -= Time.unscaledDeltaTime;
            if (fadeTutorial <= 0f) {
                ++GetCurrentSave().tutorialStage;
                fadeTutorial = 0f;
            }
        } else {
            fadeTutorial += Time.unscaledDeltaTime;
            if (fadeTutorial > 1f) {
                fadeTutorial = 1f;
            }
        }

        if (GetCurrentSave().tutorialStage >= tutorials.Length) {
            return;
        }

        float h = 192;
        GUI.DrawTextureWithTexCoords(new Rect(Screen.width - h*2, 0, h*2, h*2), mouseTexture, wholeUV);

        if (fadeTutorial <= 0f) {
            return;
        }

        TutorialMessage t = tutorials[GetCurrentSave().tutorialStage];
        string s = t.str;
        Color c = tutorialStyle.active.textColor;
        float sinWeight = 0f;
        // After 6 seconds the hint pulses once every 3 seconds. ct = (timer mod 3) - 2 is positive
        // only during the last second of each cycle, giving one sine wave that tints toward cyan
        // and shifts the text down by up to 9 pixels. At 8.25 s, ct = 0.25 and sin(π/2) = 1, the
        // peak.
        float ct = tutorialTimer > 6f ? (tutorialTimer % 3f) - 2f : 0f;
        if (ct > 0) {
            sinWeight = Mathf.Sin(ct * Mathf.PI * 2f);
        }
        c = Color.Lerp(c, Color.cyan, sinWeight);
        c.a *= fadeTutorial * (1f - messageFade);
        tutorialStyle.normal.textColor = c;

        // The stage index is cast to the tip enum. Stages not listed complete on their own after 5
        // seconds of tutorialTimer. The listed stages wait for their action to be reported as
        // complete.
        switch ((TutorialMessage.eTip)GetCurrentSave().tutorialStage) {
            default:
                // purely informative stage, progress anyway after a couple seconds
                if (tutorialTimer > 5f) {
                    t.SetComplete();
                    tutorialTimer = 0f;
                }
                break;
            case TutorialMessage.eTip.LMB:
            case TutorialMessage.eTip.RMB:
            case TutorialMessage.eTip.Upgrade123:
            case TutorialMessage.eTip.StackRocks:
            case TutorialMessage.eTip.AimAtSkull:
                // will circumvent the timer
                if (tutorials[GetCurrentSave().tutorialStage].IsComplete()) {
                    t.SetComplete();
                    tutorialTimer = 0f;
                }
                break;
        }

        // black box
        float y = Screen.height * 0.45f;
        // Dim strip behind the hint text, scaled by the hint's own fade.
        Color col = Color.white;
        col.a *= 0.3f * fadeTutorial;
        GUI.color = col;
        GUI.DrawTextureWithTexCoords(new Rect(0, y - 10, Screen.width, titleHeight + 20), softBgTexture, wholeUV);
        GUI.color = Color.white;
        GUI.Label(new Rect(0, y + sinWeight * 9, Screen.width, titleHeight), s, tutorialStyle);
    }

    private void GuiMessage() {
        // Drawn while the message fade is above 0, so it also shows while fading out. Either
        // option button closes it.
        if (messageFade > 0f) {
            float y = Screen.height * 0.2f;
            Color c = Color.white;
            c.a = messageFade;
            GUI.color = c;

            GUI.Label(new Rect(Screen.width * -0.1f, y, Screen.width * 1.2f, titleHeight * 5f), messageText, messageStyle);
            y += titleHeight * 5.5f;
            if (GUI.Button(new Rect(Screen.width * -0.1f, y, Screen.width * 1.2f, titleHeight * 1.2f), messageOption1, messageStyle)) {
                messageActive = false;
            }
            y += titleHeight * 1.2f;

            if (messageOption2 != null) {
                if (GUI.Button(new Rect(Screen.width * 0.6f*0.5f, y, Screen.width * 0.4f, titleHeight), messageOption2, messageStyle)) {
                    messageActive = false;
                }
                y += titleHeight * 1.2f;
            }
        }
    }

    private void GuiGameOver() {
        // The title drops from the top to the vertical centre with a one-second ease-out.
        float h = titleHeight * 2;
        float t1 = 1f - ((1f - Mathf.Min(1f, timeInState)) * (1f - Mathf.Min(1f, timeInState)));
        float y = (Screen.height - h) * 0.5f * t1;
        GUI.Label(new Rect(0, y, titleWidth, h), StringTable.Get("CAMP_GAMEOVER"), titleStyle);
    }

    private void GuiSuccess() {
        float h = titleHeight * 2;
        float t = 1f - ((1f - Mathf.Min(1f, timeInState)) * (1f - Mathf.Min(1f, timeInState)));
        float y = (Screen.height - h) * 0.5f * t;
        GUI.Label(new Rect(0, y, titleWidth, h), StringTable.Get("CAMP_WON"), titleStyle);
    }

    // positions are gui coordinate, with range [-1, 1]
    // on return, pos = screen position, scale = screen scale

    void ConvertPosToScreen_Map(ref Vector2 pos, ref float scale) {
        // Maps panel coordinates in [-1, 1] to screen space. The scale s eases from 0.1 to 0.45 of
        // screen height and the origin from the corner to the centre. The size factor is s / (0.45
        // h), so it is 1 when fully open: at 1080 high, collapsed s = 108 and sizes shrink to
        // 0.22.
        float t = campaignPanelTransition.Evaluate(expandWeightMap);
        float s = Mathf.Lerp(Screen.height * 0.1f, Screen.height * 0.45f, t);
        Vector2 o = Vector2.Lerp(mapCornerPos, mapCentrePos, t);

        pos = pos * s;
        pos = pos + o;
        scale = scale * (s / (Screen.height * 0.45f));
    }

    void ConvertPosToScreen_Journal(ref Vector2 pos, ref float scale) {
        // Same conversion as the map panel, but driven by the journal's weight and anchor points.
        float t = campaignPanelTransition.Evaluate(expandWeightLore);
        float s = Mathf.Lerp(Screen.height * 0.1f, Screen.height * 0.45f, t);
        Vector2 o = Vector2.Lerp(journalCornerPos, journalCentrePos, t);

        pos = pos * s;
        pos = pos + o;
        scale = scale * (s / (Screen.height * 0.45f));

    }

    void ConvertPosToScreen_Skill(ref Vector2 pos, ref float scale) {
        // Same conversion again, for the skill panel.
        float t = campaignPanelTransition.Evaluate(expandWeightSkill);
        float s = Mathf.Lerp(Screen.height * 0.1f, Screen.height * 0.45f, t);
        Vector2 o = Vector2.Lerp(skillCornerPos, skillCentrePos, t);

        pos = pos * s;
        pos = pos + o;
        scale = scale * (s / (Screen.height * 0.45f));
    }

    /// <summary>
    /// Draws one island icon with its links and returns true when an unlocked, activatable island
    /// is clicked. Locked, incomplete islands return false before any icon is drawn. Hover and
    /// clicks count only once the map is more than 0.9 expanded.
    /// </summary>
    private bool GUIMapIcon(int id) {
        bool ret = false;
        bool mouseOver = false;
        Island i = campaign.islandList[id];
        LevelStatus status = currentSave.levelState[id];
        float connectionWidth = Screen.height * 0.005f;
        float iconSize = Screen.height * 0.05f;
        Color colOld = GUI.color;
        Color col = Color.white;

        Vector2 pos;
        pos = i.coords;
        ConvertPosToScreen_Map(ref pos, ref iconSize);
        Rect rect = new Rect(pos.x - iconSize * 0.5f, pos.y - iconSize * 0.5f, iconSize, iconSize);
        if (expandWeightMap > 0.9f) {
            mouseOver = rect.Contains(Event.current.mousePosition);
        }
        float origSize = iconSize;
        if (!status.locked && !status.completed) {
            iconSize *= mouseOver ? 1.25f : 1.0f; // scaleOnMouseover
        }

        // link to neighbours
        if (status.completed || !status.locked) {
            // draw connections first under this one
            float p = 1f; // need to convert both points into screen space so we can calc angle properly
            // Links are drawn first, from the island's screen position, as a bar 0.8 of the
            // distance long rotated by atan2 toward each neighbour. Links from completed islands
            // are solid and links from open islands faint. p is a throwaway scale argument.
            Vector2 pos1;
            pos1 = i.coords;
            ConvertPosToScreen_Map(ref pos1, ref connectionWidth);

            for (int j = 0; j < i.connections.Length; ++j) {
                if (i.connections[j] >= 0) {
                    Island other = campaign.islandList[i.connections[j]];
                    Vector2 pos2;
                    pos2 = other.coords;
                    ConvertPosToScreen_Map(ref pos2, ref p);

                    Vector2 delta = i.coords;
                    ConvertPosToScreen_Map(ref delta, ref p);

                    delta = pos2 - delta;

                    float size = delta.magnitude * 0.8f;

                    float angle = Mathf.Rad2Deg * Mathf.Atan2(delta.y, delta.x);

                    if (status.completed) {
                        col.a = 1f;
                    } else {
                        col.a = 0.2f;
                    }

                    GUI.color = col;

                    Rect r = new Rect(pos1.x - connectionWidth * 0.5f, pos1.y - connectionWidth * 0.5f, size, connectionWidth);
                    GUIUtility.RotateAroundPivot(angle, pos1);
                    GUI.DrawTextureWithTexCoords(r, islandLinkTexture, wholeUV);
                    GUIUtility.RotateAroundPivot(-angle, pos1);
                }
            }

            GUI.color = Color.grey;
            float deltaSizeD = iconSize * 0.3f;
            Vector2 posD = i.coords;
            ConvertPosToScreen_Map(ref posD, ref deltaSizeD);
            Rect rectD = new Rect(posD.x - deltaSizeD * 0.5f, posD.y - deltaSizeD * 0.5f, deltaSizeD, deltaSizeD);
            GUI.DrawTextureWithTexCoords(rectD, energyTexture, wholeUV);
        }

        // Completed islands use the normal icon and glow while an obelisk remains. Open islands
        // pulse at alpha 0.5 ± 0.25, with a phase offset by their x position so neighbours pulse
        // out of step.
        Texture t = islandTextureEnemy;

        if (status.completed) {
            t = islandTexture;
            if (IsObeliskPresent(id)) {
                col = obeliskGlow;
                float culmWeight = Mathf.Sin((Time.timeSinceLevelLoad + i.coords.x) * 5f);
                col.a = 0.5f + culmWeight * 0.25f;
            } else {
                col = Color.white;
            }
        } else {
            if (status.locked) {
                col = Color.gray;
                return false;
            } else {
                if (IsObeliskPresent(id)) {
                    col = obeliskGlow;
                }

                float culmWeight = Mathf.Sin((Time.timeSinceLevelLoad + i.coords.x) * 5f);
                col.a = 0.5f + culmWeight * 0.25f;

                // A boss island is ringed by totalLoreCount - 1 orbiting pips, filled for each
                // lore piece found. The ring widens with the hover size only once enough lore is
                // held, and the island can be started only at that count.
                if (i.boss) {

                    GUI.color = obeliskGlow;
                    float culmRadius = (currentSave.loreCount >= currentSave.totalLoreCount - 1 ? iconSize : origSize) * 0.8f;
                    float radius = culmRadius * 0.35f;
                    for (int k = 0; k < currentSave.totalLoreCount - 1; ++k) {
                        float angle = k * Mathf.PI * 2f / (currentSave.totalLoreCount - 1);
                        angle += Time.timeSinceLevelLoad * 0.4f;
                        Vector2 pipPos = new Vector2(pos.x + culmRadius * Mathf.Sin(angle), pos.y + culmRadius * Mathf.Cos(angle));
                        Rect rC = new Rect(pipPos.x - radius * 0.5f, pipPos.y - radius * 0.5f, radius, radius);
                        GUI.DrawTextureWithTexCoords(rC, (k < currentSave.loreCount) ? energyTexture : energyEmptyTexture, wholeUV);
                    }
                }
            }
        }

        GUI.color = col;
        Rect rr = new Rect(pos.x - iconSize * 0.5f, pos.y - iconSize * 0.5f, iconSize, iconSize);
        if (GUI.Button(rr, t, campaign.iconStyle) && expandWeightMap > 0.9f) {
            bool activatable = true;
            if (i.boss) {
                if (currentSave.loreCount < currentSave.totalLoreCount - 1) {
                    activatable = false;
                }
            }

            if (!status.locked && activatable) {
                PlaySFX(ref sfxAccept, transform.position);
                ret = true;
            }
        }

        // Hover tooltip: the final-level text for the boss, otherwise a note when an obelisk is
        // still there.
        if (mouseOver) {
            if (i.boss) {
                GuiTooltip(StringTable.Get("FINAL_LEVEL"));
            } else if (IsObeliskPresent(id)) {
                GuiTooltip(StringTable.Get("OBELISK_HERE"));
            }
        }

        GUI.color = colOld;
        return ret;
    }


    /// <summary>
    /// Draws the campaign hub: title, energy bar, three tall tab entries, Options and Exit, then
    /// the journal, map and skill panels on top. Choosing a tab in pad mode moves focus into the
    /// panel column, and Exit clears the in-progress flag before returning to Title.
    /// </summary>
    private void GuiCampaign() {
        bool backObscure = false;
        float tabHeight = Screen.height * 0.2f;
        float t = 1f - ((1f - Mathf.Min(1f, timeInState)) * (1f - Mathf.Min(1f, timeInState)));

        if (menuState == eState.ZoomIntoLevel) {
            t = 1f - (3*(timeInState*timeInState));
            backObscure = true;
        }

        float y = (Screen.height - titleHeight)*0.1f;

        // The title sits higher when the energy bar is at the bottom, and slides with the same
        // ease as the other menus.
        if (!GetCurrentSave().energyBarTop) {
            y = (Screen.height - titleHeight) * 0.02f;

        }
        y *= t;

        GUI.Label(new Rect(0, y, titleWidth, titleHeight), StringTable.Get("MENU_CAMPAIGN"), titleStyle);
        y += titleHeight + buttonHeight * 0.4f;

        GuiEnergy(GetCurrentSave().energy);

        float xoff = 50f;
        // Each panel's collapsed anchor follows the centre of its tab, read before GUIMenuEntry
        // advances y.
        mapCornerPos.y = y + tabHeight * 0.5f;
        if (GUIMenuEntry(StringTable.Get("MENU_MAP"), ref y, tabHeight, campaignTabTransition.Evaluate(expandWeightMap) * xoff) && !backObscure) {
            currentTab = eCampaignTab.Map;
            selectedIsland = -1;
            if (menuModePad) {
                menuModeInputFocus = 1;
            }
        }
        skillCornerPos.y = y + tabHeight * 0.5f;
        if (GUIMenuEntry(StringTable.Get("MENU_EXP"), ref y, tabHeight, campaignTabTransition.Evaluate(expandWeightSkill) * xoff) && !backObscure) {
            currentTab = eCampaignTab.Skills;
            selectedIsland = -1;
            if (menuModePad) {
                menuModeInputFocus = 1;
            }
        }
        journalCornerPos.y = y + tabHeight * 0.5f;
        if (GUIMenuEntry(StringTable.Get("MENU_JOURNAL"), ref y, tabHeight, campaignTabTransition.Evaluate(expandWeightLore) * xoff) && !backObscure) {
            currentTab = eCampaignTab.Lore;
            selectedIsland = -1;
            if (menuModePad) {
                menuModeInputFocus = 1;
            }
        }
        if (GUIMenuEntry(StringTable.Get("MENU_OPTIONS"), ref y) && !backObscure) {
            QueueState(eState.Options);
        }
        if (GUIMenuEntry(StringTable.Get("MENU_EXIT"), ref y) && !backObscure) {
            SaveLoad.Save();
            campaign.SetInProgress(false);
            QueueState(eState.Title, -1);
        }

        GuiLore();
        GuiMap();
        GuiSkill();
    }
    void GuiLore() {
        // positions
        float size = Screen.height * 0.4f;
        // The journal panel, a scrolling list of found story fragments. The first conversion only
        // scales the panel size; centre is then reset and converted again with the entry height,
        // so both values end up converted.
        Vector2 centre = Vector2.zero;
        Color colOld = GUI.color;
        Color col;
        float entryHeight = buttonHeight * 2.8f;

        // input
        if (expandWeightLore > 0.75f) {
            // When more than three quarters open, the panel accepts focus, and with focus here pad
            // up and down move the scroll target by a quarter of the screen height.
            menuModeInputWidth = 2;
            if (menuModeInputFocus > 0 && menuInputBlockTimer <= 0) {
                if (rewPlayer.GetAxis("Menu up button") > 0f) {
                    scrollOffsetTgt += Screen.height*0.25f;
                    menuInputBlockTimer = 0.3f;
                } else if (rewPlayer.GetAxis("Menu down button") < 0f) {
                    scrollOffsetTgt -= Screen.height * 0.25f;
                    menuInputBlockTimer = 0.3f;
                }
            }
        }


        // convert positions & offset
        ConvertPosToScreen_Journal(ref centre, ref size);
        centre = Vector2.zero;
        ConvertPosToScreen_Journal(ref centre, ref entryHeight);
        float subEntryHeight = entryHeight * 0.8f;

        // panel back box
        GUI.color = softBG;
        GUI.DrawTextureWithTexCoords(new Rect(centre.x - size, centre.y - size, size * 2, size * 2), softBgTexture, wholeUV);
        GUI.color = softKnot;
        GUI.DrawTextureWithTexCoords(new Rect(centre.x - size, centre.y - size, size * 2, size * 2), knotTextureSquare, wholeUV);

        // clipped list entries
        float overflow = centre.y - size - loreOffset * Screen.height;
        // List entries start at the panel's top edge, shifted by loreOffset and the current
        // scroll.
        float clawX = centre.x + size * 1.1f;
        float y = overflow + scrollOffset;
        float clipLeft = centre.x - size;
        float gustWeight = (expandWeightLore - 0.5f) * 2f;

        for (int j = 0; j < currentSave.totalLoreCount; ++j) {
            int t = currentSave.storyfragments[currentSave.storyid, j];
            // Slot values 0 and 99 are skipped. A positive value adds the _PP sub-line and a
            // negative value the _NN sub-line. Each row fades with its distance from the panel
            // centre through loreFadeoff.
            if (t != 0 && t != 99) {
                string str = SaveGame.GetLoreId(currentSave.storyid, j, -1);
                float alpha = 1f - Mathf.Abs((y - centre.y) / size);
                alpha = loreFadeoff.Evaluate(alpha);

                col = softBG;
                col.a *= alpha;
                GUI.color = col;
                GUI.DrawTextureWithTexCoords(new Rect(clipLeft, y, size * 2, entryHeight), tooltipBgTexture, wholeUV);

                // gustWeight = (weight - 0.5) × 2, so text and arrows show only past half
                // expansion and are fully visible when the panel is open.
                if (gustWeight > 0) {
                    GUI.color = new Color(1, 1, 1, alpha * gustWeight);
                    GUI.Button(new Rect(clipLeft, y, size * 2, entryHeight), StringTable.Get(str), loreStyle);
                }

                y += entryHeight;
                string key = str + ((t > 0) ? "_PP" : "_NN");
                alpha = 1f - Mathf.Abs((y - centre.y) / size);
                alpha = loreFadeoff.Evaluate(alpha);
                col = softKnot;
                col.a *= alpha;
                GUI.color = col;
                GUI.DrawTextureWithTexCoords(new Rect(clipLeft, y, size * 2, subEntryHeight), tooltipBgTexture, wholeUV);

                if (gustWeight > 0) {
                    GUI.color = new Color(1, 1, 1, alpha * gustWeight);
                    GUI.Button(new Rect(clipLeft, y, size * 2, entryHeight), StringTable.Get(key), loreSubStyle);
                }

                y += subEntryHeight;
            }
        }

        // claws & arrows to scroll between entries
        if (gustWeight > 0) {
            // The claws appear only while focus is in the panel. They bounce over one second after
            // focus arrives.
            float arrowSize = size * 0.1f;
            if (menuModeInputFocus > 0) {
                float bounce = Mathf.Clamp(menuModeInputFocusTime, 0f, 1f);
                GUI.color = new Color(1, 1, 1, (1 - (1 - bounce)*(1 - bounce)) * 0.8f);
                bounce = loreScrollBounce.Evaluate(bounce);
                bounce *= arrowSize * 3f;
                GUI.DrawTextureWithTexCoords(new Rect(clawX - arrowSize * 0.5f, overflow + arrowSize * 1.1f + bounce, arrowSize * 3f, arrowSize * 6f), verticalClaw, wholeUVupsidedown);
                GUI.DrawTextureWithTexCoords(new Rect(clawX - arrowSize * 0.5f, overflow + size*2f - arrowSize * 5.1f - bounce, arrowSize * 3f, arrowSize * 6f), verticalClaw, wholeUV);
            }

            GUI.color = new Color(1, 1, 1, gustWeight);
            // Each arrow grows with the scroll still pending in its direction, in quarter-screen
            // units: a target half a screen above the current scroll makes the up arrow 1 + 0.5 /
            // 0.25 = 3 times larger.
            float gustRatioUp = 1f + Mathf.Max(0f, scrollOffsetTgt - scrollOffset) / (Screen.height * 0.25f);
            float gustRatioDown = 1f + Mathf.Max(0f, scrollOffset - scrollOffsetTgt) / (Screen.height * 0.25f);
            Vector2 arrowCentre = new Vector2(clawX + arrowSize, overflow + arrowSize);
            if (GUI.Button(new Rect(arrowCentre.x - arrowSize * gustRatioUp, arrowCentre.y - arrowSize * gustRatioUp, arrowSize * 2 * gustRatioUp, arrowSize * 2 * gustRatioUp), energyIconTexture, creditsStyle)) {
                scrollOffsetTgt += Screen.height * 0.25f;
            }

            // down arrow
            arrowCentre = new Vector2(clawX + arrowSize, overflow + size * 2 + arrowSize);
            GUIUtility.RotateAroundPivot(180f, arrowCentre);
            if (GUI.Button(new Rect(arrowCentre.x - arrowSize * gustRatioDown, arrowCentre.y - arrowSize * gustRatioDown, arrowSize * 2 * gustRatioDown, arrowSize * 2 * gustRatioDown), energyIconTexture, creditsStyle)) {
                scrollOffsetTgt -= Screen.height * 0.25f;
            }
            GUIUtility.RotateAroundPivot(-180f, arrowCentre);
        }

        // smooth scrolling
        if (gustWeight > 0.9f) {
            // Scrolling settles only once the panel is nearly open. A positive target is pulled
            // back at 95% per second and capped at a quarter screen. When the list end falls below
            // the limit, the target is pushed back the other way. The offset then follows at half
            // a screen height per second.
            scrollOffsetTgt += Input.mouseScrollDelta.y * 10f * GetCurrentSave().sensitivity;
            if (scrollOffsetTgt > 0) {
                scrollOffsetTgt -= scrollOffsetTgt * 0.95f * Time.deltaTime;
                if (scrollOffsetTgt > Screen.height * 0.25f) {
                    scrollOffsetTgt = Screen.height * 0.25f;
                }
            }

            float lowest = scrollOffsetTgt + y + size;
            if (lowest < 0) {
                scrollOffsetTgt -= lowest * 0.95f * Time.deltaTime;
            }

            scrollOffset = Mathf.MoveTowards(scrollOffset, scrollOffsetTgt, Screen.height * 0.5f * Time.deltaTime);
        }

        GUI.color = colOld;
    }
    void GuiMap() {
        bool backObscure = false;
        if (menuState == eState.ZoomIntoLevel) {
            backObscure = true;
        }

        if (expandWeightMap > 0.75f) {
            menuModeInputWidth = 2;
        }

        // background
        float size = Screen.height;
        // The map panel. Each unlocked island gets a soft background patch, and the selected
        // island sends out a pulse: the fractional part of 1.1 × time, squared, grows to 0.2 of
        // screen height while fading, repeating about every 0.91 s.
        Color colOld = GUI.color;
        Color col = Color.white;
        col.a = 0.5f;
        GUI.color = col;
        Vector2 centre = Vector2.zero;
        for (int i = 0; i < campaign.islandList.Length; ++i) {
            centre = campaign.islandList[i].coords;
            if (!menu.currentSave.levelState[i].locked) {
                float size2 = size * 0.1f;
                ConvertPosToScreen_Map(ref centre, ref size2);
                Rect r2 = new Rect(centre.x - size2 * 0.5f, centre.y - size2 * 0.5f, size2, size2);
                GUI.DrawTextureWithTexCoords(r2, softBgTexture, wholeUV);
            }

            if (i == selectedIsland) {
                float time2 = timeInState * 1.1f - (int)(timeInState * 1.1f);
                time2 *= time2;
                float pulseSize = Screen.height * 0.2f * time2;
                Rect r3 = new Rect(centre.x - pulseSize * 0.5f, centre.y - pulseSize * 0.5f, pulseSize, pulseSize);
                GUI.color = new Color(1f, 1f, 1f, 1f - time2);
                GUI.DrawTextureWithTexCoords(r3, energyEmptyTexture, wholeUV);
                GUI.color = col;
            }
        }

        centre = Vector2.zero;
        ConvertPosToScreen_Map(ref centre, ref size);

        GUI.color = col;
        GUI.DrawTextureWithTexCoords(new Rect(centre.x - size * 0.5f, centre.y - size * 0.5f, size, size), softBgTexture, wholeUV);
        GUI.color = new Color(0, 0, 0, 0.15f);
        GUI.DrawTextureWithTexCoords(new Rect(centre.x - size * 0.4f, centre.y - size * 0.4f, size * 0.8f, size * 0.8f), knotTexture, wholeUV);

        // The demo counter fades in past half expansion and shows 3 minus the completed islands.
        float a = Mathf.Max(0, (expandWeightMap - 0.5f) * 2f);
        if (a > 0f) {
            int islandsLeft = 3 - GetCurrentSave().GetNumCompletedIslands();
            centre = Vector2.up * (-0.2f);
            float kt = Screen.height * 0.7f;
            ConvertPosToScreen_Map(ref centre, ref kt);
            GUI.color = new Color(1, 1, 1, a);
            GUI.Label(new Rect(centre.x - kt, centre.y - kt * 0.2f, kt * 2, kt * 0.3f), StringTable.Get("DEMO_DEMO") + "\n" + StringTable.Get("DEMO_ISLANDS") + islandsLeft, messageStyle);
        }

        GUI.color = colOld;

        // links and islands
        int prevIsland = selectedIsland;
        // A click on an island selects it, and the island is regenerated for preview only when the
        // selection changes.
        int hoverIsland = -1;
        for (int i = 0; i < campaign.islandList.Length; ++i) {
            if (GUIMapIcon(i)) {
                hoverIsland = i;
            }
        }

        // The play panel fades at 1 per second toward shown when an island is selected, and toward
        // hidden otherwise or during the zoom.
        float desiredWeight = (selectedIsland < 0 || menuState == eState.ZoomIntoLevel) ? 0f : 1f;
        selectedIslandFade = Mathf.MoveTowards(selectedIslandFade, desiredWeight, Time.deltaTime);

        if (selectedIsland >= 0) {
            selectedIslandCached = selectedIsland;
        }

        if (selectedIslandFade > 0) {
            LevelStatus ls = currentSave.levelState[selectedIslandCached];
            float selectedIslandFade2 = 1f - ((1f - selectedIslandFade) * (1f - selectedIslandFade));
            // The button slides in from the right edge as both the map weight and the eased
            // selection fade rise.
            centre.x = Screen.width * (0.75f + 0.25f * (1f - expandWeightMap * selectedIslandFade2));
            centre.y = Screen.height - buttonHeight * 1.9f;

            if (!ls.locked) {
                if (GUI.Button(new Rect(centre.x, centre.y, Screen.width * 0.25f, buttonHeight * 1.5f), ls.completed ? StringTable.Get("CAMP_REPLAY") : StringTable.Get("CAMP_PLAY"), styleRightAlign) && !backObscure) {
                    PlaySFX(ref sfxAccept, transform.position);
                    SetState(eState.ZoomIntoLevel);
                }

                // Cheat buttons stack upward from the Play button. The island's environment name
                // is shown near the top.
                if (cheats_enabled) {
                    if (!ls.completed) {
                        centre.y -= buttonHeight * 1.1f;
                        if (GUI.Button(new Rect(centre.x, centre.y, Screen.width * 0.25f, buttonHeight), "_unlock", styleRightAlign)) {
                            campaign.Complete(selectedIsland, currentSave);
                            campaign.UnlockLinked(selectedIsland, currentSave);
                            selectedIsland = -1;
                        }

                        centre.y -= buttonHeight * 1.1f;
                        if (GUI.Button(new Rect(centre.x, centre.y, Screen.width * 0.25f, buttonHeight), "_unlock_all", styleRightAlign)) {
                            for (int l = 0; l < campaign.islandList.Length; ++l) {
                                campaign.UnlockLinked(l, currentSave);
                            }
                            selectedIsland = -1;
                        }

                        centre.y -= buttonHeight * 1.1f;
                        if (selectedIsland >= 0 && campaign.islandList[selectedIsland].obelisk >= 0) {

                            if (GUI.Button(new Rect(centre.x, centre.y, Screen.width * 0.25f, buttonHeight), "_unlock_memory_+", styleRightAlign)) {
                                GetCurrentSave().FindLore(selectedIsland, 0);
                            }
                            centre.y -= buttonHeight * 1.1f;
                            if (GUI.Button(new Rect(centre.x, centre.y, Screen.width * 0.25f, buttonHeight), "_unlock_memory_-", styleRightAlign)) {
                                GetCurrentSave().FindLore(selectedIsland, 1);
                            }
                            centre.y -= buttonHeight * 1.1f;
                        }
                    }

                    centre.y = Screen.height * 0.1f;
                    GUI.Label(new Rect(centre.x, centre.y, Screen.width * 0.25f, buttonHeight), isle.GetEnvironmentData().name, styleRightAlign);
                }
            }
        }

        if (hoverIsland >= 0 && !backObscure) {
            selectedIsland = hoverIsland;
            if (selectedIsland != prevIsland) {
                isle.Generate(campaign.islandList[selectedIsland]);
            }
        }

        // A full-screen invisible button drawn after everything else; a click that reaches it
        // clears the selection.
        if (!backObscure && GUI.Button(new Rect(0f, 0f, Screen.width, Screen.height), string.Empty, campaign.iconStyle)) {
            selectedIsland = -1;
        }
    }

    /// <summary>
    /// Draws one skill pip on a dark backing and returns 0 when idle, 1 when hovered, or 2 when the
    /// left mouse button went down on it this frame. Hover counts only when the skill panel is more
    /// than 0.9 open.
    /// </summary>
    int GuiSkillPip(ref Vector2 pos, float pipRadius, bool bought, Skill skill, Skill prevSkill, float angle = 0f) {
        int state = 0;
        Vector2 pos2 = pos;
        Color colOld = GUI.color;

        ConvertPosToScreen_Skill(ref pos2, ref pipRadius);

        // box below to make it readable
        float scale = 2f;
        GUI.color = new Color(0f, 0f, 0f, 0.4f);
        GUI.DrawTextureWithTexCoords(new Rect(pos2.x - pipRadius * scale, pos2.y - pipRadius * scale, pipRadius * 2f*scale, pipRadius * 2f*scale), softBgTexture, wholeUV);

        Rect r = new Rect(pos2.x - pipRadius, pos2.y - pipRadius, pipRadius * 2, pipRadius * 2);
        if (expandWeightSkill > 0.9f && r.Contains(Event.current.mousePosition)) {
            state = 1;
            if (Input.GetMouseButtonDown(0)) {
                state = 2;
            }
        }

        if (state > 0) {
            GUI.color = style.hover.textColor;
        } else {
            GUI.color = Color.white;
        }

        // An unbought pip is drawn at half opacity when the tier before it is not owned or energy
        // is below cost + 5, the same reserve Buy enforces.
        if (!bought) {
            if (!Purchased(ref prevSkill) || GetCurrentSave().energy < skill.cost + 5f) {
                Color newColor = GUI.color; // cant buy yet, half transparent
                newColor.a = 0.5f;
                GUI.color = newColor;
            }
        }

        // Tiers with a cost show full or empty energy. Free entries, such as the branch ends, show
        // the capacity or generic icon.
        Texture t = null;
        if (skill.cost > 0) {
            t = bought ? energyTexture : energyEmptyTexture;
        } else {
            if (skill.type == eSkill.Capacity) {
                t = energyCapacityTexture;
            } else {
                t = energyIconTexture;
            }
        }

        GUIUtility.RotateAroundPivot(angle, pos2);
        GUI.DrawTextureWithTexCoords(r, t, wholeUV);
        GUIUtility.RotateAroundPivot(-angle, pos2);

        GUI.color = colOld;

        return state;
    }

    void GuiTooltip(string s) {
        Color colOld = GUI.color;
        // Input.mousePosition has its origin at the bottom, so y is flipped to GUI space. x is
        // capped at 0.75 of the width so the quarter-width box stays on screen.
        Rect r = new Rect(Mathf.Min(Input.mousePosition.x + 10, Screen.width * 0.75f), Screen.height - Input.mousePosition.y + 20, Screen.width * 0.25f, buttonHeight);
        GUI.color = new Color(0f, 0f, 0f, 0.9f);
        GUI.DrawTextureWithTexCoords(r, tooltipBgTexture, wholeUV);
        r.x += buttonHeight * 0.2f;
        GUI.color = Color.white;
        GUI.Button(r, s, tooltipStyle);
        GUI.color = colOld;
    }

    bool Buy(ref Skill skill) {
        // A purchase must leave 5 energy, measured after truncating energy to an int: with 12
        // energy a cost of 7 passes (7 ≤ 7) and 8 fails. The stat is then set to the tier's value,
        // not increased by it.
        if (skill.cost > (int)GetCurrentSave().energy - 5) {
            FlashEnergy(Color.red);
            PlaySFX(ref sfxPurchaseFail, transform.position);

            return false;
        }

        FlashEnergy(Color.cyan);
        PlaySFX(ref sfxPurchase, transform.position);

        GetCurrentSave().energy -= skill.cost;
        switch (skill.type) {
            case eSkill.Feed:
                GetCurrentSave().stats.feedSpeed = skill.value;
                break;

            case eSkill.Drain:
                GetCurrentSave().stats.drainSpeed = skill.value;
                break;

            case eSkill.Capacity:
                GetCurrentSave().stats.maxEnergy = skill.value;
                break;
        }
        return true;
    }

    /// <summary>
    /// A refund returns the cost as energy, so it is refused when the energy would exceed the
    /// capacity left after the sale. With max 20 and energy 15, a skill costing 6 cannot be sold;
    /// selling a capacity tier measures against the previous tier's capacity.
    /// </summary>
    bool Sell(ref Skill skill, ref Skill prevSkill) {
        // Capacity refunds are checked against the previous tier's capacity, because selling
        // lowers maxEnergy to that value.
        float capacity = skill.type == eSkill.Capacity ? prevSkill.value : GetCurrentSave().stats.maxEnergy;
        if (capacity - GetCurrentSave().energy < skill.cost) {
            FlashEnergy(Color.white);
            PlaySFX(ref sfxPurchaseFail, transform.position);

            return false;
        }

        FlashEnergy(Color.cyan);
        PlaySFX(ref sfxPurchaseRefund, transform.position);

        // The stat drops back to the previous tier's value.
        GetCurrentSave().energy += skill.cost;
        switch (skill.type) {
            case eSkill.Feed:
                GetCurrentSave().stats.feedSpeed = prevSkill.value;
                break;

            case eSkill.Drain:
                GetCurrentSave().stats.drainSpeed = prevSkill.value;
                break;

            case eSkill.Capacity:
                GetCurrentSave().stats.maxEnergy = prevSkill.value;
                break;
        }
        return true;
    }

    bool Purchased(ref Skill skill) {
        // A tier counts as bought when the stat is at or above its value, so owning a higher tier
        // implies the lower ones. A type not listed counts as not bought.
        switch (skill.type) {
            case eSkill.Feed:
                return GetCurrentSave().stats.feedSpeed >= skill.value;

            case eSkill.Drain:
                return GetCurrentSave().stats.drainSpeed >= skill.value;

            case eSkill.Capacity:
                return GetCurrentSave().stats.maxEnergy >= skill.value;
        }

        return false;
    }

    private void GuiSkillUpgrade(Vector2 pos, ref Skill skill) {

        // True when this tier is not yet owned; the label then shows the cost, otherwise the
        // reclaim text.
        bool canAfford = !Purchased(ref skill);
        string s2 = canAfford ? StringTable.Get("EXP_COST") : StringTable.Get("EXP_RECLAIM");

        // One dot per cost point, with a space after each group of five; a cost of 7 shows five
        // dots, a space, then two dots.
        for (int i = 0; i < skill.cost; ++i) {
            s2 += "●";
            if (((i + 1) % 5) == 0) {
                s2 += " ";
            }
        }

        // biased for reading LTR
        if (pos.x > Screen.width * 0.6f) {
            pos.x = Screen.width * 0.6f;
        }

        string s;
        // Capacity shows its raw value; other skills show value × 100 as a percentage.
        if (skill.type == eSkill.Capacity) {
            s = StringTable.Get(skill.name) + skill.value;
        } else {
            s = StringTable.Get(skill.name) + skill.value * 100 + "%";
        }

        Color colOld = GUI.color;
        GUI.color = new Color(0f, 0f, 0f, 1f);
        GUI.DrawTextureWithTexCoords(new Rect(pos.x - 5, pos.y - 5, Screen.width * 0.25f, buttonHeight * 3), tooltipBgTexture, wholeUV);
        GUI.color = Color.white;
        GUI.Button(new Rect(pos.x, pos.y, Screen.width * 0.4f, buttonHeight), s, tooltipStyle);
        GUI.Button(new Rect(pos.x, pos.y+buttonHeight, Screen.width * 0.4f, buttonHeight), s2, tooltipStyle);
        GUI.color = colOld;
    }

    /// <summary>
    /// Draws the three-branch skill tree. Branches start 120° apart, and each step bends by
    /// skillCurvature degrees, placed at 0.15 × (i + 1) from the hub. With curvature 10 and
    /// rotation 0, branch 1 step 2 sits at 140°. Steps 0 to 4 are the buyable tiers skills[1..5],
    /// and step 5 is a larger end marker with a stats tooltip.
    /// </summary>
    private void GuiSkill() {
        float size = Screen.height * 0.45f;
        Vector2 pos = Vector2.zero;
        Color colOld = GUI.color;

        // input
        if (expandWeightSkill > 0.75f) {
            menuModeInputWidth = 2;
        }

        // display milkyway around skill tree
        ConvertPosToScreen_Skill(ref pos, ref size);
        GUI.color = new Color(0f, 0f, 0f, 0.4f);
        GUI.DrawTextureWithTexCoords(new Rect(pos.x - size, pos.y - size, size * 2, size * 2), softBgTexture, wholeUV);
        GUI.color = new Color(0f, 0f, 0f, 0.15f);
        GUI.DrawTextureWithTexCoords(new Rect(pos.x - size, pos.y - size, size * 2, size * 2), knotTextureTriangle, wholeUV);

        GUI.color = colOld;

        float size2 = Screen.height * 0.03f;
        Skill currentSkill = null;
        Vector2 dir1;
        Vector2 dir2 = Vector2.zero;
        dir2.y += 0.17f;
        Vector2 skillPosition = Vector2.zero;

        // middle
        {
            Vector2 pos2 = dir2;
            float size3 = size2;
            ConvertPosToScreen_Skill(ref pos2, ref size3);
            GUI.DrawTextureWithTexCoords(new Rect(pos2.x - size3, pos2.y - size3, size3 * 2f, size3 * 2f), islandTexture, wholeUV);
        }

        if (cheats_enabled && Input.GetKeyDown(KeyCode.Space)) {
            currentSave.stats.feedSpeed = 2f;
            currentSave.stats.drainSpeed = 3f;
            currentSave.stats.maxEnergy = 50f;
        }

        for (int tr = 0; tr < 3; ++tr) {
            for (int i = 0; i < 6; ++i) {
                float angle = ((tr * 120f) + i * skillCurvature + skillRotation) * Mathf.Deg2Rad;
                skillPosition.x = Mathf.Sin(angle);
                skillPosition.y = Mathf.Cos(angle);
                dir1 = dir2 + skillPosition * 0.15f * (i + 1);

                if (i < 5) {
                    // Only the end of each branch can change. A tier can be bought only when the
                    // one before it is owned and it is not, and sold only when it is owned and the
                    // next is not. The base tier counts as owned, and there is no tier after the
                    // fifth.
                    bool bought0 = (i == 0) ? true : Purchased(ref campaign.skillTree[tr].skills[i]);
                    bool bought1 = Purchased(ref campaign.skillTree[tr].skills[i + 1]);
                    bool bought2 = (i == 4) ? false : Purchased(ref campaign.skillTree[tr].skills[i + 2]);

                    int state = GuiSkillPip(ref dir1, size2, bought1, campaign.skillTree[tr].skills[i + 1], campaign.skillTree[tr].skills[i]);

                    if (state > 0) {
                        currentSkill = campaign.skillTree[tr].skills[i + 1];
                        // Clicks are ignored while the energy bar is still shaking from the last
                        // flash, which stops one held click from buying several tiers.
                        if (state > 1 && energyJitter <= 0f) {
                            if (bought0 && !bought1) {
                                // buy
                                Buy(ref currentSkill);
                            } else if (bought1 && !bought2) {
                                // sell
                                Sell(ref currentSkill, ref campaign.skillTree[tr].skills[i]);
                            } else {
                                FlashEnergy(Color.white);
                                PlaySFX(ref sfxPurchaseFail, transform.position);
                            }
                        }
                    }
                } else {
                    int state = 0;


                    switch (tr) {
                        case 0: {
                            state = GuiSkillPip(ref dir1, size2 * 2f, true, campaign.skillTree[tr].skills[0], null, 180f);
                            if (state > 0) {
                                GuiTooltip(StringTable.Get("EXP_ABSORB_RATE") + currentSave.stats.drainSpeed * 100f + "%");
                            }
                            break;
                        }

                        case 1: {
                            state = GuiSkillPip(ref dir1, size2 * 2f, true, campaign.skillTree[tr].skills[0], null, 0f);
                            if (state > 0) {
                                GuiTooltip(StringTable.Get("EXP_CAPACITY") + currentSave.stats.maxEnergy);
                            }
                            break;
                        }

                        case 2: {
                            state = GuiSkillPip(ref dir1, size2*2f, true, campaign.skillTree[tr].skills[0], null, 0f);
                            if (state > 0) {
                                GuiTooltip(StringTable.Get("EXP_PROJECT_RATE") + currentSave.stats.feedSpeed * 100f + "%");
                            }
                            break;
                        }
                    }
                }
            }
        }

        // The hovered tier's details are drawn last, just below and right of the cursor.
        if (currentSkill != null) {
            Vector2 bottomRight = Event.current.mousePosition;
            bottomRight.x += 5f;
            bottomRight.y += 25f;
            GuiSkillUpgrade(bottomRight, ref currentSkill);
        }
    }

    private void GuiDemoSplash() {
        // End-of-demo screen: the title eases in, five text lines follow, a column of link buttons
        // starts 7.8 button heights above 95% of the screen height, and an Exit button returns to
        // Title.
        float h = titleHeight * 2;
        float t1 = 1f - ((1f - Mathf.Min(1f, timeInState)) * (1f - Mathf.Min(1f, timeInState)));
        float offsetX = 40f;
        float y = h * t1;

        GUI.Label(new Rect(0, y, titleWidth, h), StringTable.Get("DEMO_TITLE"), titleStyle);
        y += h + buttonHeight * 0.5f;
        GUI.Label(new Rect(offsetX, y, Screen.width - offsetX, buttonHeight*0.8f), StringTable.Get("DEMO_TEXT1"), splashStyle);
        y += buttonHeight * 0.8f;
        y += buttonHeight * 0.4f;
        GUI.Label(new Rect(offsetX, y, Screen.width - offsetX, buttonHeight * 0.8f), StringTable.Get("DEMO_TEXT2"), splashStyle);
        y += buttonHeight * 0.8f;
        GUI.Label(new Rect(offsetX, y, Screen.width - offsetX, buttonHeight * 0.8f), StringTable.Get("DEMO_TEXT3"), splashStyle);
        y += buttonHeight * 0.8f;
        GUI.Label(new Rect(offsetX, y, Screen.width - offsetX, buttonHeight * 0.8f), StringTable.Get("DEMO_TEXT4"), splashStyle);
        y += buttonHeight * 0.8f;
        GUI.Label(new Rect(offsetX, y, Screen.width - offsetX, buttonHeight * 0.8f), StringTable.Get("DEMO_TEXT5"), splashStyle);
        y += buttonHeight * 0.8f;

        float buttonOffset = buttonHeight;
        y = Screen.height * 0.95f - buttonOffset * 1.2f * 6.5f;

        if (GUI.Button(new Rect(Screen.width * 0.7f, y, Screen.width * 0.3f, buttonOffset), StringTable.Get("DEMO_BUTTON1"), styleRightAlign)) {
            Application.OpenURL("https://store.example/app/full-game/");
        }
        y += buttonOffset * 1.2f;

        if (GUI.Button(new Rect(Screen.width * 0.7f, y, Screen.width * 0.3f, buttonOffset), StringTable.Get("DEMO_BUTTON2"), styleRightAlign)) {
            Application.OpenURL("https://shop.example/full-game");
        }
        y += buttonOffset * 1.2f;

        if (GUI.Button(new Rect(Screen.width * 0.7f, y, Screen.width * 0.3f, buttonOffset), StringTable.Get("DEMO_BUTTON3"), styleRightAlign)) {
            Application.OpenURL("https://social.example/game");
        }
        y += buttonOffset * 1.2f;

        if (GUI.Button(new Rect(Screen.width * 0.7f, y, Screen.width * 0.3f, buttonOffset), StringTable.Get("DEMO_BUTTON4"), styleRightAlign)) {
            Application.OpenURL("https://social.example/studio");
        }
        y += buttonOffset * 1.2f;

        if (GUI.Button(new Rect(Screen.width * 0.7f, y, Screen.width * 0.3f, buttonOffset), StringTable.Get("DEMO_BUTTON5"), styleRightAlign)) {
            Application.OpenURL("https://chat.example/invite");
        }
        y += buttonOffset * 1.8f;        
        
        if (GUI.Button(new Rect(Screen.width * 0.7f, y, Screen.width * 0.3f, buttonOffset), StringTable.Get("MENU_EXIT"), styleRightAlign)) {
            QueueState(eState.Title, -1);
        }
    }

    private void GuiDebug() {
        if (cheats_enabled) {
            // One 2-pixel bar per stored frame, 1000 pixels per second, so a 16.7 ms frame is 16.7
            // px tall. The slot about to be written shows as a fixed 100 px marker.
            Vector3 pos = new Vector3(Screen.width * 0.6f, Screen.height * 0.01f, 0f);
            for (int i = 0; i < debugTimeDeltas.Length; ++i) {
                GUI.DrawTextureWithTexCoords(new Rect(pos.x + i * 2, pos.y, 2, 1000f * (i == debugTimeIndex ? 0.1f : debugTimeDeltas[i])), blackTexture, wholeUV);
            }

            String s = String.Empty;
            // Each entry is prepended, so the root comes first and the current menu last, as in
            // "Title-> Map-> Gameplay-> ".
            foreach(eState es in menuStack) {
                s = es.ToString() + "-> " + s;
            }

            GUI.Label(new Rect(10, Screen.height - 60, Screen.width, 25), "Pad mode: " + menuModePad);
            GUI.Label(new Rect(10, Screen.height - 80, Screen.width, 25), "Menu depth: " + menuModeDepth + " - " + s);
            GUI.Label(new Rect(10, Screen.height - 100, Screen.width, 25), "Menu input focus: " + menuModeInputFocus);
        }
    }

    private void GuiAnimTutorial() {
        // The loading bar fills over 17 seconds and then shrinks away within a quarter second.
        // Continue goes to BeginLevel when a new game put Map on top of the stack. Otherwise it
        // goes back to the menu on top, for example Options when the tutorial was opened from
        // there.
        float TUTORIAL_STATIC_TIME = 17f; // length of tutorial animation
        float weight = Mathf.Clamp(timeInState / TUTORIAL_STATIC_TIME, 0f, 1f);
        float white = 1f - Mathf.Clamp((timeInState - TUTORIAL_STATIC_TIME) * 4f, 0f, 1f);

        if (white > 0f) {
            GUI.DrawTexture(new Rect(0f, Screen.height - buttonHeight * 1.8f, Screen.width, buttonHeight * 0.4f * white), blackTexture, ScaleMode.StretchToFill, true, 0f, Color.black, 0f, 0f);
            GUI.DrawTexture(new Rect(-10, Screen.height - buttonHeight * 1.7f, 10 + Screen.width * weight, buttonHeight * 0.2f * white), loadingTexture, ScaleMode.StretchToFill, true, 0f, Color.white, 0f, 0f);
        }

        if (GUI.Button(new Rect(Screen.width * 0.75f, Screen.height - buttonHeight * 4f, Screen.width * 0.25f, buttonHeight*2), StringTable.Get("MENU_CONTINUE"), styleRightAlign)) {
            SaveLoad.Log("TIME_IN_TUTORIAL=" + timeInState);
            if (menuStack.Count >= 2 && menuStack[0] == eState.Map) {
                QueueState(eState.BeginLevel);
            } else {
                QueueState(menuStack[0], -1);
            }
        }
    }

    private void GuiCredits() {
        float elementHeight = buttonHeight * 0.9f;
        float emptyline = buttonHeight * 0.7f;
        float x = 20f;
        // The text scrolls up at 1.5 element heights per second from the bottom edge. Headings use
        // the hover colour and names the active colour.
        float y = Screen.height - timeInState * elementHeight * 1.5f;
        creditsStyle.normal.textColor = creditsStyle.hover.textColor;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), StringTable.Get("CRED_DESIGN_CODE"), creditsStyle);
        y += elementHeight;
        creditsStyle.normal.textColor = creditsStyle.active.textColor;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Alex Morgan", creditsStyle);
        y += elementHeight;
        
        // env art design
        y += emptyline;
        creditsStyle.normal.textColor = creditsStyle.hover.textColor;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), StringTable.Get("CRED_ART"), creditsStyle);
        y += elementHeight;
        creditsStyle.normal.textColor = creditsStyle.active.textColor;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Northwind Forge", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Redwood Art", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Lantern Glow", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Silver Fern Media", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Stone Circle Models", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Alex Morgan", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Sam Carter", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Meadow Crew", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Pixel Satchel - Freepik.com", creditsStyle);
        y += elementHeight;

        // animations
        y += emptyline;
        creditsStyle.normal.textColor = creditsStyle.hover.textColor;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), StringTable.Get("CRED_ANIM"), creditsStyle);
        y += elementHeight;
        creditsStyle.normal.textColor = creditsStyle.active.textColor;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Motion Loom", creditsStyle);
        y += elementHeight;

        // audio
        y += emptyline;
        creditsStyle.normal.textColor = creditsStyle.hover.textColor;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), StringTable.Get("CRED_AUDIO"), creditsStyle);
        y += elementHeight;
        creditsStyle.normal.textColor = creditsStyle.active.textColor;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "quiet_static", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Mr.Audio", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Tiny Engine Audio Works", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "AudioCrumbs", creditsStyle);
        y += elementHeight;

        // music
        y += emptyline;
        creditsStyle.normal.textColor = creditsStyle.hover.textColor;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), StringTable.Get("CRED_MUSIC"), creditsStyle);
        y += elementHeight;
        creditsStyle.normal.textColor = creditsStyle.active.textColor;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Nightfall Music", creditsStyle);
        y += elementHeight;

        // special thanks
        y += emptyline;
        creditsStyle.normal.textColor = creditsStyle.hover.textColor;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), StringTable.Get("CRED_SPECIAL"), creditsStyle);
        y += elementHeight;
        creditsStyle.normal.textColor = creditsStyle.active.textColor;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Jordan Hale", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Jamie, Robin & Casey", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Morgan Ellis", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "Taylor Brooks", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "S4C", creditsStyle);
        y += elementHeight;
        GUI.Label(new Rect(x, y, Screen.width * 0.5f, elementHeight), "UKIE", creditsStyle);
        y += elementHeight;

        // end space
        y += emptyline;
        float scale = 0.25f;
        // Logos are centred on the left column, at a quarter of their pixel size and then a fifth.
        x = 20f+Screen.width*0.25f-logoTexture.width * scale * 0.5f;
        GUI.DrawTextureWithTexCoords(new Rect(x, y, logoTexture.width*scale, logoTexture.height*scale), logoTexture, wholeUV);
        y += logoTexture.height * scale;

        scale = 0.2f;
        x = 20f + Screen.width * 0.25f - s4cTexture.width * scale * 0.5f;
        GUI.DrawTextureWithTexCoords(new Rect(x, y, s4cTexture.width * scale, s4cTexture.height * scale), s4cTexture, wholeUV);
        y += s4cTexture.height * scale;

        // once all scrolled off screen
        if ( y < -elementHeight) {
            QueueState(eState.Title, -1);
        }
    }

    private void GuiWon() {
        float elementHeight = buttonHeight * 0.9f;
        float emptyline = buttonHeight * 0.7f;
        float x = 0f;
        float y = Screen.height - timeInState * elementHeight * 1.5f;

        // The ending line depends on whether every lore piece was found. The story count is shown
        // out of 10.
        bool perfected = GetCurrentSave().loreCount == GetCurrentSave().totalLoreCount;
        int n = GetCurrentSave().GetNumStoriesCompleted();

        creditsStyle.normal.textColor = creditsStyle.active.textColor;
        if (perfected) {
            GUI.Label(new Rect(x, y, Screen.width, elementHeight), StringTable.Get("WINNER_POSITIVE"), creditsStyle);
            y += elementHeight;
        }
        else {
            GUI.Label(new Rect(x, y, Screen.width, elementHeight), StringTable.Get("WINNER_NO_SOUL"), creditsStyle);
            y += elementHeight;
        }
        y += emptyline;
        GUI.Label(new Rect(x, y, Screen.width, elementHeight), StringTable.Get("WINNER_STORIES") + n + "/10", creditsStyle);
        y += elementHeight;
        y += emptyline;
        GUI.Label(new Rect(x, y, Screen.width, elementHeight), StringTable.Get("WINNER_END"), creditsStyle);
        y += elementHeight;
        
        y += emptyline;
        y += emptyline;
        float scale = 0.25f;
        // The tinted knot emblem is centred, and the title lettering is centred vertically over
        // it.
        x = Screen.width * 0.5f - knotTexture.width * scale * 0.5f;
        GUI.color = new Color(0f, 1f, 1f, 0.5f);
        GUI.DrawTextureWithTexCoords(new Rect(x, y, knotTexture.width * scale, knotTexture.height * scale), knotTexture, wholeUV);

        // title letters
        scale = 0.25f;
        x = Screen.width * 0.5f - titleTexture.width * scale * 0.5f;
        y += (knotTexture.height * scale - titleTexture.height * scale) * 0.5f;
        GUI.color = Color.white;
        GUI.DrawTextureWithTexCoords(new Rect(x, y, titleTexture.width * scale, titleTexture.height * scale), titleTexture, wholeUV);
        y += knotTexture.height * scale;
        // When the emblem has scrolled off the top, the game moves on to the credits with a
        // forward depth step.
        if (y < -elementHeight) {
            QueueState(eState.Credits, 1);
        }
    }
}
