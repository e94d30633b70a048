namespace Assets.Model.Base.Gameplay.Skills
{
    /// <summary>
    /// Skill type ids come from the static data; NonExists is the unset id (0) of an item that
    /// shows no real skill.
    /// </summary>
    public enum SkillTypeId
    {
        NonExists = 0
    }
}
