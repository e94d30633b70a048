/*
 * Compact snapshot of one user's main game parameters, keyed by the user id and serialized under
 * short JSON keys. The constructor takes id and social id from a User and then fills the game
 * fields through Update. Update copies scalar values from UserGameData and turns the optional
 * effect data into a list of lightweight effect items through UpdateEffects. UserNoteManager can
 * later change single fields in place.
 */
using System;
using System.Collections.Generic;
using Json;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Gameplay.Map;

namespace Assets.Model.Base.Gameplay.Users.Notes 
{
    /// <summary>
    ///     Заметка о пользователе с главными параметрами:
    ///     * параметры должны быть неизменны в большом промежутке времени
    ///     * параметры используются в разных интерфейсах, при каждом переключении
    ///     интерфейса запрашивать их неэффективно с точки зрения скорости и используемого трафика.
    /// 
    ///     Данные приходят из 2-х источников:
    ///     1) {@see UserLoginCmd} - данные, необходимые пользователю о себе
    ///     2) {@see UserGetNotesCmd} - данные о других пользователях, необходимые для обслуживания
    ///     запросов при просмотре.
    /// </summary>
    public class UserNote: INote<long>
    {
        /// <summary>
        /// Computed by UserNoteManager.GetUserNoteStatus, which checks ThisUser, DemoUser, Ally,
        /// Enemy, NewUser, Helper and Friend in that order and falls back to UnknownUser.
        /// </summary>
        public enum UserNoteStatus
        {
            ThisUser,
            DemoUser,
            Ally,
            Helper,
            Enemy,
            Foe,
            Friend,
            NewUser,
            UnknownUser,
        }

        /// <summary>
        /// Dereferences user.SocialData and user.GameData, so both must be non-null.
        /// </summary>
        public UserNote(User user, int segmentId)
        {
            Id = user.Id;
            SegmentId = segmentId;
            SocialId = user.SocialData.SocialId;
            Update(user.GameData);
        }

        [JsonAttribute("i")]
        public long Id
        {
            get;
            set;
        }

        [Json("g")]
        public int SegmentId;

        [Json("v")]
        public long Revision;

        [Json("s")]
        public string SocialId;

        [Json("p")]
        public string PhotoUrl;

        [Json("r")]
        public DateTime RegistrationTime;

        [Json("l")]
        public int Level;

        [Json("a")]
        public string SectorName;

        [Json("u")]
        public string SectorAvatar;

        [Json("m")]
        public MapPos MapPos;

        [Json("ms")]
        public MapStateId MapStateId;

        [Json("rt")]
        public int? CharacterTypeId;

        [Json("x")]
        public long? AllianceId;

        [Json("y")]
        public AllianceMemberRankId? AllianceRankId;

        [Json("av")]
        public int? ActiveVipLevel;

        [Json("k")]
        public DateTime? LastSectorRobberyDate;

        /// <summary>
        /// Starts at -1; neither the constructor nor Update assigns it.
        /// </summary>
        [Json("si")]
        public int SectorSkinId = -1;

        [Json("el")]
        public List<LightEffectItem> EffectItems;

        /// <summary>
        /// A null list leaves EffectItems untouched. Otherwise the list is rebuilt from scratch,
        /// keeping only effects whose active state has order Active. For example, two effects of
        /// which one is Active give a list of one item, and an empty input gives an empty list.
        /// </summary>
        public void UpdateEffects(List<EffectItem> effects)
        {
            if (effects == null)
            {
                return;
            }
            EffectItems = new List<LightEffectItem>();
            foreach (var effect in effects)
            {
                if (effect.ActiveState == null || effect.ActiveState.StateOrderId != StateEffectOrderId.Active)
                {
                    continue;
                }
                EffectItems.Add(new LightEffectItem
                {
                    Until = effect.ActiveState.Until,
                    OwnerUserId = effect.OwnerUserId,
                    Power = effect.ActiveState.Power,
                    TypeId = effect.TypeId
                });
            }
        }

        /// <summary>
        /// CommonData, Account, Sector, AllianceData and WorldData are dereferenced
        /// unconditionally, so they must be present.
        /// </summary>
        public void Update(UserGameData gameData)
        {
            Revision = gameData.Revision;
            RegistrationTime = gameData.CommonData.RegistrationTime;
            Level = gameData.Account.Level;
            SectorName = gameData.Sector.Name;
            SectorAvatar = gameData.Sector.Avatar;
            MapPos = gameData.MapPos;
            MapStateId = gameData.MapStateId;
            AllianceId = gameData.AllianceData.AllianceId;
            AllianceRankId = gameData.AllianceData.RankId;
            LastSectorRobberyDate = gameData.WorldData.LastSectorRobberyDate;

            // When VIP, character or effect data is missing, the matching field keeps whatever
            // value it held before rather than being cleared.
            if (gameData.VipData != null && gameData.VipData.ActiveState != null)
            {
                ActiveVipLevel = gameData.VipData.VipLevel;
            }
            if (gameData.CharacterData != null)
            {
                CharacterTypeId = gameData.CharacterData.TypeId;
            }
            if (gameData.EffectData != null)
            {
                UpdateEffects(gameData.EffectData.EffectItems);
            }
        }
    }
}
