namespace Assets.Model.Base.Gameplay.Quests.Events
{
    /// <summary>
    /// A tab of the missions that quest events are filtered by.
    /// </summary>
    public enum MissionTab
    {
        GlobalEvents
    }
}
