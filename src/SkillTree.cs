using System;

/// <summary>
/// One branch of the skill tree: skills[0] is the owned base, each later tier costs and gives more.
/// </summary>
[Serializable]
public class SkillTree {
    public Skill[] skills;

    public SkillTree(string name, eSkill type, int[] costs, float[] values) {
        skills = new Skill[values.Length];
        for (int i = 0; i < values.Length; i++) {
            skills[i] = new Skill(name, type, costs[i], values[i]);
        }
    }
}
