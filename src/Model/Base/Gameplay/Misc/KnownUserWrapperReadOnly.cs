/*
 * Answers questions about a player's contacts (friends, mates, enemies, clan enemies and
 * favorites) and collects the ids of users, alliances and locations the player has met. The
 * constructor takes the data sections from the user's game data once and keeps them in readonly
 * fields, so every query reads those same objects. The contact filters join id lists with set
 * union. The known-id collectors sweep lists, messages, units and invitations into hash sets, so
 * each id appears once. Messages and units keep users and locations in one id space, where a
 * negative value marks a location, so the user and location collectors split on the sign. Changed
 * favorites wait in a protected list until GetChangedFavoriteUsers drains it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Invitation;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Misc
{
    public abstract class KnownUserWrapperReadOnly
    {
        /// <summary>
        /// All makes UserIdValidForFilter accept every id, so only Friends and Enemies narrow a
        /// result.
        /// </summary>
        public enum ContactsFilter
        {
            All,
            Friends,
            Enemies,
        }

        /// <summary>
        /// This is the wrapper, used here only to reach the message repository; every data field
        /// below comes from the raw user passed to the constructor.
        /// </summary>
        protected readonly UserWrapper User;
        protected readonly UserGameData GameData;
        protected readonly KnownUsersData KnownUsersData;
        protected readonly DrawingArchive DrawingArchive;
        protected readonly UserWorldData WorldData;
        protected readonly UserMessageData MessageData;
        protected readonly UserAllianceData AllianceData;
        /// <summary>
        /// Buffer of favorites awaiting report; GetChangedFavoriteUsers empties it on each
        /// non-empty read.
        /// </summary>
        protected readonly List<FavoriteUser> ChangedFavoriteUsers;

        /// <summary>
        /// Favorite types that GetFavouriteUsers returns; any type not listed here, Removed
        /// included, is dropped from that result.
        /// </summary>
        private readonly FavoriteUserTypeId[] _enabledTypes = new[]
        {
            FavoriteUserTypeId.Robbery,
            FavoriteUserTypeId.Intelligence,
            FavoriteUserTypeId.Revenge,
            FavoriteUserTypeId.Cooperation,
            FavoriteUserTypeId.Info
        };

        public UserEvent OnContactsChanged = new UserEvent("KnownUsers.OnContactsChanged");

        public UserEvent OnFavoriteUsersChanged = new UserEvent("KnownUsers.OnFavoriteUsersChanged");

        /// <summary>
        /// Both arguments are needed: data sections come from user.GameData, while userWrapper is
        /// stored for message access.
        /// </summary>
        protected KnownUserWrapperReadOnly(User user, UserWrapper userWrapper)
        {
            User = userWrapper;

            GameData = user.GameData.MustBeUpdatable();
            KnownUsersData = user.GameData.KnownUsersData.MustBeUpdatable();
            DrawingArchive = user.GameData.DrawingArchive.MustBeUpdatable();
            WorldData = user.GameData.WorldData.MustBeUpdatable();
            MessageData = user.GameData.MessageData.MustBeUpdatable();
            AllianceData = user.GameData.AllianceData.MustBeUpdatable();
            ChangedFavoriteUsers = new List<FavoriteUser>();
        }

        /// <summary>
        /// Returns the first entry with a matching id, or null when the list is null or has no
        /// match; Removed entries are not skipped here.
        /// </summary>
        public FavoriteUser GetFavoriteUser(long userId)
        {
            return KnownUsersData.FavoriteUsers != null
                ? KnownUsersData.FavoriteUsers.FirstOrDefault(u => u.UserId == userId)
                : null;
        }

        public int ExtraFavoriteUsersCount => KnownUsersData.ExtraFavoriteUsersCount;

        /// <summary>
        /// Returns null rather than an empty array when nothing changed; copying before Clear means
        /// each change is handed out once.
        /// </summary>
        public FavoriteUser[] GetChangedFavoriteUsers()
        {
            if (ChangedFavoriteUsers.Count == 0)
            {
                return null;
            }
            FavoriteUser[] changedUsers = ChangedFavoriteUsers.ToArray();
            ChangedFavoriteUsers.Clear();
            return changedUsers;
        }

        /// <summary>
        /// Null lists count as empty, and Union drops duplicates, so an id that is both friend and
        /// mate appears once. The query is deferred, so it reads the lists when enumerated, not
        /// when called. An enum value outside the three cases returns null.
        /// </summary>
        public IEnumerable<long> FilterContacts(ContactsFilter filter)
        {
            switch (filter)
            {
                case ContactsFilter.All:
                    return (KnownUsersData.FriendUserIds ?? Enumerable.Empty<long>()).Union(
                        (KnownUsersData.MateUserIds ?? Enumerable.Empty<long>())).Union(
                            (KnownUsersData.EnemyUserData != null
                                ? KnownUsersData.EnemyUserData.Select(user => user.UserId)
                                : Enumerable.Empty<long>())).Union(
                            (KnownUsersData.ClanEnemyUserIds ?? Enumerable.Empty<long>()));

                case ContactsFilter.Enemies:
                    return (KnownUsersData.EnemyUserData != null
                        ? KnownUsersData.EnemyUserData.Select(user => user.UserId)
                        : Enumerable.Empty<long>()).Union(
                            (KnownUsersData.ClanEnemyUserIds ?? Enumerable.Empty<long>()));

                case ContactsFilter.Friends:
                    return (KnownUsersData.FriendUserIds ?? Enumerable.Empty<long>()).Union(
                        (KnownUsersData.MateUserIds ?? Enumerable.Empty<long>()));
            }
            return null;
        }

        /// <summary>
        /// Lazily keeps the ids of source that pass UserIdValidForFilter; with All every id passes.
        /// </summary>
        public IEnumerable<long> FilterContacts(IEnumerable<long> source, ContactsFilter filter)
        {
            return source.Where(id => UserIdValidForFilter(id, filter));
        }

        public bool UserIdValidForFilter(long userId, ContactsFilter filter)
        {
            switch (filter)
            {
                case ContactsFilter.Enemies:
                    return IsEnemy(userId) || IsClanEnemy(userId);
                case ContactsFilter.Friends:
                    return IsFriend(userId) || IsMate(userId);
                default:
                    return true;
                }
        }

        /// <summary>
        /// Filters by relation first, then sorts by the numeric type id and drops disabled types;
        /// OrderBy is stable, so favorites of the same type keep their stored order.
        /// </summary>
        public IEnumerable<FavoriteUser> GetFavouriteUsers(ContactsFilter filter)
        {
            if (KnownUsersData == null || KnownUsersData.FavoriteUsers == null) return Enumerable.Empty<FavoriteUser>();
            List<FavoriteUser> result = KnownUsersData.FavoriteUsers.Where(fu => UserIdValidForFilter(fu.UserId, filter)).ToList();
		    List<FavoriteUser> accepted = result.OrderBy(u => (int)u.TypeId).Where(u => IsTypeEnabled(u.TypeId)).ToList();
            return accepted;
        }

        /// <summary>
        /// Example: 3 extra slots and a static limit of 10 give a current limit of 13.
        /// </summary>
        public int FavoriteUsersCurrentLimit => ExtraFavoriteUsersCount + StaticData.Current.KnownUsersData.FavoriteUsersLimit;

        /// <summary>
        /// Removed entries take no slot. A user already present returns true at once, even when the
        /// list is full. Otherwise, with a limit of 13 and 13 other active favorites, the counter
        /// reaches 13 and the result is false.
        /// </summary>
        public bool CanAddFavoriteUser(long userId)
        {
            var favoriteUsers = KnownUsersData.FavoriteUsers ?? new List<FavoriteUser>();
            var counter = 0;
            foreach (var favoriteUser in favoriteUsers)
            {
                if (favoriteUser.TypeId == FavoriteUserTypeId.Removed)
                    continue;

                //пользователь уже присутствует в избранном, добавлять его повторно не нужно
                if (favoriteUser.UserId == userId)
                    return true;

                counter++;
            }
            return counter < FavoriteUsersCurrentLimit;
        }

        /// <summary>
        /// Merges ids from the drawing archive, contact lists, favorites, blacklist, messages,
        /// units and invitations into one set. The list it returns has no duplicates and no
        /// location ids from messages or units.
        /// </summary>
        public List<long> GetKnownUserIds()
        {
            var foundIds = new HashSet<long>();
            AddIds(foundIds, DrawingArchive.ClicksForUserIds);
            AddIds(foundIds, DrawingArchive.ClicksFromUserIds);
            AddIds(foundIds, KnownUsersData.FriendUserIds);
            AddIds(foundIds, KnownUsersData.MateUserIds);
            AddIds(foundIds, KnownUsersData.ClanEnemyUserIds);
            if (KnownUsersData.EnemyUserData != null)
            {
                AddIds(foundIds, KnownUsersData.EnemyUserData.Select(user => user.UserId));
            }
            if (KnownUsersData.FavoriteUsers != null)
            {
                AddIds(foundIds, KnownUsersData.FavoriteUsers.Select(user => user.UserId));
            }
            if (MessageData.BlackList != null) {
                AddIds(foundIds, MessageData.BlackList);
            }
            // Each message can name users in its header, body, battle result and rating tops;
            // every id goes through AddUserId so location ids are skipped.
            foreach (Message message in User.Messages.Repository.Messages)
            {
                if (message.Header.RefUserId != null)
                {
                    AddUserId(foundIds, message.Header.RefUserId.Value);
                }
                if (message.Body.UserIdFrom != null)
                {
                    AddUserId(foundIds, message.Body.UserIdFrom.Value);
                }
                if (message.Body.UserIdTo != null)
                {
                    AddUserId(foundIds, message.Body.UserIdTo.Value);
                }
                if (message.Body.BattleResult != null)
                {
                    if (message.Body.BattleResult.SectorUserId >= 0)
                    {
                        AddUserId(foundIds, message.Body.BattleResult.SectorUserId);
                    }
                    AddUserId(foundIds, message.Body.BattleResult.AttackerUserId);
                    AddUserId(foundIds, message.Body.BattleResult.DefenderUserId);
                    if (message.Body.BattleResult.Supporters != null)
                    {
                        foreach (BattleSupporter supporter in message.Body.BattleResult.Supporters)
                        {
                            AddUserId(foundIds, supporter.UserId);
                        }
                    }
                }
                if (message.Body.RatingWinners != null)
                {
                    // Tops maps keys to lists of rating items; SelectMany flattens them so every
                    // winner across all lists is visited.
                    foreach (RatingItem winner in message.Body.RatingWinners.Tops.SelectMany(pair => pair.Value))
                    {
                        AddUserId(foundIds, winner.EntityId);
                    }
                }
                // The > 0 test also skips zero, which AddUserId would otherwise accept.
                if (message.Body.ChangedUserId != null && message.Body.ChangedUserId > 0)
                {
                    AddUserId(foundIds, message.Body.ChangedUserId.Value);
                }
            }
            foreach (Unit unit in WorldData.Units)
            {
                AddUserId(foundIds, unit.OwnerUserId);
                // The owner is always tried, but the target is tried only when the unit's target
                // type is UserOrLocation.
                if (unit.TargetTypeId == MapObjectTypeId.UserOrLocation)
                {
                    AddUserId(foundIds, unit.TargetUserId);
                }
            }
            if (GameData.InvitationData != null)
            {
                // Invitations without a user id are skipped before Value is read.
                AddIds(foundIds, GameData.InvitationData.AcceptedInvitations.Where(i => i.UserId != null).Select(i => i.UserId.Value));
                AddIds(foundIds, GameData.InvitationData.ReachedLevelInvitations.Where(i => i.UserId != null).Select(i => i.UserId.Value));
            }
            // The player's own id is taken out last, after every source has had the chance to add
            // it.
            foundIds.Remove(AppModel.UserId);
            
            return foundIds.ToList();
        }

        /// <summary>
        /// Unlike AddUserId, this adds ids of any sign without checking; a null sequence adds
        /// nothing.
        /// </summary>
        private void AddIds(HashSet<long> ids, IEnumerable<long> added)
        {
            if (added == null)
                return;

            foreach (long addedId in added)
                ids.Add(addedId);
        }

        private void AddUserId(HashSet<long> ids, long id)
        {
            if (id < 0) //negative id is location - ignore it
                return;

            ids.Add(id);
        }

        /// <summary>
        /// Returns an empty list when there is no alliance data; otherwise it merges the player's
        /// own alliance, invitations, requests and alliance ids found in messages.
        /// </summary>
        public List<long> GetKnownAllianceIds()
        {
            if (AllianceData == null)
                return new List<long>();

            var foundIds = new HashSet<long>();
            if (AllianceData.AllianceId != null)
                foundIds.Add(AllianceData.AllianceId.Value);

            foreach (UserAllianceInvitation invitation in AllianceData.Invitations)
            {
                foundIds.Add(invitation.AllianceId);
            }
            foreach (UserAllianceRequest request in AllianceData.Requests)
            {
                foundIds.Add(request.AllianceId);
            }

            foreach (Message message in User.Messages.Repository.Messages)
            {
                if (message.Body.AllianceId != null)
                {
                    foundIds.Add(message.Body.AllianceId.Value);
                }
                if (message.Body.BattleResult != null)
                {
                    if (message.Body.BattleResult.DefenderAllianceId != null)
                    {
                        foundIds.Add(message.Body.BattleResult.DefenderAllianceId.Value);
                    }
                    if (message.Body.BattleResult.AttackerAllianceId != null)
                    {
                        foundIds.Add(message.Body.BattleResult.AttackerAllianceId.Value);
                    }
                }
            }
            return foundIds.ToList();
        }

        /// <summary>
        /// Reads the same message and unit fields as GetKnownUserIds but keeps only negative ids,
        /// stored as positive location ids. Unlike the user case, a unit's target is read whatever
        /// its target type is.
        /// </summary>
        public List<long> GetKnownLocationIds()
        {
            var foundIds = new HashSet<long>();
            foreach (Message message in User.Messages.Repository.Messages)
            {
                if (message.Header.RefUserId != null)
                {
                    AddLocationId(foundIds, message.Header.RefUserId.Value);
                }
                if (message.Body.UserIdFrom != null)
                {
                    AddLocationId(foundIds, message.Body.UserIdFrom.Value);
                }
                if (message.Body.UserIdTo != null)
                {
                    AddLocationId(foundIds, message.Body.UserIdTo.Value);
                }
                if (message.Body.BattleResult != null)
                {
                    AddLocationId(foundIds, message.Body.BattleResult.SectorUserId);
                    AddLocationId(foundIds, message.Body.BattleResult.AttackerUserId);
                    AddLocationId(foundIds, message.Body.BattleResult.DefenderUserId);
                }
            }
            foreach (Unit unit in WorldData.Units)
            {
                AddLocationId(foundIds, unit.OwnerUserId);
                AddLocationId(foundIds, unit.TargetUserId);
            }
            return foundIds.ToList();
        }

        /// <summary>
        /// Negates before storing, so an id of -42 is stored as location 42; zero is treated as a
        /// user and ignored.
        /// </summary>
        private static void AddLocationId(HashSet<long> ids, long id)
        {
            if (id >= 0) //positive id is user, not location
                return;

            ids.Add(-id);
        }

        public bool IsFriend(long userId)
        {
            return KnownUsersData.FriendUserIds != null && KnownUsersData.FriendUserIds.Contains(userId);
        }

        public bool IsMate(long userId)
        {
            return KnownUsersData.MateUserIds != null && KnownUsersData.MateUserIds.Contains(userId);
        }

        public bool IsEnemy(long userId)
        {
            // Enemies are stored as data records, so the match is by each record's UserId rather
            // than a plain Contains.
            return KnownUsersData.EnemyUserData != null && KnownUsersData.EnemyUserData.Exists(d => d.UserId == userId);
        }

        public bool IsClanEnemy(long userId)
        {
            return KnownUsersData.ClanEnemyUserIds != null && KnownUsersData.ClanEnemyUserIds.Contains(userId);
        }

        /// <summary>
        /// Linear scan of the short enabled-type array; returns false for any type not listed.
        /// </summary>
        public bool IsTypeEnabled(FavoriteUserTypeId typeId)
        {
            for (int i = 0; i < _enabledTypes.Length; i++)
            {
                if (typeId == _enabledTypes[i])
                    return true;
            }
            return false;
        }
    }
}
