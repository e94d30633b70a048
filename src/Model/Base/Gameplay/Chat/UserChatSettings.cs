/*
 * Per-user toggles deciding which kinds of administrative chat messages ChatRoom shows in alliance
 * and radio rooms, plus the selected regional chat. Every alliance toggle defaults to shown. On
 * the radio side only mines-added defaults to shown, so a fresh instance hides the other radio
 * categories. Clone copies every field one by one.
 */
using System;

namespace Assets.Model.Base.Gameplay.Chat
{
    public class UserChatSettings : ICloneable
    {
        [Json("ad")]
        public bool AllianceDiplomaticRelations = true;
        [Json("at")]
        public bool AllianceTowerActions = true;
        [Json("ac")]
        public bool AllianceAchievements = true;
        [Json("ar")]
        public bool AllianceWeeklyRatings = true;
        [Json("am")]
        public bool AllianceMinesAdded = true;
        [Json("aa")]
        public bool AllianceTowersAdded = true;
        /// <summary>
        /// The only radio toggle that defaults to true.
        /// </summary>
        [Json("rm")]
        public bool RadioMinesAdded = true;
        [Json("rd")]
        public bool RadioDiplomaticRelations;
        [Json("rt")]
        public bool RadioTowerActions;
        [Json("rc")]
        public bool RadioAchievements;
        [Json("rr")]
        public bool RadioWeeklyRatings;
        [Json("ra")]
        public bool RadioTowersAdded;
        /// <summary>
        /// Not consulted by ChatRoom.IsShow.
        /// </summary>
        [Json("sc")]
        public string SelectedRegionalChat;

        /// <summary>
        /// The untyped interface member forwards to the typed Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
        
        /// <summary>
        /// Copies field by field, so any field added to this class must also be added here.
        /// Otherwise the copies returned by ChatSettingsWrapper.Get would fall back to the default
        /// value.
        /// </summary>
        public UserChatSettings Clone()
        {
            var result = new UserChatSettings
            {
                AllianceDiplomaticRelations = AllianceDiplomaticRelations,
                AllianceTowerActions = AllianceTowerActions,
                AllianceAchievements = AllianceAchievements,
                AllianceWeeklyRatings = AllianceWeeklyRatings,
                AllianceMinesAdded = AllianceMinesAdded,
                AllianceTowersAdded = AllianceTowersAdded,
                RadioDiplomaticRelations = RadioDiplomaticRelations,
                RadioTowerActions = RadioTowerActions,
                RadioAchievements = RadioAchievements,
                RadioWeeklyRatings = RadioWeeklyRatings,
                RadioMinesAdded = RadioMinesAdded,
                RadioTowersAdded = RadioTowersAdded,
                SelectedRegionalChat = SelectedRegionalChat
            };
            return result;
        }
    }
}
