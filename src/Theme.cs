/*
 * Serializable set of two check colours, a rock colour and rock prefabs, by default none.
 */
using System;
using UnityEngine;

[Serializable]
public class Theme {
    public Color colorCheckA = new Color(0.35f, 0.6f, 0.3f);
    public Color colorCheckB = new Color(0.3f, 0.5f, 0.25f);
    public Color colorRock = new Color(0.45f, 0.42f, 0.4f);
    public GameObject[] rocks = new GameObject[0];
}
