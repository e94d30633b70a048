/*
 * Alliance chat room ids; Main is zero and so the default, and Common is -1.
 */
namespace Assets.Model.Base.Gameplay.Alliances.Data
{
    public enum AllianceChatRoomId
    {
        Common = -1,
        Main = 0,
        Trusted = 1,
    }
}
