/*
 * Makes an object that the player can charge by aiming at it. PlayerPicker calls Highlight and
 * FeedEnergy on each frame the object is targeted. Each call sets a two-frame counter that Update
 * counts down, so the effect lasts only while the calls keep coming. Fed energy grows with frame
 * time and, once above 1, triggers Activate; when feeding stops it drains back. Highlight strength
 * eases toward 1 or 0 and scales a pulsing highlight object.
 */
using UnityEngine;
using Rewired;

public class PickableObject : MonoBehaviour {

	public enum ePickableType {
		Totem,
		Obelisk,
		Platform,
	}

    public ePickableType type;
    public GameObject highlightObj;
    private float highlightScale = 1f;

    private float energy;
    private float highlightStrength;

    private int highlighted;
    private int feeding;

    private Cell cell;
    private IslandGenerator isle;
    private MenuManager menu;
    private PlayerPicker picker;
	

	// Use this for initialization
	void Start () {
		FixRefs();
        if (highlightObj != null) {
            highlightScale = highlightObj.transform.localScale.x;
        }
	}

    void OnEnable() {
        FixRefs();
    }

    /// <summary>
    /// References are resolved lazily by searching the scene whenever one is still missing; menu is
    /// resolved before picker because picker is read from it.
    /// </summary>
    void FixRefs() {
        GameObject go = null;
        if (isle == null) {
            go = GameObject.Find("World");
            isle = go.GetComponent<IslandGenerator>();
        }
        if (menu == null) {
            go = GameObject.Find("Menu");
            if (go) {
                menu = go.GetComponent<MenuManager>();
            }
        }
        if (picker == null) {
            picker = menu.playerPicker;
        }
    }

    public float FeedEnergy(Cell c) {

        cell = c;
        feeding = 2;
        // Called from PlayerPicker.Update, so continuous feeding adds about one unit per second.
        energy += Time.deltaTime;
        
        // Activate fires on every call while energy stays above 1; the Totem branch locks feeding
        // input until the button is released.
        if (energy > 1f) {
            Activate();
        }

        // Returns zero, so the caller's energy sum is not changed by feeding this object.
        return 0;
    }

    public void Highlight() {
        highlighted = 2;
    }

    public void Activate() {
		switch (type) {
		case ePickableType.Totem:
			menu.SetTutorialComplete(TutorialMessage.eTip.AimAtSkull);
			picker.LockInputFeeding();
			isle.SetCell(cell, Cell.eType.Player, false);
			break;
		default:
                break;
		}
	}

	// Update is called once per frame
	void Update () {
        FixRefs();

        // Each FeedEnergy call sets feeding to 2, so energy only starts to decay after frames pass
        // without feeding.
        if (feeding > 0) {
            feeding--;
        }
        else if (energy > 0f) {
            energy -= Time.deltaTime;
        }

        if (energy > 0f && picker) {
            picker.FocusFov(energy);
        }

        // Highlighting
        if (highlighted > 0) {
            highlighted--;
            highlightStrength = Mathf.MoveTowards(highlightStrength, 1f, Time.deltaTime * 4f);
        }
        else {
            highlightStrength = Mathf.MoveTowards(highlightStrength, 0f, Time.deltaTime * 4f);
        }

        if (highlightObj) {
            if (highlightStrength > 0f) {
                // Ease-out curve: strength 0.5 gives 1 - 0.25 = 0.75, which then wobbles by up to
                // 10% with a sine of level time.
                float t = 1f - (1f - highlightStrength) * (1f - highlightStrength);
                t *= 1f + 0.1f * Mathf.Sin( Time.timeSinceLevelLoad );

                highlightObj.transform.localScale = Vector3.one * highlightScale * t;

                highlightObj.SetActive( true );
            }
            else {
                highlightObj.SetActive( false );
            }
        }

	}
}
