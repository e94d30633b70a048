/*
 * Invitation networks, with Unknown at 0 and so the default value.
 */
namespace Assets.Model.Base.Gameplay.Invitation

{
    public enum SocialInvitationNetworkId

    {

        Unknown,

        Facebook,

        Viber

    }

}
