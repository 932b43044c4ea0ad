using System;
using UnityEngine;

[Serializable]
public class IsleEnvironment {
    /// <summary>
    /// Environments are listed in this order, so each hazard is also its environment's index.
    /// </summary>
    public enum eHazard {
        None,
        EnergyDrain,
        Earthquake,
        Lightning,
        Obelisk
    }

    public string name;
    public GameObject environment;
    public GameObject particles;
    public Color fogColor = Color.gray;
    public float fogDensity = 0.01f;
    public Material landscapeMtl;
    public eHazard hazard = eHazard.None;
    public AudioClip sfxAmbientLoop;
    public AudioClip sfxEventPrimary;
    public AudioClip sfxEventSecondary;
}
