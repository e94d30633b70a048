/*
 * User tournament message sub-types. No member is 0, so the default value is not Default.
 */
namespace Assets.Model.Base.Gameplay.Messages.Data

{
    public enum TournamentUserMessageSubType

    {

        Default = -1,

        MaxAward = 1,

        NotMaxAward = 2,

        WithoutAward = 3

    }

}
