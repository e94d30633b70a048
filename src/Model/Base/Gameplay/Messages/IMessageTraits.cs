/*
 * Maps a Message to an integer group id through a single method.
 */
using Assets.Model.Base.Gameplay.Messages.Data;



namespace Assets.Model.Base.Gameplay.Messages

{

    public interface IMessageTraits

    {

        int GetGroupId(Message message);

    }

}
