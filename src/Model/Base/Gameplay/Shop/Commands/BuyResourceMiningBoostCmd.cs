/*
 * Buys a resource mining boost for one of three boost types: titanite, uranium or money. Validate
 * resolves the static boost type from the type id and the input's percentage, and PreEdit adds it
 * to the user's mining boosts from the current time. Undo removes every mining boost with that
 * type id.
 */
using System;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
	public class BuyResourceMiningBoostCmd : BuyBoostCmd
	{
		private readonly BoostTypeId _boostTypeId;
		
		private ResourceMiningBoostType _boostType;

		public BuyResourceMiningBoostCmd(BoostTypeId boostTypeId, int? blackMarketItemId = null) : base(blackMarketItemId)
		{
			// Any other boost type throws at construction, before the command can run.
			switch (boostTypeId)
			{
				case BoostTypeId.ResourcesTitanite:
				case BoostTypeId.ResourcesUranium:
				case BoostTypeId.ResourcesMoney:
					_boostTypeId = boostTypeId;
					break;

				default:
					throw new ArgumentException("boostType");
			}
		}

		protected override void FillInput(UserReadContext user, Input input)
		{
			input.TypeId = _boostTypeId;
		}

		protected override void Validate(UserReadContext user, Input input)
		{
			base.Validate(user, input);
			
			// Stored for PreEdit and Undo, so Validate must run first.
			_boostType = StaticData.GetResourceMiningBoostType(input.TypeId, input.ResourceBoostPercentage);
			if (_boostType == null)
				throw new ClientLogicException(ErrorCode.Boost_BoostNotFound, "Could not found boost");
		}

		protected override void PreEdit(UserEditContext user, Input input)
		{
			user.ConstructionData.AddMiningBoost(user.Normalization.Time, _boostType, input.AutoRenewal);
			base.PreEdit(user, input);
		}

		protected override bool Undo(UserEditContext user, Input input)
		{
			user.ConstructionData.ResourceMiningBoosts.RemoveAll(b => b.TypeId == _boostType.BoostTypeId);
			return base.Undo(user, input);
		}
	}
}
