using System;
using UnityEngine;

[Serializable]
public class Island {
    public int idx;
    public int seed;
    public float difficulty;
    /// <summary>
    /// The story fragment whose obelisk stands here, or -1 for none.
    /// </summary>
    public int obelisk = -1;
    public bool boss;
    /// <summary>
    /// Position on the campaign map, each axis in -1..1.
    /// </summary>
    public Vector2 coords;
    /// <summary>
    /// Linked island indices, -1 for an unused link.
    /// </summary>
    public int[] connections;
}
