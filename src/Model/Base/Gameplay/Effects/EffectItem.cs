/*
 * Serialized shapes of an effect. EffectItem ties an owner, a target and a type to three optional
 * states: active, next and finished. LightEffectItem is a reduced form with a single expiry and
 * power. EffectItemState carries an order, id, expiry, optional power, source black-market item
 * type and lifetime.
 */
using System;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Effects
{
    public class EffectItem : IUpdatable<EffectItem>
	{
		[JsonAttribute ("o")] public long OwnerUserId;
		[JsonAttribute ("z")] public long TargetUserId;
        [JsonAttribute("t")] public EffectTypeId TypeId;

        [JsonAttribute("a")] public EffectItemState ActiveState;
		[JsonAttribute ("n")] public EffectItemState NextState;
		[JsonAttribute ("f")] public EffectItemState FinishedState;

	    /// <summary>
	    /// Copies every field, including the state references, so after Update both items share the
	    /// same EffectItemState objects.
	    /// </summary>
	    public void Update(UserEditContext user, EffectItem other)
	    {
			OwnerUserId = other.OwnerUserId;
			TargetUserId = other.TargetUserId;
	        TypeId = other.TypeId;
	        ActiveState = other.ActiveState;
	        NextState = other.NextState;
	        FinishedState = other.FinishedState;
	    }

        /// <summary>
        /// A null state adds 0. EffectItemState does not override GetHashCode, so non-null states
        /// are hashed by reference, not by their values.
        /// </summary>
        public int CalcHash()
        {
            var hash = TypeId.GetHashCode();
            hash = hash*397 ^ OwnerUserId.GetHashCode();
			hash = hash*397 ^ TargetUserId.GetHashCode();
            hash = hash*397 ^ (ActiveState == null ? 0 : ActiveState.GetHashCode());
            hash = hash*397 ^ (NextState == null ? 0 : NextState.GetHashCode());
            hash = hash*397 ^ (FinishedState == null ? 0 : FinishedState.GetHashCode());
            return hash;
        }
	}

    public class LightEffectItem
    {
        [JsonAttribute ("t")] public EffectTypeId TypeId;
        [JsonAttribute ("o")] public long OwnerUserId;
        [JsonAttribute ("d")] public DateTime Until;
        [JsonAttribute("v")] public double? Power;
    }

	public class EffectItemState
    {
        [JsonAttribute("s")] public StateEffectOrderId StateOrderId;
        [JsonAttribute("i")] public long Id;

        [JsonAttribute ("d")] public DateTime Until;
        /// <summary>
        /// Optional, and readers such as GetPowerEffect treat null as 0.
        /// </summary>
        [JsonAttribute("v")] public double? Power;
        [JsonAttribute ("c")] public BlackMarketItemId BlackMarketItemTypeId;
        [JsonAttribute ("l")] public TimeSpan LifeTime;
	}
}
