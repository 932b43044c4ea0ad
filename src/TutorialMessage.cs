/*
 * Pairs a tutorial tip identifier with its text and a completion flag; SetComplete sets the flag,
 * IsComplete reads it, and Reset clears it.
 */
using System;
using UnityEngine;

[Serializable]
public class TutorialMessage {
    public enum eTip
    {
        CannotMove,
        LookAround,
        LookForWatcher,
        DrainsEnergy,
        AimAtTiles,
        LMB,
        RMB,
        Upgrade123,
        StackRocks,
        AimAtSkull,
        AscendAndDefeat,
        HuntBegins,
        none
    }
   public TutorialMessage.eTip tip;
   public string str;
   /// <summary>
   /// Private and lacking SerializeField, so Unity does not serialize this flag.
   /// </summary>
   bool completed;

    public void SetComplete() {
        this.completed = true;
    }

    public bool IsComplete() {
        return this.completed;
    }

    public void Reset() {
        this.completed = false;
    }
}
