namespace Assets.Model.Base.Gameplay.Messages.Data
{
    /// <summary>
    /// What a news item's "go to" button does: the type picks the screen, the arguments its target
    /// (a building type, a quest, a tab, a URL).
    /// </summary>
    public class ClientAction
    {
        [Json("t")] public ClientActionType Type;
        [Json("i")] public int? ArgInt;
        [Json("j")] public int? ArgInt2;
        [Json("s")] public string ArgStr;
    }
}
