/*
 * Viber message kinds numbered 1 to 4; no member is zero, so default(ViberMessageType) has no
 * name.
 */
namespace Assets.Model.Base.Common.SocialInteraction.Viber.Commands
{
    public enum ViberMessageType
    {
        // native viber messages
        Invite = 1,
        Help = 2,
        BeatMe = 3,
        Reward = 4
    }
}
