namespace Assets.Model.Base.Gameplay.Messages.Data
{
    /// <summary>
    /// Message count of one adviser group, as the user refresh reply (key "s") lists them. The
    /// repository keeps every message itself, so nothing reads the counts.
    /// </summary>
    public class GroupCounter
    {
    }
}
