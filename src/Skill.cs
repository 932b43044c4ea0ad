using System;

[Serializable]
public class Skill {
    /// <summary>
    /// String table key of the skill's label.
    /// </summary>
    public string name;
    public eSkill type;
    public int cost;
    public float value;

    public Skill(string name, eSkill type, int cost, float value) {
        this.name = name;
        this.type = type;
        this.cost = cost;
        this.value = value;
    }
}
