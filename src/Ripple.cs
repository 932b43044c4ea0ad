/*
 * Animates an object with a sine of level time. By default it bobs the object's position around
 * where it started. When stretch is set, it instead scales the height by the energy of the cell
 * given to SetCurrentCell, with Perlin jitter mixed in by the menu's energy jitter value.
 */
using UnityEngine;

public class Ripple : MonoBehaviour {

    public float rippleScale = 0.1f;
    public float rippleSpeed = 3f;

    public bool stretch;

    private Vector3 startPos;
    private Cell currentCell;

	// Use this for initialization
	void Start () {
        startPos = transform.position;
	}

    public void SetCurrentCell( Cell c ) {
        if ( currentCell != c ) {
            currentCell = c;
            // Calling Update at once applies the new scale in the same frame the cell changes.
            Update();
        }
    }

	// Update is called once per frame
	void Update () {
        if( stretch ) {
            Vector3 vStartScale = Vector3.one;
            if ( currentCell != null ) {
                // Height is energy plus 0.01, clamped to 0..5, so energy 2 gives 2.01; with no
                // cell the height stays 1.
                vStartScale.y = Mathf.Clamp( currentCell.energy * 1f + 0.01f, 0f, 5f );

                if ( MenuManager.menu.GetEnergyJitter() > 0f ) {
                    float noise = Mathf.PerlinNoise( Time.timeSinceLevelLoad * 18f, 0f );
                    float noiseT = MenuManager.menu.GetEnergyJitter();

                    // A jitter of 0 keeps the height as it is, while 1 replaces the factor with
                    // the noise value.
                    float t = Mathf.Lerp( 1f, noise, noiseT );

                    vStartScale.y *= t;
                }
            }
            vStartScale.y *= 1f + Mathf.Sin( Time.timeSinceLevelLoad * rippleSpeed ) * rippleScale;

            transform.localScale = vStartScale;
        }
        else {
            Vector3 pos = startPos;

            pos.y += Mathf.Sin( Time.timeSinceLevelLoad * rippleSpeed ) * rippleScale;

            transform.position = pos;
        }
	}
}
