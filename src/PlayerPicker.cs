/*
 * Drives the player's aim-and-interact loop. Each frame it raycasts forward, resolves the targeted
 * island cell and places the cursor and highlight objects. While feed or drain is held, it moves
 * energy between the player and the cell or a PickableObject. energyCurrent is the player's life:
 * DrainEnergy, the death wall and cell transfers change it, and at zero it ends the game.
 * Short-lived states are two-frame counters that select the field-of-view drift, particle effects
 * and energy-bar easing, and the field of view combines zoom input with focus set through
 * FocusFov.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using Rewired;
using UnityStandardAssets.CrossPlatformInput;

[RequireComponent(typeof(AudioSource))]
public class PlayerPicker : MonoBehaviour {

    public IslandGenerator isle;
    public MenuManager menu;

    public Camera cam;
    public AnnwnFirstPersonController annwnFPC;

    public GameObject cursor;
    public GameObject cursorFaceOn;
    public GameObject squareHighlight;

    public float fovMin = 5;
    public float fovMax = 60;

    public float mouseSensivity = 1f;
    public float padSensitivity = 1f;

    private float fov = 60f;

    public ParticleSystem vfxFeed;
    public ParticleSystem vfxDrain;

    public AudioClip sfxSoulTransfer;
    public AudioClip sfxSoulCharge;

    public AudioClip sfxDrainStart;
    public AudioClip sfxDrainLoop;
    public AudioClip sfxDrainFail;

    public AudioClip sfxFeedStart;
    public AudioClip sfxFeedLoop;

    public AudioClip sfxHeartbeat;
    

    /// <summary>
    /// Set to 2 by the frame that feeds, drains or is attacked and decremented once per Update, so
    /// each state lasts until a frame passes without a refresh.
    /// </summary>
    private int feeding;
    private int draining;
    private int underAttack;
    /// <summary>
    /// One flag per cell type, indexed by casting Cell.eType to int; Init creates 12 slots.
    /// </summary>
    private bool[] hintTriggered;

    private bool input_feeding;
    /// <summary>
    /// While a lock is set, a held button is ignored until it is released; LockInputFeeding sets
    /// the feeding lock so one press cannot keep feeding after an activation.
    /// </summary>
    private bool input_feeding_lock;
    private bool input_draining;
    private bool input_draining_lock;

    private float energyCurrent;
    private float teleportCharge;
    private Cell tgtCell;

    private float fovFocus;

    public float timeInLevel;

    /// <summary>
    /// Mask with only layer 8 set, used by the second raycast so that it hits terrain alone.
    /// </summary>
    private int terrainlayermask;

    private float shakeTimer;

    void Start() {
        Init();
    }

    void OnTeleport() {
        fov = fovMax;
        fovFocus = 0;
        teleportCharge = 0;
        cam.fieldOfView = fov;

        HideCursor();
        HideHighlight();

        // trigger SFX / particle?
        menu.PlaySFX(ref sfxSoulTransfer, transform.position, 1f);
    }
	
	public Cell GetTargetCell () {
        return tgtCell;
    }

    /// <summary>
    /// strength serves both as the shake duration in seconds and as an amplitude factor; Update
    /// reduces it by frame time until it drops to zero.
    /// </summary>
    public void CameraShake( float strength ) {
        shakeTimer = strength;
    }

    public void Init() {
        timeInLevel = 0;
        hintTriggered = new bool[12];
        fov = fovMax;
        terrainlayermask = 1 << 8;

        if (menu.GetCurrentSave() != null) {
            energyCurrent = menu.GetCurrentSave().energy;
        }
        else {
            // Without a save, the player starts with 5 energy.
            energyCurrent = 5;
        }
    }

    public void LockInputFeeding() {
        input_feeding_lock = true;
    }

    public float GetEnergy() {
        return energyCurrent;
    }

    public void AdjustEnergy( float adjust ) {
        energyCurrent += adjust;

        // Only the upper bound is applied here; a negative adjust can take energy to zero or
        // below, which Update treats as game over.
        if ( energyCurrent > menu.GetCurrentSave().stats.maxEnergy ) {
            energyCurrent = menu.GetCurrentSave().stats.maxEnergy;
        }
    }

    public float GetDrainDifficulty() {
        return menu.GetCurrentSave().difficulty;
    }

    public float GetDrainResistance() {
        float diffModify = 1f;

        // On difficulty 0 the resistance is halved.
        if (menu.isle.GetLastDifficulty() == 0) {
            diffModify = 0.5f;
        }

        return menu.GetCurrentSave().stats.drainResistance * diffModify;
    }

    // draining enemies, damaging 
    public float DrainEnergy( float e ) {
        // Marks the player as attacked for two frames, which pauses the energy-bar easing and is
        // passed to the GUI energy display.
        underAttack = 2;

        if ( energyCurrent > e) {
            energyCurrent -= e;
            return e;
        }
        else {
            energyCurrent = 0f;
            return 0;
        }
    }
	
    // used in SPECIAL energy drains (sacrifice, scenes, escapes)
    public float GentlyDrainEnergy( float e ) {
        if ( energyCurrent > e) {
            energyCurrent -= e;
            return e;
        }
        else {
            energyCurrent = 0f;
            return 0;
        }
    }

    public void FocusFov( float f ) {
        // Clamped to 0..1; UpdateFov reduces it by frame time, so a caller must keep calling this
        // for the focus to hold.
        fovFocus = Mathf.Clamp01(f);
    }

    public void Hide( bool b ) {
        if( b ) {
            HideCursor();
            HideHighlight();
        }

        // Toggles the parent object, which takes everything under the parent with it.
        gameObject.transform.parent.gameObject.SetActive( !b );
    }

    public void SetVictoryEffects( float weight ) {
        PostProcessingBehaviour ppb = cam.gameObject.GetComponent<PostProcessingBehaviour>();

        var bloom = ppb.profile.bloom.settings;
        // Weight 0 gives intensity 1 and weight 1 gives 20; the settings are read into a local,
        // changed and written back to the profile.
        bloom.bloom.intensity = Mathf.Lerp(1f, 20f, weight);
        ppb.profile.bloom.settings = bloom;
    }
    public void SetDeathEffects(float weight) {
        PostProcessingBehaviour ppb = cam.gameObject.GetComponent<PostProcessingBehaviour>();

        var colorGrading = ppb.profile.colorGrading.settings;
        colorGrading.basic.temperature = Mathf.Lerp(0f, 100f, weight);
        ppb.profile.colorGrading.settings = colorGrading;
    }

    public void SetBokehEffects( float weight ) {
        PostProcessingBehaviour ppb = cam.gameObject.GetComponent<PostProcessingBehaviour>();
        Vector3 dir = cursor.transform.position - cam.gameObject.transform.position;
        
        var focal = ppb.profile.depthOfField.settings;
        // Focus distance tracks the distance from the camera to the cursor.
        focal.focusDistance = dir.magnitude;
        ppb.profile.depthOfField.settings = focal;
    }

    void HideCursor() {
        // Moving the cursor 1000 units below the origin hides it without deactivating the object.
        cursor.transform.position = Vector3.down * 1000;
        cursorFaceOn.transform.position = Vector3.down * 1000;

        // StopEmitting lets particles already emitted finish their lifetime.
        vfxFeed.Stop(false, ParticleSystemStopBehavior.StopEmitting );
        vfxDrain.Stop(false, ParticleSystemStopBehavior.StopEmitting );
    }

    void HideHighlight() {
        squareHighlight.transform.position = Vector3.down * 1000;

        squareHighlight.GetComponent<Ripple>().SetCurrentCell( null );
    }

    float ChargeTeleport() {   
        return 0;
    }

	void Update () {

        float maxDist = 30f;
        float dt = Time.deltaTime;

        // When time is paused, dt is zero and the whole update is skipped, including input and
        // energy changes.
        if (dt == 0f) {
            return;
        }

        if (annwnFPC != null) {
            annwnFPC.UpdateManual();
        }

        if (shakeTimer > 0) {
            Vector3 localPos = new Vector3();
            // Perlin values in 0..1 are scaled by shakeTimer; different frequencies and offsets
            // decorrelate the axes, and the vertical offset is capped at 0.3.
            localPos.y = Mathf.Min( Mathf.PerlinNoise( Time.timeSinceLevelLoad * 17f, 0f ) * 0.5f * shakeTimer, 0.3f);
            localPos.x = Mathf.PerlinNoise( Time.timeSinceLevelLoad * 11f, 0.33f ) * 0.1f * shakeTimer;
            localPos.z = Mathf.PerlinNoise( Time.timeSinceLevelLoad * 7f, 0.66f ) * 0.1f * shakeTimer;

            cam.transform.localPosition = localPos;
            shakeTimer -= dt;
        }
        else {
            cam.transform.localPosition = Vector3.zero;
        }

        if( !menu.IsInGame() ) {
            HideCursor();
            HideHighlight();
            UpdateFov();

            SetBokehEffects( 0f );
            return;
        }

        // Reset every frame so feeding and draining are true only in Gameplay state while the
        // button is held.
        input_feeding = false;
        input_draining = false;

        if( menu.GetState() == MenuManager.eState.Gameplay ) {

            timeInLevel += dt;

            if ( MenuManager.rewPlayer.GetButton("Feed Energy") ) {
                if (!input_feeding_lock) {
                    input_feeding = true;
                }
            }
            else {
                input_feeding_lock = false;
            }
            if ( MenuManager.rewPlayer.GetButton("Drain Energy") ) {
                if (!input_draining_lock) {
                    input_draining = true;
                }
            }
            else {
                input_draining_lock = false;
            }

            // death wall
            if( gameObject.transform.position.y < 2f ) {
                DrainEnergy( Time.deltaTime * 15f );
            }

            // Game over is requested on the same frame energy reaches zero; at 3 or less the
            // heartbeat loop plays.
            if ( energyCurrent <= 0f ) {
                menu.SetState( MenuManager.eState.GameOver, 1 );
            }
            if( energyCurrent <= 3f ) {
                menu.PlaySFXLoop( ref sfxHeartbeat, transform, 1f, 1f);
            }

            isle.UpdateEnvironment( Time.deltaTime, this );

            bool showHighlight = false;

            bool setMagnet = false;

            bool gentleDrain = false;

            Vector3 dir = transform.forward;

            RaycastHit hit;
            if ( Physics.Raycast( transform.position, dir, out hit, 90f ) ) {
                tgtCell = isle.GetCellAtPosition( hit.point );

                // Check terrain ray
                RaycastHit hitTerrain;
                // If the terrain-only hit lands in the same cell as the first hit, its point and
                // normal are used. Otherwise, if the object hit first stands in the terrain hit's
                // cell, the terrain hit and cell replace it.
                if( Physics.Raycast( transform.position, dir, out hitTerrain, 90f, terrainlayermask ) ) {
                    Cell tgtCellTerrain = isle.GetCellAtPosition( hitTerrain.point );

                    if ( tgtCellTerrain == tgtCell ) {
                        hit = hitTerrain;
                    }
                    else {
                        Cell tgtCellTerrain2 = isle.GetCellAtPosition( hit.collider.transform.position );
                        if (tgtCellTerrain2 == tgtCellTerrain) {
                            hit = hitTerrain;
                            tgtCell = tgtCellTerrain2;
                        }
                    }
                }

                // ignore player cell since it immediately covers the majority of the scene
                if ( tgtCell != null && tgtCell.type == Cell.eType.Player ) {
                    tgtCell = null;
                }

                Vector3 hitpos = hit.point;
                Vector3 hitnormal = hit.normal;

                // Hits farther than 30 units put the cursor 30 units ahead; comparing squared
                // lengths avoids a square root.
                if ( (hitpos - transform.position).sqrMagnitude > maxDist * maxDist ) {
                    // enforce maxDist
                    hitpos = transform.position + transform.forward * maxDist;
                }

                Quaternion hitrot = Quaternion.LookRotation( hitnormal, Vector3.up );

                cursor.transform.position = hitpos;
                cursor.transform.rotation = Quaternion.RotateTowards( cursor.transform.rotation, hitrot, 720f * dt );



                cursorFaceOn.transform.position = hitpos;
                cursorFaceOn.transform.LookAt( transform.position );


                // Effect id built from the truncated hit x and z, with the island size as row
                // stride, then doubled so feeding uses the even id and draining the odd one.
                // Example: size 64 and hit (3.7, 0, 5.2) give (3*64+5)*2 = 394 for feeding and 395
                // for draining.
                int instanceId = ((int)hit.point.x * isle.size + (int)hit.point.z)*2;

                Vector3 animalPosition = transform.position + Vector3.up * -0.2f;

                // lock on to target
                if ( tgtCell != null ) {
                    IslandGenerator island = hit.transform.gameObject.GetComponent<IslandGenerator>();
                    PickableObject pickable = hit.transform.gameObject.GetComponent<PickableObject>();

                    if ( pickable != null ) {
						// A pickable reacts only when its cell's ground position is above height
						// zero.
						if(isle.GetGroundPosPure(tgtCell).y > 0) {
							pickable.Highlight();
	                        if (annwnFPC != null) {
	                            annwnFPC.SetMagnetTarget(hit.collider.bounds.center, hitpos, input_feeding);
	                            setMagnet = true;
	                        }

							if( input_feeding ) {
	                            feeding = 2;
	                            
	                            energyCurrent += pickable.FeedEnergy( tgtCell );
	                            // Feeding a pickable never leaves the player below 0.5, because
	                            // energy below 0.5 is raised to 0.55.
	                            if(energyCurrent < 0.5f) {
	                                energyCurrent = 0.55f;
	                            }
	                        }
						}
                        
                    }
                    else if ( tgtCell.flat && island != null ) {
                        showHighlight = true;

                        Vector3 highlightPos = isle.GetGroundPosPure( tgtCell );
                        squareHighlight.transform.position = highlightPos;

                        squareHighlight.GetComponent<Ripple>().SetCurrentCell( tgtCell );

                        switch ( tgtCell.type ) {
                            case Cell.eType.Obelisk:
                                // read Lore
                                string refKey = menu.GetCurrentSave().FindLore( menu.GetActiveIsland(), -1 );
                                // The lore key found for the active island is extended with two
                                // suffixes to give the print and narrator keys.
                                string refKeyPrint = refKey + "_P";
                                string refKeyNarrator = refKey + "_N";

                                menu.RequestMessage( tgtCell, refKey, refKeyPrint, refKeyNarrator );
                            break;
                        }

                        // free
                        if( input_feeding ) {
                            // Feeding is refused when energy is 1 or less or the cell is a Hound
                            // or Watchman; the energy bar flashes red and the fail sound plays.
                            if( (energyCurrent <= 1f || tgtCell.type == Cell.eType.Hound || tgtCell.type == Cell.eType.Watchman)) {
                                menu.FlashEnergy(Color.red);
                                menu.PlaySFXLoop(ref sfxDrainFail, transform, 1f, 1f);
                            }
                            else {
                                menu.SetTutorialComplete(TutorialMessage.eTip.LMB);

                                // If feeding is still above zero, the previous frame also fed, so
                                // the start sound plays only on the first feeding frame.
                                if (feeding <= 0) {
                                    menu.PlaySFX(ref sfxFeedStart, transform.position, 0.5f);
                                }
                                menu.PlaySFXLoop( ref sfxFeedLoop, transform, 0.5f, 1f );
                                feeding = 2;
                                
                                if( tgtCell.type == Cell.eType.Player ) {
                                    // eject charge for recharge
                                    energyCurrent += ChargeTeleport();
                                }
                                else {
                                    // Each frame passes deltaTime times the save's feedSpeed to
                                    // FeedCell, and its return value is added to the player's
                                    // energy.
                                    energyCurrent += isle.FeedCell( tgtCell, Time.deltaTime * menu.GetCurrentSave().stats.feedSpeed);
                                }
                                // vfx
                                Vector3 pos = highlightPos + Vector3.up * -0.05f;
                                menu.fx.TriggerLooping(FxManager.eFx.energySurge, instanceId, animalPosition, pos);
                                gentleDrain = true;
                            }
                        }
                        else if ( input_draining ) {
                            if ( tgtCell.type != Cell.eType.Player ) {
                                // convert to energy, no damage
                                if ( tgtCell.energy > 0f ) {
                                    menu.SetTutorialComplete(TutorialMessage.eTip.RMB);

                                    if (draining <= 0) {
                                        menu.PlaySFX(ref sfxDrainStart, transform.position, 1f);
                                    }
                                    menu.PlaySFXLoop(ref sfxDrainLoop, transform, 1f, 1f);
                                    draining = 2;

                                    float drained = isle.DrainCell( tgtCell, Time.deltaTime * menu.GetCurrentSave().stats.drainSpeed );
                                    // At maxEnergy the drained amount is discarded and the bar
                                    // flashes the full colour; below it the whole amount is added,
                                    // so energy 24.9 plus 0.3 ends at 25.2.
                                    if(energyCurrent >= menu.GetCurrentSave().stats.maxEnergy) {
                                        menu.FlashEnergy( menu.energyFullColor );
                                    }
                                    else {
                                        energyCurrent += drained;
                                    }

                                    // vfx
                                    menu.fx.TriggerLooping(FxManager.eFx.energySurge, instanceId+1, highlightPos, animalPosition);
                                    gentleDrain = true;
                                }
                            }
                        }

                        if(annwnFPC != null) {
                            // gentleDrain is passed to the magnet target and is forced off when
                            // the line of sight to the cell is not clear.
                            if( menu.isle.TestLineOfSight(transform.position, tgtCell) != IslandGenerator.eLOS.Clear) {
                                gentleDrain = false;
                            }

                            annwnFPC.SetMagnetTarget(squareHighlight.transform.position, hitpos,gentleDrain);
                            setMagnet = true;
                        }
                    }
                    else {
                        tgtCell = null;
                    }
                }
                

            }
            else {
                Vector3 aimPos = transform.position + dir * maxDist;

                cursor.transform.position = aimPos;
                cursor.transform.LookAt( transform.position );

                cursorFaceOn.transform.position = aimPos;
                cursorFaceOn.transform.LookAt( transform.position );
            }

            if( !showHighlight ) {
                HideHighlight();
            }

            
            // The magnet is cleared on any frame where no branch above set a target.
            if ( !(setMagnet) && annwnFPC != null) {
                annwnFPC.ClearMagnetTarget();
            }
            
        }



        // UI update
        if ( feeding > 0 ) {
            fov += Time.deltaTime * 2f;
            vfxFeed.Play();
            vfxDrain.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            feeding--;
        }
        else if ( draining > 0 ) {
            fov += Time.deltaTime * 4f;
            vfxFeed.Stop(false, ParticleSystemStopBehavior.StopEmitting );
            vfxDrain.Play();
            draining--;
        } else {
            vfxFeed.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            vfxDrain.Stop(false, ParticleSystemStopBehavior.StopEmitting);

            // When idle and not attacked, energy eases toward the nearest whole number at up to 1
            // unit per second; 7.8 rises toward 8, 7.3 falls toward 7, and exactly 0.5 rounds
            // down.
            if( underAttack == 0 ) {
                // stabilize bar
                float fract = energyCurrent - Mathf.Floor( energyCurrent );
                if( fract > 0.5f ) {
                    energyCurrent += Mathf.Min( Time.deltaTime, 1f - fract );
                }
                else {
                    energyCurrent -= Mathf.Min( Time.deltaTime, fract );
                }
            }
            
            if( teleportCharge > 2.5f ) {
                ChargeTeleport();
            }
            else {
                // stabilize teleport charge bar
                float fract = teleportCharge - Mathf.Floor( teleportCharge );
                if( fract > 0.5f ) {
                    teleportCharge += Mathf.Min( Time.deltaTime, 1f - fract );
                }
                else {
                    teleportCharge -= Mathf.Min( Time.deltaTime, fract );
                }
            }
        }

        if ( teleportCharge > 0f ) {
            // Pitch rises by a third for each unit of charge.
            menu.PlaySFXLoop( ref sfxSoulCharge, transform, 1f + teleportCharge * 0.3333f, 1f );
        }

        UpdateFov();

        
        SetBokehEffects( 1f );
        

        if ( underAttack > 0 ) {
            underAttack--;
        }
	}

    public void SetHintComplete( Cell.eType type ) {
        if ( hintTriggered != null ) {
            // Does nothing before Init has created the array.
            hintTriggered[(int)type] = true;
        }
    }

    public void ResetHints() {
        if ( hintTriggered != null ) {
            for (int i = 0; i < hintTriggered.Length; i++ ) {
                hintTriggered[i] = false;
            }
        }
    }

    void UpdateFov() {
        if ( menu.GetState() == MenuManager.eState.Gameplay ) {
            float scroll = CrossPlatformInputManager.GetAxis("Zoom") * mouseSensivity;
            if( scroll != 0 ) {
                // A positive zoom axis narrows the view at 60 degrees per second per unit, scaled
                // by mouseSensivity; outside Gameplay the view widens at 6 degrees per second.
                fov -= scroll * Time.deltaTime * 60f;
            }
        }
        else {
            fov += Time.deltaTime * 6f;
        }

        if ( fov < fovMin ) {
            fov = fovMin;
        }
        if ( fov > fovMax ) {
            fov = fovMax;
        }

        // fovFocus 1 halves the angle, so 60 becomes 30, and 0.5 reduces it by 12.5%.
        cam.fieldOfView = fov * (1f - fovFocus * fovFocus * 0.5f);

        // With no focus, the camera pitches by a quarter of its field of view, so 60 degrees gives
        // -15; full focus levels it.
        cam.transform.localEulerAngles = new Vector3( cam.fieldOfView * -0.25f * (1f - fovFocus * fovFocus), 0f, 0f );

        if ( fovFocus > 0f ) {
            // Focus decays at one unit per second and stops at exactly zero.
            fovFocus -= Mathf.Min( Time.deltaTime, fovFocus );
        }
    }

    public float GetZoomScale() {

        const float scale = 0.4f;

        // At fov 60 the result is about 0.35.
        return Mathf.Sin( Mathf.Deg2Rad * fov ) * scale;
    }

    void OnGUI() {
        // Screenshot mode suppresses all of the HUD drawing.
        if( AnnwnFirstPersonController.s_ScreenShotMode ) {
            return;
        }

        menu.GuiEnergy( energyCurrent, underAttack > 0 );
        menu.GuiTimer( timeInLevel );
        menu.GuiTutorial();
    }
}
