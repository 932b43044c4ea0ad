/*
 * Five public fields hold the watchmen's tuning with their defaults, and each getter returns its
 * field as is, so a value changed on the component is what callers read next; nothing here checks
 * or clamps the numbers.
 */
using UnityEngine;

/// <summary>
/// Tuning values for the watchmen.
/// </summary>
public class Balance : MonoBehaviour {
    [Tooltip("Cells holding more energy than this are seen by watchmen")]
    public float watchmanEnergyThreshold = 1.5f;
    [Tooltip("Width of the watchman's view cone, in degrees")]
    public float watchmanFov = 45f;
    [Tooltip("Degrees per second")]
    public float watchmanTurnSpeed = 20f;
    [Tooltip("Degrees per second")]
    public float watchmanPitchSpeed = 30f;
    [Tooltip("Energy per second drained from a seen cell")]
    public float watchmanDrainSpeed = 0.75f;

    public float GetWatchmanEnergyThreshold() {
        return watchmanEnergyThreshold;
    }

    public float GetWatchmanFov() {
        return watchmanFov;
    }

    public float GetWatchmanTurnSpeed() {
        return watchmanTurnSpeed;
    }

    public float GetWatchmanPitchSpeed() {
        return watchmanPitchSpeed;
    }

    public float GetWatchmanDrainSpeed() {
        return watchmanDrainSpeed;
    }
}
