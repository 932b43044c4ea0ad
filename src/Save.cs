/*
 * Serializable data classes for saved progress. They cover player stats with their default values,
 * per-level flags, timing records, and lore entries that hold nested sub-entries.
 */
using System;

using Rewired;

using UnityEngine;
using UnityEngine.Audio;
[Serializable]
public class Stats
{
    public int darkResistance = 0;
    public float drainResistance = 1f;
    public float teleportCharge = 1f;
    public float drainSpeed = 1f;
    public float feedSpeed = 1f;
    public float maxEnergy = 25f;

    /// <summary>
    /// Restores the same values the field initializers give, so an existing instance can be reset.
    /// </summary>
    public void Init()
    {
        drainResistance = 1f;
        teleportCharge = 1f;
        drainSpeed = 1f;
        feedSpeed = 1f;
        darkResistance = 0;
        maxEnergy = 25;
    }
}


[Serializable]
public class LevelStatus
{
	public bool locked;
	public bool completed;
    public bool lorePresent;
}


[Serializable]
public class TimeEntry
{
    public float time;
    public float difficulty;
    public int seed;
}


[Serializable]
public class Lore
{
    public string text;
    public int foundOnIsland;
    public bool expanded;

    public SubLore[] childLore;

    public bool IsUnlocked()
    {
        // foundOnIsland -1 means the entry has not been found; any other value, including 0,
        // counts as unlocked.
        return (foundOnIsland != -1);
    }
}

[Serializable]
public class SubLore
{
    public string text;
    public int foundOnIsland;
    public bool IsUnlocked()
    {
        return (foundOnIsland != -1);
    }
}
