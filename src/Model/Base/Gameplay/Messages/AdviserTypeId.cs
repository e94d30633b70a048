/*
 * Adviser kinds: None at 0, then Military to Conversations as 1 to 6.
 */
namespace Assets.Model.Base.Gameplay.Messages

{

    public enum AdviserTypeId

    {

        None,

        Military,

        Trade,

        Diplomatic,

        Scientific,

        Administrative,

        Conversations

    }

}
