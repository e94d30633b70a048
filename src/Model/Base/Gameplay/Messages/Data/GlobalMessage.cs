namespace Assets.Model.Base.Gameplay.Messages.Data
{
    /// <summary>
    /// A news item sent to every player, with an optional discussion link and action.
    /// </summary>
    public class GlobalMessage
    {
        [Json("i")] public int Id;
        [Json("t")] public GlobalMessageType Type;
        [Json("h")] public string Header;
        [Json("x")] public string Text;
        [Json("p")] public string PathToImage;
        [Json("v")] public string PathToPreviewImage;
        [Json("d")] public GlobalMessageDiscussion Discussion;
        [Json("a")] public ClientAction ActionOnRead;
    }

    /// <summary>
    /// The forum thread of a news item, shown from MinUserLevel on.
    /// </summary>
    public class GlobalMessageDiscussion
    {
        [Json("e")] public bool Enabled;
        [Json("l")] public int MinUserLevel;
        [Json("u")] public string DiscussionLink;
    }
}
