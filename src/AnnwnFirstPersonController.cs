/*
 * Turns the player rig from the mouse. UpdateManual adds the look axes, scaled by the save's
 * sensitivity and Y sign, to yaw and pitch, and eases both toward the magnet target while pull is
 * set. Apply then puts yaw on the rig and clamped pitch on the head. LookAt aims both angles at a
 * point. With no Update of its own, mouse look runs only when its owner calls UpdateManual.
 */
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

/// <summary>
/// Mouse look for the player rig: yaw turns the rig, pitch turns the head. A magnet target set to
/// pull draws the view toward it.
/// </summary>
public class AnnwnFirstPersonController : MonoBehaviour {
    public static bool s_ScreenShotMode = false;

    public Transform head;
    [Tooltip("Degrees turned per unit of mouse movement at full sensitivity")]
    public float lookSpeed = 2f;
    [Tooltip("How fast the magnet turns the view, scaled by the save's magnet strength")]
    public float magnetSpeed = 3f;
    public float pitchLimit = 80f;

    float yaw;
    float pitch;
    bool magnetPull;
    Vector3 magnetTarget;

    void Start() {
        yaw = transform.localEulerAngles.y;
    }

    public void UpdateManual() {
        SaveGame save = MenuManager.menu.GetCurrentSave();
        float sens = save.sensitivity * lookSpeed;
        yaw += CrossPlatformInputManager.GetAxis("Mouse X") * sens;
        pitch -= CrossPlatformInputManager.GetAxis("Mouse Y") * sens * (save.invertY ? -1f : 1f);

        if (magnetPull) {
            float targetYaw, targetPitch;
            AnglesTo(magnetTarget, out targetYaw, out targetPitch);
            // Clamped so a long frame stops at the target instead of overshooting; strength 1 at
            // 1/60 s gives 0.05, closing 5% of the gap per frame.
            float t = Mathf.Clamp01(save.magnetStrength * magnetSpeed * Time.deltaTime);
            yaw += AngleTo(yaw, targetYaw) * t;
            pitch += AngleTo(pitch, targetPitch) * t;
        }
        Apply();
    }

    static float AngleTo(float from, float to) {
        // Signed shortest turn from one angle to another, in -180..180; C#'s % keeps the sign,
        // hence the +540. From 350 to 10: -340 becomes 200, then 20.
        return ((to - from) % 360f + 540f) % 360f - 180f;
    }

    void AnglesTo(Vector3 target, out float targetYaw, out float targetPitch) {
        Vector3 d = target - head.position;
        targetYaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
        targetPitch = -Mathf.Atan2(d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg;
    }

    void Apply() {
        pitch = Mathf.Clamp(pitch, -pitchLimit, pitchLimit);
        transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        head.localRotation = Quaternion.Euler(pitch, 0f, 0f);
    }

    public void SetMagnetTarget(Vector3 target, Vector3 hit, bool pull) {
        magnetTarget = target;
        magnetPull = pull;
    }

    public void ClearMagnetTarget() {
        magnetPull = false;
    }

    public void LookAt(Vector3 target) {
        AnglesTo(target, out yaw, out pitch);
        Apply();
    }
}
