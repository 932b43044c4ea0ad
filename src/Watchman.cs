/*
 * Drives a sentry on the island grid. Each frame it sweeps its eye, scans the cells inside its
 * spotlight cone, and then drains energy from a cell it sees clearly, spawns a hound near a partly
 * covered one, or dims out once its own cell's energy falls. Fixup takes scene references from the
 * object named "Menu" and the object tagged "Player", and Update calls it again until they are
 * found. Update runs the state machine and then eases the eye light's spot angle, intensity and
 * colour toward the targets the current state set. Watching fills drainCell, Draining and
 * SummonHounds use it, and ignoreCell holds a cell that hounds were already summoned against.
 */
using UnityEngine;


[RequireComponent(typeof(AudioSource))]
public class Watchman : MonoBehaviour {
	private enum eState {
		Init,
		Watching,
		Focusing,
		Draining,
		SummonHounds,
		Dying,
	}
	
	/// <summary>
	/// Only Watchman gets the boss crown; Hound never yaws while watching and never summons hounds.
	/// </summary>
	public Cell.eType type = Cell.eType.Watchman;
	public Transform	eyeTransform;
	public Transform    playerTransform;
	public Light		underlight;
	public bool			ignorePlayer;

	public Color colorWatching;
	public Color colorDraining;
	public AudioClip[] 	clipStingSeen;
	public AudioClip	clipLoopDraining;
	public AudioClip	clipLoopPresence;
	public AudioClip    clipStingDeath;

	/// <summary>
	/// Init lasts one frame, because Update's Init case moves straight to Watching.
	/// </summary>
	eState state = eState.Init;
	Light eyeLight;
	Transform crown;
	Quaternion eyeDefaultRot;

	/// <summary>
	/// The live values move toward the tgt values in Update, so light changes fade instead of
	/// snapping.
	/// </summary>
	float focusWeight = 0.0f;
	float liveSpotAngle = 45.0f;
	float tgtSpotAngle = 45.0f;
	float liveIntensity = 1.0f;
	float tgtIntensity = 1.0f;

	float drainPool = 0f;
	/// <summary>
	/// SetState resets this and Update adds frame time to it; SummonHounds uses it for its wave and
	/// its 3.5 second timeout.
	/// </summary>
	float timeInState = 0f;

	PlayerPicker plr;
	MenuManager menu;
	Balance balance;
	Cell drainCell;
	Cell feedCell;
	Cell myCell;
	Cell ignoreCell;

	bool fixupComplete = false;

	void Start() {
		eyeDefaultRot = eyeTransform.localRotation;
		Fixup();
	}

	/// <summary>
	/// Runs once per enable; clears fixupComplete again while the player, picker or balance is
	/// still missing, so the next Update retries the lookup. The state goes back to Init only on
	/// enable, so a retry does not break off draining, summoning or dying.
	/// </summary>
	void Fixup() {
		if (fixupComplete) return;
		fixupComplete = true;

		eyeLight = eyeTransform.GetComponent<Light>();
		GameObject plrGo = GameObject.FindGameObjectWithTag("Player");
		if (plrGo) playerTransform = plrGo.transform;
		if (playerTransform == null) fixupComplete = false;
		
		GameObject obj = GameObject.Find("Menu");
		if (obj) {
			menu = obj.GetComponent<MenuManager>();
			plr = menu.playerPicker;
			balance = menu.balance;
			// The direction runs from the player to this object with height removed, so the sentry
			// starts out facing away from the player.
			Vector3 tgt = menu.player.transform.position;
			Vector3 lookDir = gameObject.transform.position - tgt;
			lookDir.y = 0;
			Quaternion targetRot = new Quaternion();
			targetRot.SetLookRotation(lookDir);
			transform.rotation = targetRot;
		}
		if (plr == null || balance == null || menu == null) fixupComplete = false;

		// Putting this object into its grid cell lets the island treat the cell as occupied.
		myCell = menu.isle.GetCellAtPosition(transform.position);
		if (myCell != null && myCell.occupier == this.gameObject) {
			menu.isle.UpdateCell(myCell, true);
		}

		crown = gameObject.transform.Find("watchman_model/particle_crown");
		if (crown) {
			bool enableCrown = false;
			if (type == Cell.eType.Watchman) {
				int islandId = menu.GetActiveIsland();
				// The crown is only lit on the active island's boss entry, and only when the
				// campaign reports an active island (id >= 0).
				if (islandId >= 0 && menu.campaign.islandList[islandId].boss) {
					enableCrown = true;
				}
			}
			crown.gameObject.SetActive(enableCrown);
		}
	}

