/*
 * Builds the requirements panel of the unit info form from a unit type, the user's state and where
 * the unit is being bought from. Set clears the previous list, gathers the missing required
 * objects, then picks a mode (SomeMissing, CanBuy or DayPurchaseLimitReached) by source. Special
 * forces units and black market purchases go through CheckPurchaseAbility, which checks user level
 * first and then a purchase count against a limit. Mode, ShowRequired, Level and RequiredItems are
 * shared state that the form reads after Set returns.
 */
using System.Linq;

using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.UnitInfo
{
	public class UnitRequiredObjectsContext: SimpleContext
	{
		/// <summary>
		/// Left unchanged by the NonBuyingSource branch, so it keeps whatever mode an earlier Set
		/// call produced.
		/// </summary>
		private UnitInfoContext.UnitInfoFormMode _mode;
		public  readonly Collection<RelatedObjItemContext>  RequiredItems = new Collection<RelatedObjItemContext>();
		public readonly StringProperty Level = new StringProperty();
		public readonly BoolProperty ShowRequired = new BoolProperty();

		public UnitInfoContext.UnitInfoFormMode Mode { get { return _mode; } }

		public void Set(UserReadContext user, SceneObjectType type, UnitInfoContext.UnitSource source = UnitInfoContext.UnitSource.Default)
		{
			var hasSupportParameters = type.TroopsInfo.SupportParameters != null;
			// Cleared first so a list from a previously shown unit never remains when the new unit
			// has nothing missing.
			RequiredItems.Set(null);
			var buyable = user.Buying.GetBuyingObject(type).Buyable;
			// A null MissingObjects becomes an empty list, so the Count check below sees zero
			// instead of failing.
			var missing = buyable
				.MissingObjects == null
					? new RequiredObject[0].ToList()
					: user.Buying.GetBuyingObject(type).Buyable.MissingObjects.ToList();
			switch (source)
			{
					case UnitInfoContext.UnitSource.Default:
					case UnitInfoContext.UnitSource.Quest:
						ShowRequired.Set(missing.Count != 0);
						// Reads back the value just stored, so the list is only filled when at
						// least one object is missing.
						if (ShowRequired)
						{
							RequiredItems.Set(RequiredObjectsContext.GetRequiredObjList(missing, false));
							_mode = UnitInfoContext.UnitInfoFormMode.SomeMissing;
						}
				        else if (type.Id == (int)TroopsTypeId.SpecialForcesInfantryUnit1 || type.Id == (int)TroopsTypeId.SpecialForcesInfantryUnit2 || type.Id == (int)TroopsTypeId.SpecialForcesInfantryUnit3 || type.Id == (int)TroopsTypeId.SpecialForcesInfantryUnit4)
				        {
				            var levelInfo = type.SaleableInfo.LevelInfos[0];
				            var buyingLevel = (levelInfo != null && levelInfo.RequiredUserLevel.HasValue) ? levelInfo.RequiredUserLevel.Value : 0;
                            // A current count of 0 against a limit of 1 is always under the limit,
                            // so these units end up CanBuy whenever the user level is high enough.
                            CheckPurchaseAbility(user.Experience.Level, 0, buyingLevel, 1);
				        }
						else
						{
							_mode = UnitInfoContext.UnitInfoFormMode.CanBuy;
						}
						break;
					case UnitInfoContext.UnitSource.BlackMarket:
						ShowRequired.Set(false);
						// Units with support parameters use the strategy troops level, counter and
						// daily limit; all others use the plain troops values.
						if (hasSupportParameters)
						{
						    CheckPurchaseAbility(user.Experience.Level, user.BlackMarket.StrategyTroopsPurchasesCount, StaticData.Current.BlackMarketData.StrategyTroopsMinimalUserLevel, StaticData.Current.BlackMarketData.StrategyTroopsPurchasesDailyLimit);
						}
						else
						{
						    CheckPurchaseAbility(user.Experience.Level, user.BlackMarket.TroopsPurchasesCount, StaticData.Current.BlackMarketData.TroopsMinimalUserLevel, StaticData.Current.BlackMarketData.TroopsPurchasesDailyLimit);
						}
						break;
					case UnitInfoContext.UnitSource.NonBuyingSource:
						ShowRequired.Set(false);
						break;
			}
		}

	    private void CheckPurchaseAbility(int userLevel, int currentPurchaseCount, int buyingLevel, int purchaseLimit)
	    {
	        // Level is checked before the daily limit. Example: level 5 against buying level 8
	        // shows one required item for level 8; level 10 with 3 of 3 purchases gives
	        // DayPurchaseLimitReached.
	        if (userLevel < buyingLevel)
	        {
	            Level.Set(string.Format("{0} {1}", Model.Base.Common.Localization.Localizer.Instance.Localize("forms-unitInfo-notEboughLevelForStrategistPurchase"), buyingLevel));
                _mode = UnitInfoContext.UnitInfoFormMode.SomeMissing;
                ShowRequired.Set(true);
	            var levelList = new System.Collections.Generic.List<RelatedObjItemContext>();
	            var reqItem = new RelatedObjItemContext();
	            reqItem.Set(buyingLevel);
	            levelList.Add(reqItem);
	            RequiredItems.Set(levelList);
	        }
	        else if (currentPurchaseCount < purchaseLimit)
	        {
	            _mode = UnitInfoContext.UnitInfoFormMode.CanBuy;
	        }
	        else
	        {
	            Level.Set(Model.Base.Common.Localization.Localizer.Instance.Localize("forms-unitInfo-dailyPurchaseLimitReached"));
                _mode = UnitInfoContext.UnitInfoFormMode.DayPurchaseLimitReached;
			}
		}
	}
}
