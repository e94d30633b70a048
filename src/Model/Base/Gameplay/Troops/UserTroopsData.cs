/*
 * Groups a user's troop state: the factory, current troops, missile storage and loss records.
 * Update merges a newer snapshot. It hands the factory to that type's own merge, and it replaces
 * the troop set and queues a troops-changed event only when Equals reports a difference. The
 * remaining fields are copied outright, and a losses-changed event is always queued. CalcHash
 * combines every part into one number.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Troops
{
	public class UserTroopsData: IUpdatable<UserTroopsData>
	{
		[JsonAttribute("f")] public TroopsFactory TroopsFactory;
		[JsonAttribute("r")] public Troops Troops;
		[JsonAttribute("m")] public Troops MissileStorage;
		[JsonAttribute("t")] public List<Troops> RecentLosses;
		[JsonAttribute("l")] public System.DateTime? LastLossesDate;
		[JsonAttribute("o")] public List<TroopsLosses> TroopsLosses;
		[JsonAttribute("e")] public List<TroopsLosses> FreeTroopsLosses;

		public void Update(UserEditContext user, UserTroopsData other)
		{
			UpdatableUtils.Update(user, ref this.TroopsFactory, other.TroopsFactory);
			// this.Troops must be non-null here, because Equals is called on it.
			if (!this.Troops.Equals(other.Troops))
			{
				this.Troops = other.Troops;
				user.Troops.OnTroopsChanged.Enqueue(this.Troops);
			}
			this.MissileStorage = other.MissileStorage;
			this.RecentLosses = other.RecentLosses;
			this.LastLossesDate = other.LastLossesDate;
			this.TroopsLosses = other.TroopsLosses;
			this.FreeTroopsLosses = other.FreeTroopsLosses;

			// Queued on every merge, whether or not any loss data changed.
			user.Troops.OnLossesChanged.Enqueue();
		}

		public int CalcHash()
		{
			int hashCode = LastLossesDate.GetHashCode();
			hashCode = (hashCode * 397) ^ (this.TroopsFactory == null ? 0 : this.TroopsFactory.CalcHash());
			hashCode = (hashCode * 397) ^ (this.Troops == null ? 0 : this.Troops.GetHashCode());
			hashCode = (hashCode * 397) ^ (this.MissileStorage == null ? 0 : this.MissileStorage.GetHashCode());
			hashCode = (hashCode * 397) ^ (this.RecentLosses == null ? 0 : UpdatableUtils.CalcHash(this.RecentLosses, o => o.GetHashCode()));
			// RecentLosses is hashed element by element through UpdatableUtils, while TroopsLosses
			// and FreeTroopsLosses use the list object's own GetHashCode.
			hashCode = (hashCode * 397) ^ (this.TroopsLosses == null ? 0 : this.TroopsLosses.GetHashCode());
			hashCode = (hashCode * 397) ^ (this.FreeTroopsLosses == null ? 0 : this.FreeTroopsLosses.GetHashCode());
			return hashCode;
		}
	}
}
