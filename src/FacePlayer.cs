using UnityEngine;

/// <summary>
/// Turns this object about the vertical axis to face the player, offset by delta degrees.
/// </summary>
public class FacePlayer : MonoBehaviour {
    public float delta = 0f;

    Transform playerTransform;

    void Update() {
        if (playerTransform == null) {
            GameObject plrGo = GameObject.FindGameObjectWithTag("Player");
            if (plrGo == null) {
                return;
            }
            playerTransform = plrGo.transform;
        }

        Vector3 dir = playerTransform.position - transform.position;
        dir.y = 0f;
        if (dir.sqrMagnitude > 0f) {
            Quaternion look = Quaternion.LookRotation(dir);
            look.eulerAngles = new Vector3(0f, look.eulerAngles.y + delta, 0f);
            transform.rotation = look;
        }
    }
}
