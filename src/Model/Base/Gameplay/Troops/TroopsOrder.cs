/*
 * Holds one troop production order: how many units of a type are ordered in total and how many are
 * still pending, plus its construction progress and boost timing. Update merges in a newer copy
 * field by field. It queues the order on the factory's change queue only when the total count,
 * FinishAll or the pending count changed, so listeners hear about count changes but not boost-only
 * ones. CalcHash folds the id, type, counts and construction state into one number with the
 * multiply-by-397-and-xor pattern.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Static;
using Json;

namespace Assets.Model.Base.Gameplay.Troops
{
	public class TroopsOrder: INConstructible, IUpdatable<TroopsOrder>
	{
		public TroopsOrder(long id, int typeId, long count)
		{
			this.Id = id;
			this.TypeId = typeId;
			this.PendingCount = count;
			// A new order starts with nothing produced, so pending and total both equal the
			// requested count.
			this.TotalCount = count;
			this.ConstructionInfo = new ConstructionObjInfo();
		}

		public void Update(UserEditContext user, TroopsOrder other)
		{
			// Boost fields and construction info are copied without touching the changed flag, so
			// a boost-only update queues no notification.
			this.BoostTime = other.BoostTime;
			this.BoostNormalizationTime = other.BoostNormalizationTime;
			UpdatableUtils.Update(user, ref this.ConstructionInfo, other.ConstructionInfo);
			bool changed = false;
			// Because |= on bool does not short-circuit, every following Update call still runs,
			// and changed stays true once any one of them reports a difference.
			changed |= UpdatableUtils.Update(ref this.TotalCount, other.TotalCount);
			changed |= UpdatableUtils.Update(ref this.FinishAll, other.FinishAll);
			changed |= UpdatableUtils.Update(ref this.PendingCount, other.PendingCount);
			if (changed)
			{
				user.Troops.Factory.OnTroopsOrderChanged.Enqueue(this);
			}
		}

		ConstructionObjInfo INConstructible.ConstructionInfo
		{
			get { return this.ConstructionInfo; }
			set { this.ConstructionInfo = value; }
		}

		SceneObjectType INConstructible.Type
		{
			get { return StaticData.GetObjectType(this.TypeId); }
		}

		[JsonAttribute("i")] public long Id;
		[JsonAttribute("c")] public ConstructionObjInfo ConstructionInfo;
		[JsonAttribute("k")] public int TypeId;   //Base: troop type
		[JsonAttribute("t")] public long TotalCount;
		[JsonAttribute("p")] public long PendingCount;
		[JsonAttribute("f")] public bool FinishAll = false;
		[JsonAttribute("b")] public System.TimeSpan? BoostTime;
		[JsonAttribute("n")] public System.DateTime? BoostNormalizationTime;

		public int CalcHash()
		{
			int hashCode = Id.GetHashCode();
			hashCode = (hashCode * 397) ^ this.TypeId;
			hashCode = (hashCode * 397) ^ this.TotalCount.GetHashCode();
			hashCode = (hashCode * 397) ^ this.PendingCount.GetHashCode();
			hashCode = (hashCode * 397) ^ this.FinishAll.GetHashCode();
			// Boost fields are left out of the hash; a null construction info contributes 0.
			hashCode = (hashCode * 397) ^ (this.ConstructionInfo == null ? 0 : this.ConstructionInfo.CalcHash());
			return hashCode;
		}
	}
}
