/*
 * Platform bit flags: Web 1, IOS 2, Android 4, Mobile 6 and All 7.
 */
namespace Assets.Model.Base.Gameplay.Quests.Data

{
    [System.FlagsAttribute()]

    public enum QuestPlatformId

    {

        None = 0,

        Web = (1 << 0),

        IOS = (1 << 1),

        Android = (1 << 2),

        Mobile = (IOS | Android),

        All = (IOS | Android | Web)

    }

}
