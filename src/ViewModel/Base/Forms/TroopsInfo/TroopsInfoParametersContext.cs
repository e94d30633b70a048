/*
 * Computes the summary figures shown for a group of troops: rounded attack, defense and
 * intelligence, the troop count, and a title for the category. All three Set overloads end in the
 * dictionary overload. Units are first turned into per-type counts by TroopsHelper, and filter
 * settings are first resolved to the matching troops by TroopsFilterHelper. TroopsParametersHelper
 * then derives the battle figures, and every call overwrites all five properties.
 */
namespace Assets.ViewModel.Base.Forms.TroopsInfo
{
	using System;
	using System.Collections.Generic;
	using Assets.Model.Base.Common.Localization;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
	using Assets.Model.Base.Gameplay.Locations;
	using Assets.Model.Base.Gameplay.Troops;
	using Assets.Model.Base.Gameplay.Units;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Common.Misc;
	using Assets.ViewModel.Base.Controls;

	public class TroopsInfoParametersContext : SimpleContext
	{
		public readonly LongProperty Attack = new LongProperty();
		public readonly LongProperty Defense = new LongProperty();
		public readonly LongProperty Intelligence = new LongProperty();
		public readonly StringProperty Title = new StringProperty();
		public readonly LongProperty TroopsAmount = new LongProperty();

		public void Set(
			UserReadContext user,
			IEnumerable<Unit> units,
			TroopsFilterCategories troopsPlaceType,
			TroopsOwnerType ownerType)
		{
			var troops = TroopsHelper.UnitsToTroops(units);
			// If UnitsToTroops returns null, a null dictionary is passed on to the final overload.
			var troopsList = troops != null ? troops.CountByType : null;
			Set(user, troopsList, troopsPlaceType, ownerType);
		}

		public void Set(
			UserReadContext user,
			TroopsFilterCategories troopsPlaceType,
			TroopsFilterHelper.FilterSettings filterSettings,
			TroopsOwnerType ownerType)
		{
			var troops = TroopsFilterHelper.GetFilteredTroops(user, troopsPlaceType, filterSettings);
			Set(user, troops, troopsPlaceType, ownerType);
		}

		public void Set(
			UserReadContext user,
			Dictionary<int, long> troops,
			TroopsFilterCategories troopsPlaceType,
			TroopsOwnerType ownerType)
		{
			var troopsList = TroopsFilterHelper.ConvertTroopsList(troops, null, false);

			double attack, defense, intelligence;

			TroopsParametersHelper.GetBattleParameters(
				user,
				troopsList,
				ownerType,
				out attack,
				out defense,
				out intelligence);

			// Values are rounded half away from zero before being cast to long, so 12.5 shows 13
			// and -12.5 shows -13. Math.Round's default rounding to even would give 12.
			Attack.Set((long)Math.Round(attack, MidpointRounding.AwayFromZero));
			Defense.Set((long)Math.Round(defense, MidpointRounding.AwayFromZero));
			Intelligence.Set((long)Math.Round(intelligence, MidpointRounding.AwayFromZero));
			// The count is taken from the original dictionary, not from the converted list.
			TroopsAmount.Set(user.Troops.GetTroopsAmount(troops));
			Title.Set(GetBattleParametersTitle(troopsPlaceType));
		}

		/// <summary>
		/// Maps each category to a localized heading. Categories not listed, such as AllFriendly,
		/// get an empty string.
		/// </summary>
		private static string GetBattleParametersTitle(TroopsFilterCategories troopsPlaceType)
		{
			switch (troopsPlaceType)
			{
				case TroopsFilterCategories.ThisUserAll:
					return Localizer.Instance.Localize("forms-troopsInfo-unitsInSector");
				case TroopsFilterCategories.ThisUserInBunker:
					return Localizer.Instance.Localize("forms-troopsInfo-unitsInCatacombs");
				case TroopsFilterCategories.ThisUserInOtherSector:
					return Localizer.Instance.Localize("forms-troopsInfo-thisUserUnitsOutsideSector");
				case TroopsFilterCategories.AllyUnitsAll:
					return Localizer.Instance.Localize("forms-troopsInfo-allAllyUnits");
				case TroopsFilterCategories.AllyUnit:
					return Localizer.Instance.Localize("forms-troopsInfo-allyUnit");
				case TroopsFilterCategories.AllUnitsInEmitter:
					return Localizer.Instance.Localize("forms-emitter-unitsTab-allUnits");
				case TroopsFilterCategories.AllyUnitInEmitter:
					return Localizer.Instance.Localize("forms-emitterInfo-garrisonTab-allyTroops");
				case TroopsFilterCategories.Moving:
					return Localizer.Instance.Localize("forms-troopsInfo-troops");
				default:
					return string.Empty;
			}
		}
	}
}
