/*
 * Keeps this user's record of other players: mates, enemies, clan enemies and favorites in
 * KnownUsersData. UpdateOnUnitSent works out the other party of a sent unit and routes it to
 * AddMate, or to AddEnemy together with AddClanEnemy. Each of those three creates any missing
 * lists, puts the id first and trims the list to a limit from static data. Favorite edits change
 * the stored list at once and are also kept pending in ChangedFavoriteUsers, which
 * ApplyFavoriteUsers replays onto the stored list.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Misc
{
    public class KnownUserWrapper : KnownUserWrapperReadOnly
    {
        public KnownUserWrapper(User user,UserWrapper userWrapper) : base(user, userWrapper)
        {
        }

        public void UpdateOnUnitSent(UserEditContext user, Unit unit)
        {
            // The other party is the owner if the unit belongs to someone else, and otherwise the
            // target. For example, user 5 sending to user 9 gives 9, and a unit owned by 9 coming
            // at user 5 also gives 9.
            var userId = user.Id != unit.OwnerUserId
                ? unit.OwnerUserId
                : unit.TargetUserId;

            // A negative id means there is no other player to record. Units aimed at raid
            // locations return here, before both the troop check and the trade check.
            if (userId < 0 || unit.TargetTypeId == MapObjectTypeId.RaidLocation)
                return;

            // Only troops moving forward at a player, not at a location, count here. A
            // reinforcement marks a mate, and any other order against someone else marks both a
            // personal enemy and a clan enemy.
            if (!unit.TargetIsLocation && unit.TroopsPayload != null && unit.StateMovingForward != null)
            {
                if (unit.TroopsPayload.Order == TroopsOrderId.Reinforcement)
                {
                    AddMate(userId);
                }
                else if (user.Id != userId)
                {
                    AddEnemy(userId);
                    AddClanEnemy(userId);
                }
            }

            // A trade moving forward without an offer payload also makes the other party a mate,
            // whatever the troop branch did.
            if (unit.TradingPayload != null && unit.TradingOfferPayload == null && unit.StateMovingForward != null)
            {
                AddMate(userId);
            }
        }

        public int ExtraFavoriteUsersCount
        {
            get { return KnownUsersData.ExtraFavoriteUsersCount; }
            set { KnownUsersData.ExtraFavoriteUsersCount = value; }
        }

        /// <summary>
        /// Changes the stored favorites at once and records the same entry as pending through
        /// AddFavoriteUser. A Removed type for a user with no entry changes nothing, yet the quest
        /// check below still runs.
        /// </summary>
        public void MarkFavoriteUser(UserEditContext user, long userId, FavoriteUserTypeId typeId, string comment)
        {
            if (KnownUsersData.FavoriteUsers == null)
            {
                KnownUsersData.FavoriteUsers = new List<FavoriteUser>();
            }

            var oldfavoriteUser = GetFavoriteUser(userId);
            if (typeId == FavoriteUserTypeId.Removed)
            {
                if (oldfavoriteUser != null)
                {
                    // The entry is flagged Removed before it is recorded, so the pending copy
                    // carries the removal when ApplyFavoriteUsers replays it.
                    oldfavoriteUser.TypeId = FavoriteUserTypeId.Removed;
                    AddFavoriteUser(oldfavoriteUser);
                    KnownUsersData.FavoriteUsers.Remove(oldfavoriteUser);
                    OnFavoriteUsersChanged.Enqueue();
                }
            }
            else
            {
                if (oldfavoriteUser != null)
                {
                    oldfavoriteUser.TypeId = typeId;
                    oldfavoriteUser.Comment = comment;

                    AddFavoriteUser(oldfavoriteUser);
                    OnFavoriteUsersChanged.Enqueue();
                }
                else
                {
                    var favoriteUser = new FavoriteUser
                    {
                        UserId = userId,
                        TypeId = typeId,
                        Comment = comment
                    };

                    AddFavoriteUser(favoriteUser);
                    KnownUsersData.FavoriteUsers.Add(favoriteUser);
                    OnFavoriteUsersChanged.Enqueue();
                }
            }

            QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.AddKnownUser);
        }

        /// <summary>
        /// Replays the pending entries in order. Removed drops the stored entry, an unknown user is
        /// added as the pending object itself, and a known user gets its type and comment copied.
        /// With nothing pending, it returns without raising the event.
        /// </summary>
        public void ApplyFavoriteUsers()
        {
            if (ChangedFavoriteUsers.Count == 0)
                return;

            if (KnownUsersData.FavoriteUsers == null)
            {
                KnownUsersData.FavoriteUsers = new List<FavoriteUser>();
            }

            foreach (var favoriteUser in ChangedFavoriteUsers)
            {
                var existingFavoriteUser = GetFavoriteUser(favoriteUser.UserId);
                if (favoriteUser.TypeId == FavoriteUserTypeId.Removed)
                {
                    if (existingFavoriteUser != null)
                    {
                        existingFavoriteUser.TypeId = FavoriteUserTypeId.Removed;
                        KnownUsersData.FavoriteUsers.Remove(existingFavoriteUser);
                    }
                }
                else if(existingFavoriteUser == null)
                {
                    KnownUsersData.FavoriteUsers.Add(favoriteUser);
                }
                else
                {
                    existingFavoriteUser.TypeId = favoriteUser.TypeId;
                    existingFavoriteUser.Comment = favoriteUser.Comment;
                }
            }
            OnFavoriteUsersChanged.Enqueue();
        }

        public void AddMate(long userId)
        {
            InitIfNeed();

            // Clearing the id from both mates and enemies first keeps a user in at most one of the
            // two lists, and never twice in one. Clan enemies are a separate list.
            RemoveUser(userId);

            // The list is newest first, so trimming drops the oldest. With a limit of 3, adding d
            // to [a,b,c] gives [d,a,b,c] and then [d,a,b].
            KnownUsersData.MateUserIds.Insert(0, userId);

            Shrink(KnownUsersData.MateUserIds, StaticData.Current.KnownUsersData.MatesLimit);

            OnContactsChanged.Enqueue();
        }

        public void AddEnemy(long userId)
        {
            InitIfNeed();

            RemoveUser(userId);
            
            // Each enemy entry also keeps the server time at which it was added. Re-adding an
            // enemy moves it to the front with a fresh time.
            KnownUsersData.EnemyUserData.Insert(0, new KnownUser {UserId = userId, EditTime = AppModel.ServerTime.UtcNow});

            Shrink(KnownUsersData.EnemyUserData, StaticData.Current.KnownUsersData.EnemiesLimit);

            OnContactsChanged.Enqueue();
        }

        public void AddClanEnemy(long userId)
        {
            InitIfNeed();

            RemoveClanEnemy(userId);
            
            KnownUsersData.ClanEnemyUserIds.Insert(0, userId);

            Shrink(KnownUsersData.ClanEnemyUserIds, StaticData.Current.KnownUsersData.ClanEnemiesLimit);

            OnContactsChanged.Enqueue();
        }

        public void RemoveClanEnemy(long userId)
        {
            InitIfNeed();

            KnownUsersData.ClanEnemyUserIds.Remove(userId);
            OnContactsChanged.Enqueue();
        }

        /// <summary>
        /// Keeps one pending entry per user id, the latest one added. Passing the same object again
        /// changes nothing. Another object with that id replaces the old one and goes to the end.
        /// </summary>
        public void AddFavoriteUser(FavoriteUser user)
        {
            var favoriteUser = ChangedFavoriteUsers.Find(x => x.UserId == user.UserId);
            if (ReferenceEquals(favoriteUser, user))
                return;
            if(favoriteUser != null)
                ChangedFavoriteUsers.Remove(favoriteUser);
            ChangedFavoriteUsers.Add(user);
        }

        private void InitIfNeed()
        {
            if(KnownUsersData.EnemyUserData == null)
                KnownUsersData.EnemyUserData = new List<KnownUser>();
            if (KnownUsersData.ClanEnemyUserIds == null)
                KnownUsersData.ClanEnemyUserIds = new List<long>();
            if(KnownUsersData.MateUserIds == null)
                KnownUsersData.MateUserIds = new List<long>();
            if(KnownUsersData.FriendUserIds == null)
                KnownUsersData.FriendUserIds = new List<long>();
        }

        private void RemoveUser(long userId)
        {
            KnownUsersData.MateUserIds.Remove(userId);
            KnownUsersData.EnemyUserData.RemoveAll(x => x.UserId == userId);
        }

        private static void Shrink<T>(List<T> userIds, int limit)
        {
            if (userIds.Count > limit)
            {
                userIds.RemoveRange(limit,userIds.Count - limit);
            }
        }

        /// <summary>
        /// Appends the entries as given, without AddFavoriteUser's per-id replacement. An id may
        /// then be pending twice, and ApplyFavoriteUsers replays both in order.
        /// </summary>
        public void UndoPurgeModifiedUsers(FavoriteUser[] favoriteUser)
        {
            for (var i = 0; i < favoriteUser.Length; i++)
            {
                ChangedFavoriteUsers.Add(favoriteUser[i]);
            }
        }
    }
}
