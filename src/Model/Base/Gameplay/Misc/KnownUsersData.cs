/*
 * Holds the user's serialized contact lists (friends, mates, clan enemies, enemy edit times and
 * favourites) and the extra favourite-slot count. Update replaces its contents with another
 * instance's and queues contact notifications, and CalcHash summarises the same fields into one
 * integer.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Repository;
using Json;

namespace Assets.Model.Base.Gameplay.Misc
{
	public class KnownUser
	{
		[JsonAttribute("u")]
		public long UserId;

		[JsonAttribute("t")]
		public DateTime? EditTime;
	}

	public class KnownUsersData : IUpdatable<KnownUsersData>
	{
		[JsonAttribute("u")]
		public List<long> FriendUserIds;

		[JsonAttribute("f")]
		public List<long> MateUserIds;

		[JsonAttribute("b")]
		public List<long> ClanEnemyUserIds;

		[JsonAttribute("k")]
		public List<FavoriteUser> FavoriteUsers;

		[JsonAttribute("a")]
		public int ExtraFavoriteUsersCount;

		[JsonAttribute("n")]
		public List<KnownUser> EnemyUserData;

		/// <summary>
		/// The extra favourite users the user keeps; one count serves every boost type.
		/// </summary>
		public int GetExtraFavoriteUsers(Shop.BlackMarket.Data.ExtraFavoriteUsersBoostTypeId boostType)
		{
			return ExtraFavoriteUsersCount;
		}

		/// <summary>
		/// Takes over the other instance's list references rather than copying them, so both
		/// objects share the same lists afterwards. Favourite and contact change notifications are
		/// then queued on the user's known-users model.
		/// </summary>
		public void Update(UserEditContext user, KnownUsersData other)
		{
			FriendUserIds = other.FriendUserIds;
			MateUserIds = other.MateUserIds;
			EnemyUserData = other.EnemyUserData;
			ClanEnemyUserIds = other.ClanEnemyUserIds;
			FavoriteUsers = other.FavoriteUsers;
			ExtraFavoriteUsersCount = other.ExtraFavoriteUsersCount;

			user.KnownUsers.OnFavoriteUsersChanged.Enqueue();
			user.KnownUsers.OnContactsChanged.Enqueue();
		}

		/// <summary>
		/// Folds each field into the hash by multiplying by 397 and XOR-ing in the next part, so
		/// field order matters and a null list contributes 0. With the count 0 and all lists null,
		/// the result is 0. Integer overflow wraps in the default unchecked context.
		/// </summary>
		public int CalcHash()
		{
			var hash = ExtraFavoriteUsersCount;
			hash = (hash*397) ^ (MateUserIds == null ? 0 : MateUserIds.CalcHash(null));
			hash = (hash*397) ^ (EnemyUserData == null ? 0 : EnemyUserData.CalcHash(null));
			hash = (hash*397) ^ (ClanEnemyUserIds == null ? 0 : ClanEnemyUserIds.CalcHash(null));
			hash = (hash*397) ^ (FavoriteUsers == null ? 0 : FavoriteUsers.CalcHash(null));
			hash = (hash*397) ^ (FriendUserIds == null ? 0 : FriendUserIds.CalcHash(null));
			return hash;
		}
	}
}
