// The host's part: the scene that the engine would load from the game's scene file, built in code
// with blank placeholder art. No game logic lives here.
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Build fills every field, so the host keeps one Scene and reaches the objects through it;
/// Program.ScreenText uses its menu for the state line.
/// </summary>
public class Scene {
    public GameObject world, player, menuObject;
    public IslandGenerator isle;
    public PlayerPicker picker;
    public AnnwnFirstPersonController controller;
    public MenuManager menu;

    /// <summary>
    /// A blank 4 by 4 texture that carries nothing but its name, so menu textures differ only by
    /// that name.
    /// </summary>
    static Texture2D Tex(string name) => new Texture2D(4, 4) { name = name };
    /// <summary>
    /// Length in samples is seconds times the 44100 Hz rate, one channel, not streamed; the int
    /// cast truncates, so 1.5 s gives 66150 samples and 120 s gives 5292000.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    /// <summary>
    /// Both keys have in and out tangents of 1, matching the slope between them, so the curve is
    /// exactly y = x on 0..1; evaluating at 0.25 gives 0.25.
    /// </summary>
    static AnimationCurve Linear() => new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));

    /// <summary>
    /// Parenting with worldPositionStays false keeps the new object's local transform, and the
    /// position is then set locally, so every offset passed here is relative to the parent; the
    /// head at y 1.8 sits 1.8 above the player's origin wherever the player is.
    /// </summary>
    static GameObject Child(GameObject parent, string name, Vector3 localPos) {
        GameObject g = new GameObject(name);
        g.transform.SetParent(parent.transform, false);
        g.transform.localPosition = localPos;
        return g;
    }

    /// <summary>
    /// Every call makes a new style, so a change to one field, such as the left padding on
    /// menu.style, reaches no other style.
    /// </summary>
    static GUIStyle Style() {
        GUIStyle s = new GUIStyle();
        s.hover.textColor = Color.cyan;
        s.active.textColor = Color.white;
        return s;
    }

    /// <summary>
    /// The three watcher templates differ only in object name, material name and type. The box
    /// spans y 0 to 2.4 from the feet (centre 1.2, height 2.4), so the eye at 2.2 lies inside it
    /// and the crown at 2.6 above it.
    /// </summary>
    static GameObject Watcher(GameObject holder, string name, Cell.eType type) {
        GameObject g = Child(holder, name, Vector3.zero);
        Watchman w = g.AddComponent<Watchman>();
        g.AddComponent<AudioSource>();
        BoxCollider box = g.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 1.2f, 0f);
        box.size = new Vector3(0.8f, 2.4f, 0.8f);
        GameObject eye = Child(g, "eye", new Vector3(0f, 2.2f, 0f));
        eye.AddComponent<Light>();
        GameObject under = Child(g, "underlight", new Vector3(0f, 0.2f, 0f));
        GameObject model = Child(g, "watchman_model", Vector3.zero);
        model.AddComponent<MeshRenderer>().sharedMaterial = new Material(name);
        Child(model, "particle_crown", new Vector3(0f, 2.6f, 0f));
        w.type = type;
        w.eyeTransform = eye.transform;
        w.underlight = under.AddComponent<Light>();
        w.colorWatching = Color.cyan;
        w.colorDraining = Color.red;
        w.clipStingSeen = new[] { Clip("sting_seen", 1.5f) };
        w.clipLoopDraining = Clip("drain_loop", 2f);
        w.clipLoopPresence = Clip("presence_loop", 4f);
        w.clipStingDeath = Clip("sting_death", 2f);
        return g;
    }

    /// <summary>
    /// Returns the same object it was given, so a call can wrap Child and then chain more
    /// components, as the skull and obelisk do; the highlight is a child with its own material.
    /// </summary>
    static GameObject Pickable(GameObject g, PickableObject.ePickableType type) {
        PickableObject p = g.AddComponent<PickableObject>();
        p.type = type;
        p.highlightObj = Child(g, "highlight", Vector3.zero);
        p.highlightObj.AddComponent<MeshRenderer>().sharedMaterial = new Material("highlight");
        return g;
    }

    /// <summary>
    /// Everything is created between Engine.BeginLoad and Engine.EndLoad, so new scene objects
    /// belong between those two calls; the screen is sized first, before any object exists.
    /// </summary>
    public static Scene Build() {
        Engine.BeginLoad();
        // Program.Click flips a button's y with Screen.height, so with 1080 a button centred at
        // GUI y 100 is pressed at mouse y 980.
        Screen.width = 1920;
        Screen.height = 1080;
        Scene s = new Scene();

        // Prefab templates live under one inactive holder: they never run, and Find never sees them.
        GameObject holder = new GameObject("Prefabs");
        holder.SetActive(false);

        // AnimatorAccessor.SetProgress fetches the Animator with GetComponent, so the Animator has
        // to stay on the totem object itself.
        GameObject totem = Child(holder, "totem", Vector3.zero);
        totem.AddComponent<FacePlayer>();
        totem.AddComponent<AnimatorAccessor>();
        totem.AddComponent<Animator>();
        totem.AddComponent<MeshRenderer>().sharedMaterial = new Material("totem");
        // The skull's box is centred 1.6 up with sides of 0.5, so it covers heights 1.35 to 1.85
        // above the totem's origin.
        GameObject skull = Pickable(Child(totem, "skull", Vector3.zero), PickableObject.ePickableType.Totem);
        BoxCollider skullBox = skull.AddComponent<BoxCollider>();
        skullBox.center = new Vector3(0f, 1.6f, 0f);
        skullBox.size = new Vector3(0.5f, 0.5f, 0.5f);

        GameObject totemShadow = Child(holder, "totemShadow", Vector3.zero);
        totemShadow.AddComponent<MeshRenderer>().sharedMaterial = new Material("shadow");
        GameObject obelisk = Pickable(Child(holder, "obelisk", Vector3.zero), PickableObject.ePickableType.Obelisk);
        obelisk.AddComponent<MeshRenderer>().sharedMaterial = new Material("obelisk");
        GameObject cairn = Pickable(Child(holder, "cairn", Vector3.zero), PickableObject.ePickableType.Platform);
        cairn.AddComponent<MeshRenderer>().sharedMaterial = new Material("cairn");
        // FxManager.TriggerOneShot calls Init on the vfxOneShot of the object it spawns, so any
        // template spawned that way needs that component.
        GameObject ripple = Child(holder, "fxThresholdRipple", Vector3.zero);
        ripple.AddComponent<Animator>();
        ripple.AddComponent<vfxOneShot>();
        // FxManager.TriggerLooping copies this template and then looks up its ParticleSystem and
        // ParticleAttractor with GetComponent, so both must sit on this one object.
        GameObject surge = Child(holder, "energySurge", Vector3.zero);
        surge.AddComponent<ParticleSystem>();
        surge.AddComponent<ParticleAttractor>();
        GameObject sfx = Child(holder, "sfx", Vector3.zero);
        sfx.AddComponent<AudioSource>();
        sfx.AddComponent<sfxOneShot>();

        // World
        s.world = new GameObject("World");
        s.world.layer = 8;
        IslandGenerator isle = s.isle = s.world.AddComponent<IslandGenerator>();
        isle.size = 64;
        isle.material = new Material("landscape");
        isle.physMaterial = new PhysicMaterial();
        isle.octaves = new[] { new Vector3(14f, 22f, 18f), new Vector3(5f, 8f, 6f) };
        // The second theme overrides only the two check colours and keeps the defaults for the
        // rest.
        isle.themes = new[] { new Theme(), new Theme { colorCheckA = new Color(0.4f, 0.35f, 0.5f), colorCheckB = new Color(0.3f, 0.28f, 0.4f) } };
        string[] names = { "Calm", "Drain", "Quake", "Storm", "Shrine" };
        isle.environments = new IsleEnvironment[names.Length];
        // Each environment gets hazard value i, so Calm gets 0 and Shrine 4; reordering the names
        // changes which hazard each named environment has.
        for (int i = 0; i < names.Length; i++) {
            isle.environments[i] = new IsleEnvironment {
                name = names[i], hazard = (IsleEnvironment.eHazard)i, landscapeMtl = new Material("landscape_" + names[i]),
                sfxAmbientLoop = Clip("ambient_" + names[i], 8f), sfxEventPrimary = Clip("event_" + names[i], 2f), sfxEventSecondary = Clip("rumble_" + names[i], 1f)
            };
        }
        isle.watchman = Watcher(holder, "watchman", Cell.eType.Watchman);
        isle.hunter = Watcher(holder, "hunter", Cell.eType.Hunter);
        isle.hound = Watcher(holder, "hound", Cell.eType.Hound);
        isle.totem = totem;
        isle.totemShadow = totemShadow;
        isle.obelisk = obelisk;
        isle.cairn = cairn;
        isle.fxThresholdRipple = ripple;
        isle.rockStepCurve = Linear();

        // Player rig
        s.player = isle.player = new GameObject("Player");
        // FacePlayer looks up its target by the Player tag, so this tag is what totems turn
        // toward.
        s.player.tag = "Player";
        s.controller = s.player.AddComponent<AnnwnFirstPersonController>();
        // AnnwnFirstPersonController turns the rig for yaw and this head for pitch, so the camera,
        // a child of the head at zero offset, takes both.
        GameObject head = Child(s.player, "head", new Vector3(0f, 1.8f, 0f));
        s.controller.head = head.transform;
        PlayerPicker picker = s.picker = head.AddComponent<PlayerPicker>();
        head.AddComponent<AudioSource>();
        GameObject cam = Child(head, "camera", Vector3.zero);
        picker.cam = cam.AddComponent<Camera>();
        cam.AddComponent<PostProcessingBehaviour>();
        picker.vfxFeed = Child(head, "vfxFeed", Vector3.zero).AddComponent<ParticleSystem>();
        picker.vfxDrain = Child(head, "vfxDrain", Vector3.zero).AddComponent<ParticleSystem>();
        picker.isle = isle;
        picker.annwnFPC = s.controller;
        picker.cursor = Child(head, "cursor", Vector3.zero);
        picker.cursorFaceOn = Child(head, "cursorFaceOn", Vector3.zero);
        picker.squareHighlight = Child(head, "squareHighlight", Vector3.zero);
        picker.squareHighlight.AddComponent<Ripple>().stretch = true;
        picker.sfxSoulTransfer = Clip("soul_transfer", 1f);
        picker.sfxSoulCharge = Clip("soul_charge", 1f);
        picker.sfxDrainStart = Clip("drain_start", 0.5f);
        // Two clips are named drain_loop, this one and the watchers', but each Clip call makes its
        // own object with its own length.
        picker.sfxDrainLoop = Clip("drain_loop", 1f);
        picker.sfxDrainFail = Clip("drain_fail", 0.5f);
        picker.sfxFeedStart = Clip("feed_start", 0.5f);
        picker.sfxFeedLoop = Clip("feed_loop", 1f);
        picker.sfxHeartbeat = Clip("heartbeat", 1f);

        // Menu
        s.menuObject = new GameObject("Menu");
        // FxManager.Awake finds MenuManager with GetComponent, so the two must share this object.
        MenuManager menu = s.menu = s.menuObject.AddComponent<MenuManager>();
        MusicManager music = s.menuObject.AddComponent<MusicManager>();
        s.menuObject.AddComponent<AudioSource>();
        s.menuObject.AddComponent<FxManager>().energySurge = surge;
        s.menuObject.AddComponent<CampaignManager>();
        s.menuObject.AddComponent<Balance>();
        picker.menu = menu;

        music.src0 = Child(s.menuObject, "music0", Vector3.zero).AddComponent<AudioSource>();
        music.src1 = Child(s.menuObject, "music1", Vector3.zero).AddComponent<AudioSource>();
        music.trackTitle = Clip("track_title", 120f);
        music.trackFailure = Clip("track_failure", 20f);
        music.trackSuccess = Clip("track_success", 60f);
        music.tracksMisc = new[] { Clip("track_island_1", 180f), Clip("track_island_2", 180f) };
        music.mixer = new AudioMixer();

        menu.player = s.player;
        menu.isle = isle;
        menu.orbitCam = new GameObject("OrbitCam");
        menu.orbitCam.transform.position = new Vector3(32f, 40f, -20f);
        menu.orbitCam.AddComponent<Camera>();
        menu.zoomCam = Child(menu.orbitCam, "ZoomCam", Vector3.zero);
        menu.messageTemplate = new GameObject("Message");
        // Hint3D.Request writes into text.text, so the TextMesh link is made here on the template;
        // Program.ScreenText lists the text of active TextMesh objects as text in the world.
        menu.messageTemplate.AddComponent<Hint3D>().text = menu.messageTemplate.AddComponent<TextMesh>();
        menu.sfxTemplate = sfx;
        menu.tutorialObj = new GameObject("TutorialAnimation");

        menu.sfxAccept = Clip("accept", 0.3f);
        menu.sfxCancel = Clip("cancel", 0.3f);
        menu.sfxSelect = Clip("select", 0.3f);
        menu.sfxPurchase = Clip("purchase", 0.5f);
        menu.sfxPurchaseFail = Clip("purchase_fail", 0.5f);
        menu.sfxPurchaseRefund = Clip("purchase_refund", 0.5f);

        menu.style = Style(); menu.stylePadHighlight = Style(); menu.styleRightAlign = Style(); menu.titleStyle = Style();
        menu.creditsStyle = Style(); menu.splashStyle = Style(); menu.tutorialStyle = Style(); menu.tooltipStyle = Style();
        menu.greyStyle = Style(); menu.messageStyle = Style(); menu.loreStyle = Style(); menu.loreStyleExpand = Style();
        menu.loreSubStyle = Style(); menu.imageButtonStyle = Style();
        menu.style.padding.left = 20;

        menu.loreFadeoff = Linear(); menu.totemAnimTweak = Linear(); menu.campaignTabTransition = Linear();
        menu.campaignPanelTransition = Linear(); menu.energyPipTransition = Linear(); menu.buttonClickTransition = Linear();
        menu.loreScrollBounce = Linear();

        menu.knotTexture = Tex("knot"); menu.knotTextureSquare = Tex("knotSquare"); menu.knotTextureTriangle = Tex("knotTriangle");
        menu.titleTexture = Tex("title"); menu.blackTexture = Tex("black"); menu.logoTexture = Tex("logo"); menu.s4cTexture = Tex("s4c");
        menu.mouseTexture = Tex("mouse"); menu.softBgTexture = Tex("softBg"); menu.energyTexture = Tex("energy");
        menu.energyEmptyTexture = Tex("energyEmpty"); menu.energyFailTexture = Tex("energyFail"); menu.energyEmptyHaloTexture = Tex("energyHalo");
        menu.energyIconTexture = Tex("energyIcon"); menu.energyCapacityTexture = Tex("energyCapacity"); menu.islandTexture = Tex("island");
        menu.islandTextureEnemy = Tex("islandEnemy"); menu.islandLinkTexture = Tex("islandLink"); menu.tooltipBgTexture = Tex("tooltipBg");
        menu.loadingTexture = Tex("loading"); menu.verticalClaw = Tex("claw");

        string[] tips = {
            "You cannot move. You can only look.", "Move the mouse to look around.", "Find the watchman on the highest ground.",
            "The watchman drains any energy it sees.", "Aim at the tiles around you.", "Hold the left button to give energy to a tile.",
            "Hold the right button to take energy from a tile.", "Give a tile three energy to raise a totem.", "Keep feeding a totem to stack rocks.",
            "Aim at a totem's skull and feed it to move there.", "Climb above the watchman and drain it.", "The hunt begins."
        };
        menu.tutorials = new TutorialMessage[tips.Length];
        // Tip value i gets string i, so the strings must stay in eTip order; moving a line pairs
        // its text with another tip.
        for (int i = 0; i < tips.Length; i++) {
            menu.tutorials[i] = new TutorialMessage { tip = (TutorialMessage.eTip)i, str = tips[i] };
        }

        menu.AttractVideo = new GameObject("AttractVideo");
        VideoPlayer video = menu.AttractVideo.AddComponent<VideoPlayer>();
        video.clip = new VideoClip { name = "attract", width = 1280, height = 720 };
        // The surface gets the player and a RawImage from this same object.
        VideoSurface surface = menu.AttractVideo.AddComponent<VideoSurface>();
        surface.player = video;
        surface.image = menu.AttractVideo.AddComponent<RawImage>();
        // Deactivated only after all components are added, so the video object starts hidden.
        menu.AttractVideo.SetActive(false);

        // Closes the load opened at the top; nothing is created after it.
        Engine.EndLoad();
        return s;
    }
}
