/// <summary>
/// Kinds of skill a Skill and its SkillTree tiers carry.
/// </summary>
public enum eSkill {
    Feed,
    Drain,
    Capacity
}
