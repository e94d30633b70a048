/*
 * Carries a message's content under short JSON keys; the ids and enums are nullable so a report
 * that lacks one can leave it null.
 */
using System;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Base.Gameplay.Troops;

namespace Assets.Model.Base.Gameplay.Messages.Data
{
    /// <summary>
    /// What a message says. TypeId decides which of the optional fields are set; a private message
    /// has only sender, recipient, time and text.
    /// </summary>
    public class MessageBody
    {
        [Json("t")] public MessageTypeId TypeId;
        /// <summary>
        /// MessageDialog.SortMessages orders a conversation by this time, then by header id.
        /// </summary>
        [Json("d")] public DateTime Time;
        /// <summary>
        /// MessageDialog counts a message as unread from its partner only when this equals the
        /// dialog's UserId.
        /// </summary>
        [Json("f")] public long? UserIdFrom;
        [Json("o")] public long? UserIdTo;
        /// <summary>
        /// UserMessageData.Update overwrites this with the censored text on every merge.
        /// </summary>
        [Json("x")] public string Text;
        [Json("a")] public long? AllianceId;
        [Json("ar")] public AllianceMemberRankId? AllianceRankId;
        [Json("at")] public AllianceAchievementTypeId? AllianceAchievementTypeId;
        /// <summary>
        /// Unlike the nullable fields, a plain int cannot tell a missing level from level 0.
        /// </summary>
        [Json("al")] public int AllianceAchievementLevel;
        [Json("cu")] public long? ChangedUserId;
        [Json("br")] public BattleResult BattleResult;
        [Json("tr")] public Troops.Troops Troops;
        [Json("r")] public Common.Resources Resources;
        [Json("dp")] public DrawingPart DrawingPart;
        [Json("ti")] public int? TechnologyId;
        [Json("tl")] public int? TechnologyLevel;
        [Json("rl")] public long? RaidLocationId;
        [Json("fm")] public MapPos FromMapPos;
        [Json("tm")] public MapPos ToMapPos;
        [Json("rw")] public RatingWinners RatingWinners;
        [Json("tu")] public TournamentMessageInfo TournamentInfo;
        [Json("bn")] public string BanReason;
        [Json("va")] public int? VipActivatorId;
    }
}
