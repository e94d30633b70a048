/*
 * Global message kinds: UrgentMessage 0 and News 1.
 */
namespace Assets.Model.Base.Gameplay.Messages.Data

{
    public enum GlobalMessageType

    {

        UrgentMessage,

        News

    }

}
