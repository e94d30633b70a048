/*
 * Holds the totals shown while choosing troops to send. Set must be called first: it stores the
 * order, map object type, target and ignore-consumption flag that RefreshParameters later reads,
 * and it sets the labels that depend only on them. RefreshParameters then recomputes attack,
 * defense, intelligence, speed, time, carrying capacity and consumption from the current selection
 * passed in Params.
 */
namespace Assets.ViewModel.Base.Forms.TroopsSending
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Model.Base.Common.Localization;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Troops;
	using Assets.Model.Base.Gameplay.Units;
	using Assets.Model.Base.Gameplay.Units.Payloads;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Common.Misc;
	using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;

	public class TroopsBattlePrametersContext : SimpleContext
	{
		private TroopsOrderId _troopsOrderId;
		private MapObjectTypeId _mapObjectTypeId;
		private long _targetId;
		private bool _ignoreConsumptionLimit;
		
		public readonly LongProperty TotalAttack = new LongProperty();
		public readonly LongProperty TotalDefense = new LongProperty();
		public readonly LongProperty TotalIntelligence = new LongProperty();
		public readonly StringProperty Speed = new StringProperty();
		public readonly StringProperty Time = new StringProperty();
		public readonly StringProperty TotalConsumption = new StringProperty();
		public readonly StringProperty ResourceCapacity = new StringProperty();
		public readonly StringProperty ResourceCapacityTitle = new StringProperty();

		public readonly BoolProperty ConsumptionVisibility = new BoolProperty();
		public readonly BoolProperty ShowQuantity = new BoolProperty();
		
		public void Set(TroopsOrderId troopsOrderId, MapObjectTypeId mapObjectTypeId, long targetId, bool ignoreConsumptionLimit)
		{
			ResourceCapacityTitle.Set(TroopsSendingHelper.GetCapabilityText(troopsOrderId, mapObjectTypeId, targetId));
			// Consumption is shown only when the consumption limit is not ignored.
			ConsumptionVisibility.Set(ignoreConsumptionLimit == false);

			_troopsOrderId = troopsOrderId;
			_mapObjectTypeId = mapObjectTypeId;
			_targetId = targetId;
			_ignoreConsumptionLimit = ignoreConsumptionLimit;
			
			// ShowQuantity is the inverse of the helper's capacity flag for the same order, object
			// type and target.
			ShowQuantity.Set(!TroopsSendingHelper.GetShowCapacityFlag(troopsOrderId, mapObjectTypeId, targetId));
		}

		public void RefreshParameters(UserReadContext user, Params data)
		{
			float attack, defense, capability, speed;
			// Only items whose selector value is above zero are counted, so troops left at 0 add
			// nothing. The capability output fills TotalIntelligence.
			TroopsParametersHelper.CalculateTroopsInfo(
				user,
				data.Troops.Where(t => t.SendTroop.InputSelectorValue.Value > 0),
				out attack,
				out defense,
				out speed,
				out capability);

			// Math.Round with no mode rounds halves to even, so 2.5 shows 2 and 3.5 shows 4. This
			// differs from the away-from-zero rounding in TroopsInfoParametersContext.
			TotalAttack.Set((long)Math.Round(attack));
			TotalDefense.Set((long)Math.Round(defense));
			TotalIntelligence.Set((long)Math.Round(capability));

			// Without a general payload, speed and capacity receive a null troops list, while the
			// time helper still receives the null payload itself.
			var payload = data.GeneralTroopsPayload != null
				              ? data.GeneralTroopsPayload.Troops
				              : null;

			Speed.Set(TroopsParametersHelper.GetSpeedString(user, _mapObjectTypeId, payload));

			var timeStr = TroopsParametersHelper.GetTroopsTime(
				user,
				data.GeneralTroopsPayload,
				_mapObjectTypeId,
				_targetId,
				data.LoadLocations);

			// When the limit is ignored, the computed time is replaced by the localized immediate
			// text, although it is still worked out above.
			Time.Set(_ignoreConsumptionLimit == false ? timeStr : Localizer.Instance.Localize("forms-buildingInfo-immediatelyUpgrade"));
			ResourceCapacity.Set(TroopsSendingHelper.GetCapabilityValue(user, _troopsOrderId, _mapObjectTypeId, _targetId, payload));
			// Selected consumption is rounded up. For example, 12.1 against a limit of 40 shows
			// 13/40.
			TotalConsumption.Set(string.Format("{0}/{1}", Math.Ceiling(data.SelectedTroopsConsumption), data.ConsumptionLimit));
		}

		/// <summary>
		/// Per-refresh input. LoadLocations is handed unchanged to the time helper.
		/// </summary>
		public struct Params
		{
			public IEnumerable<TroopItemContext> Troops;
			public TroopsPayload GeneralTroopsPayload;
			public Action LoadLocations;
			public double SelectedTroopsConsumption;
			public double ConsumptionLimit;
		}
	}
}