	void OnEnable() {
        fixupComplete = false;
		state = eState.Init;
        Fixup();
	}

	/// <summary>
	/// Walks every grid cell, skipping hounds, watchmen, hunters and cells whose energy is at or
	/// below the balance threshold. It returns the first cell inside the horizontal cone that has
	/// clear or partial line of sight, and sets partialCover to match. The cone test ignores
	/// height, and angle is the full width: a 45 degree spot accepts cells within 22.5 degrees of
	/// the flattened look direction.
	/// </summary>
	Cell ScanForCell(Vector3 lookPos, Vector3 lookdir, float angle, out bool partialCover) {
		Vector3 delta   = Vector3.zero;
		Vector3 myDir   = lookdir;
		float minThr    = balance.GetWatchmanEnergyThreshold();

		myDir.y         = 0;
		partialCover    = false;

		bool found      = false;

		Cell t          = null;

		for (int z = 0; z < menu.isle.size; z++) {
			for (int x = 0; x < menu.isle.size; x++) {
				t = menu.isle.cells[x * menu.isle.size + z];
				if (t != null) {
					if (t.type != Cell.eType.Hound &&
						t.type != Cell.eType.Watchman &&
						t.type != Cell.eType.Hunter &&
						t.energy > minThr) {
						Vector3 tgtPos = menu.isle.GetGroundPosPure(t);
						delta = tgtPos - lookPos;
						Vector3 flatDelta = delta;
						flatDelta.y = 0f;
						if (Vector3.Angle(flatDelta, myDir) < angle * 0.5f) {
							// A cell already summoned against is not targeted again; break only
							// leaves the x loop, so later rows are still scanned.
							if (t == ignoreCell) {
									found = true;
									break;
							} else {
								switch (menu.isle.TestLineOfSight(lookPos, t)) {
									case IslandGenerator.eLOS.Clear:
										partialCover = false;
										return t;
									case IslandGenerator.eLOS.PartialCover:
										partialCover = true;
										return t;
									// Hidden cells are passed over and the scan goes on.
									case IslandGenerator.eLOS.Hidden:
										break;
								}
							}
						}
					}
				}
			}
		}
		// Once the ignored cell is out of the cone for a whole scan, it may be targeted again.
		if (!found)
			ignoreCell = null;
		return null;
	}
	
	/// <summary>
	/// timeInState is only reset, and the death sting only played, on a real change, so calling
	/// this every frame with the same state does nothing.
	/// </summary>
	void SetState(eState s) {
		if (s != state) {
			state = s;
			timeInState = 0f;
			if (state == eState.Dying) {
				menu.PlaySFX(ref clipStingDeath, transform.position, 1f);
			}
		}
	}

