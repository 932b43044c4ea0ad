using System;
using UnityEngine;

/// <summary>
/// One square of the island grid. Its type says what stands on it, its energy how grown that is.
/// Cells sort by ground height, lowest first.
/// </summary>
public class Cell : IComparable<Cell> {
    public enum eType {
        Null = -1,
        Player,
        Watchman,
        Hunter,
        Hound,
        Totem,
        Tree,
        Sapling,
        Rock,
        Obelisk,
        Cairn,
        TotemShadow,
        fxThresholdRipple
    }

    public eType type = eType.Null;
    public float energy;
    public GameObject occupier;
    public bool flat;
    public int touchedTicker;

    Vector3 groundPos;

    public void Init() {
        Flush();
        flat = false;
        touchedTicker = 0;
        groundPos = Vector3.zero;
    }

    public void Flush() {
        type = eType.Null;
        energy = 0f;
        occupier = null;
    }

    public void SetGroundPos(Vector3 pos) {
        groundPos = pos;
    }

    public Vector3 GetGroundPos() {
        return groundPos;
    }

    public int CompareTo(Cell other) {
        return groundPos.y.CompareTo(other.groundPos.y);
    }
}