	void Update () {
		float delta;
		float turnSpeed;
		float pitchSpeed;
		bool partialCover;
		
		Fixup();
		tgtSpotAngle = balance.GetWatchmanFov();
		tgtIntensity = 1f;
		turnSpeed = balance.GetWatchmanTurnSpeed() * Time.deltaTime;
		pitchSpeed = balance.GetWatchmanPitchSpeed() * Time.deltaTime;

		if (menu.IsInTutorial()) {
			turnSpeed = 0f;
		}
		// This check runs every frame. No case in the switch leaves Dying, so the light fades to
		// zero and stays there.
		if (myCell.energy < 0.5f) {
			SetState(eState.Dying);
		}

		switch (state)
		{
			case eState.Init:
				SetState(eState.Watching);
				break;
			case eState.Watching:
				if (playerTransform == null) {
					GameObject plrGo = GameObject.FindGameObjectWithTag("Player");
					if (plrGo) playerTransform = plrGo.transform;
				}
				if (type != Cell.eType.Hound) {
					transform.Rotate(0, turnSpeed, 0);
				}

				partialCover = false;
				drainCell = ScanForCell(eyeTransform.position, eyeTransform.forward, liveSpotAngle, out partialCover);

				// If eyeball is pointing straight down force eye back up
				delta = Vector3.Angle(Vector3.down, eyeTransform.forward) - 55.0f;
				// This pulls the eye toward 55 degrees from straight down. At 60 degrees delta is
				// 5 and the factor clamps to 1 (full speed); at 55.5 degrees the factor is 0.25.
				if (delta < 0.0f) {
					eyeTransform.Rotate(-pitchSpeed * Mathf.Min(1.0f, -delta * 0.5f), 0, 0);
				}
				else {
					eyeTransform.Rotate(pitchSpeed * Mathf.Min(1.0f, delta * 0.5f), 0, 0);
				}
				// Targets only trigger a reaction during gameplay, with a player present and
				// ignorePlayer off.
				if (!ignorePlayer && playerTransform != null && menu.GetState() == MenuManager.eState.Gameplay) {
					if (drainCell != null) {
						// A partly covered target calls for hounds; a clear target plays a seen
						// sting and starts draining.
						if (partialCover) {
							if (type != Cell.eType.Hound) {
								SetState(eState.SummonHounds);
							}
						}
						else {
							if (clipStingSeen.Length > 0 && drainCell.occupier != null) {
								menu.PlaySFX(ref clipStingSeen[Random.Range(0, clipStingSeen.Length)], drainCell.occupier.transform.position, 1f);
							}
							SetState(eState.Draining);
						}
					}
				}
				break;
			case eState.Focusing:
				break;
			case eState.Draining: {
					if (drainCell != null) {
						float watchrate = turnSpeed * 3.0f;
						Vector3 tgtPos = menu.isle.GetGroundPosPure(drainCell);
						Vector3 lookDelta = tgtPos;
						lookDelta.y += 0.1f;
						// The target point is taken in eye space. Its x sign yaws the body and its
						// y sign pitches the eye, each scaled by min(1, offset), so small offsets
						// turn slowly.
						Vector3 tgtLook = eyeTransform.InverseTransformPoint(lookDelta);

						if (tgtLook.x > 0) {
							this.transform.Rotate(0, watchrate * Mathf.Min(1.0f, tgtLook.x), 0);
						}
						else {
							this.transform.Rotate(0, -watchrate * Mathf.Min(1.0f, -tgtLook.x), 0);
						}

						if (tgtLook.y > 0) {
							eyeTransform.Rotate(-watchrate * Mathf.Min(1.0f, tgtLook.y), 0, 0);
						}
						else {
							eyeTransform.Rotate(watchrate * Mathf.Min(1.0f, -tgtLook.y), 0, 0);
						}

						tgtSpotAngle = 5;
						tgtIntensity = 3;

						Vector3 eyePos = eyeTransform.position;
						IslandGenerator.eLOS los = menu.isle.TestLineOfSight(eyePos, drainCell);
						// Draining goes on while the target has at least 1 energy and clear sight,
						// or without condition in GameOver; otherwise the sentry returns to
						// Watching and forgets both cells.
						if (menu.GetState() == MenuManager.eState.GameOver || (drainCell.energy >= 1.0f && los == IslandGenerator.eLOS.Clear)) {

							if (drainCell.occupier != null) {
								menu.PlaySFXLoop(ref clipLoopDraining, drainCell.occupier.transform, 1f, 1.0f);
							}

							if (drainCell.type == Cell.eType.Player) {
								menu.SetKilledBy(this.transform);
								if (menu.GetState() != MenuManager.eState.Gameplay && menu.GetState() != MenuManager.eState.GameOver) {
									menu.isle.SetCell(drainCell, Cell.eType.Tree, true);
								}
							}
							
							// Frame time times the balance drain speed and two picker factors; for
							// example 0.02 s times 0.5, with both factors at 1, drains 0.01 this
							// frame.
							float rate = Time.deltaTime * balance.GetWatchmanDrainSpeed() * plr.GetDrainDifficulty() * plr.GetDrainResistance();
							float outBounty = menu.isle.DrainCell(drainCell, rate);

							// fx
							int locationSeed = (int)this.transform.position.x * menu.isle.size + (int)this.transform.position.z;
							int cellSeed = (int)tgtPos.x * menu.isle.size + (int)tgtPos.z;
							menu.fx.TriggerLooping(FxManager.eFx.energySurge, locationSeed * cellSeed, tgtPos, eyePos);

							// One feed cell is picked over a wide height range and receives the
							// drained bounty until its energy goes above 1; then a new one is
							// picked on a later frame.
							if (feedCell == null) {
								feedCell = menu.isle.ScanForEmptyCell(-9999f, 9999f);
							}
							if (feedCell != null) {
								menu.isle.FeedCell(feedCell, outBounty);
                                if (feedCell.energy > 1f) {
									feedCell = null;
                                }
							}
						}
						else {
							SetState(eState.Watching);
							drainCell = null;
							ignoreCell = null;
						}
					} else {
						SetState(eState.Watching);
					}
				}
				break;
			case eState.SummonHounds: {
				// Do a look-at dance, looking at the position where we want to spawn the hound
				
				float wave = Mathf.Cos(timeInState*270f*Mathf.Deg2Rad);
				float watchrate = turnSpeed * 3.0f;
				Vector3 tgtPos = menu.isle.GetGroundPosPure(drainCell);
				tgtPos.y += 0.5f + 0.5f * wave;
				Vector3 tgtLook = eyeTransform.InverseTransformPoint(tgtPos);

				if (tgtLook.x > 0) {
					this.transform.Rotate(0, watchrate * Mathf.Min(1.0f, tgtLook.x), 0);
				} else {
					this.transform.Rotate(0, -watchrate * Mathf.Min(1.0f, -tgtLook.x), 0);
				}

				if (tgtLook.y > 0) {
					eyeTransform.Rotate(-watchrate * Mathf.Min(1.0f, tgtLook.y), 0, 0);
				} else {
					eyeTransform.Rotate(watchrate * Mathf.Min(1.0f, -tgtLook.y), 0, 0);
				}

				if (drainCell.occupier) {
					menu.PlaySFXLoop(ref clipLoopDraining, drainCell.occupier.transform, 1f, 0.5f + 0.5f * wave);
				}

				tgtSpotAngle = 5;
				tgtIntensity = 3;

				// If the target cell's occupier is gone, summoning stops.
				if (!drainCell.occupier) {
					// Cold feet, return to normal
					SetState(eState.Watching);
					drainCell = null;
				} else if (timeInState > 3.5f) {
					Vector3 cellPos = menu.isle.GetGroundPosPure(drainCell);
					Cell neighbour = null;
					float neighY = cellPos.y - 0.01f;
					float startY = cellPos.y + 1.9f;
					float endY = cellPos.y - 1.1f;
					// This tries three heights relative to the cell, +1.9, +0.9 and -0.1, and
					// stops at the first empty cell found within 10 units.
					for (neighY = startY; neighY > endY; neighY--) {
						neighbour = menu.isle.ScanForEmptyCellNearby(neighY, 9999f, cellPos, 10f, true);
						if (neighbour != null) {
							break;
						}
					}
					if (neighbour != null) {
						menu.isle.SetCell(neighbour, Cell.eType.Hound, true);
						Vector3 hPos = menu.isle.GetGroundPosPure(neighbour);

						Vector3 lookDir = cellPos - hPos;
						lookDir.y = 0;
						// The new hound faces the target cell horizontally.
						neighbour.occupier.transform.forward = lookDir;
						
						plr.SetHintComplete(Cell.eType.Hound);
					}
					// Remembering the cell stops it from starting another summon while it stays in
					// view.
					ignoreCell = drainCell;
					SetState(eState.Watching);
					drainCell = null;
				}
				}
				break;
			case eState.Dying:
				tgtSpotAngle = 60f;
				tgtIntensity = 0f;
				break;
		}

		timeInState += Time.deltaTime;

		// The spot narrows at 20 degrees per second and widens at 10; for example, going from 45
		// to 5 takes 2 s.
		delta = 10;
		if (liveSpotAngle > tgtSpotAngle) {
			delta *= 2;
		}

		// focusWeight takes 1 s to reach full drain colour in Draining and 1 s to fade back;
		// intensity also moves 1 unit per second.
		focusWeight = Mathf.MoveTowards(focusWeight, state == eState.Draining ? 1 : 0.0f, Time.deltaTime);
		liveSpotAngle = Mathf.MoveTowards(liveSpotAngle, tgtSpotAngle, delta * Time.deltaTime);
		liveIntensity = Mathf.MoveTowards(liveIntensity, tgtIntensity, Time.deltaTime);
		eyeLight.spotAngle = liveSpotAngle;
		eyeLight.intensity = liveIntensity;
		eyeLight.color = Color.Lerp(colorWatching, colorDraining, focusWeight);
		underlight.color = eyeLight.color;
	}
}
