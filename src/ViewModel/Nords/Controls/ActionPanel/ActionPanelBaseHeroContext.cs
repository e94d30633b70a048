/*
 * Abstract base for an action-panel entry that shows a hero-related item in progress: its timing,
 * its progress and how a boost would be paid. Subclasses supply the current item, its construction
 * info, the boost cost, form opening, the boost command and the boost-form state. Refresh loads
 * the current item, fills subclass properties, picks an initial boost type from owned boost items,
 * and then runs RefreshOnNormalized. That method updates progress, time left and boost type on
 * each normalized tick. OnBoostButtonClick acts on the most recently chosen boost type.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.Quests;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Nords.Controls.ActionPanel
{
	public abstract class ActionPanelBaseHeroContext<T> : RefreshableContext where T : class, IUpdatable<T>
	{
		/// <summary>
		/// Exposed to the view through BoostType as ints: BoostWithItems is 0, FreeBoost is 1 and
		/// BoostWithCrystals is 2.
		/// </summary>
		private enum BoostTypes
		{
			BoostWithItems,
			FreeBoost,
			BoostWithCrystals
		}

		protected abstract UserRef<T> GetCurrentItem(UserReadContext user);

		protected abstract ConstructionObjInfo GetItem(UserReadContext user);

		protected abstract Resources GetBoostCost(UserReadContext user);

		public abstract void OpenForm();

		protected abstract void ExecuteBoostCmd();

		protected abstract BoostContext.State GetBoostContex();

		protected abstract void SetProperty(UserReadContext user);

		public UserRef<T> CurrentItem;
		public readonly BoolProperty InProgress = new BoolProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly IntProperty InventoryItem = new IntProperty();
		public readonly FloatProperty ResearchProgress = new FloatProperty();
		public readonly StringProperty TimeLeft = new StringProperty();
		public readonly IntProperty BoostType = new IntProperty();
		public readonly IntProperty BoostCost = new IntProperty();
		public readonly BoolProperty HasFreeBoost = new BoolProperty();
		public readonly StringProperty Level = new StringProperty();
		/// <summary>
		/// Set by both Refresh and RefreshOnNormalized and read by OnBoostButtonClick.
		/// </summary>
		private BoostTypes _currentBoostType;
		public ConstructionObjInfo ObjInfo;

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			ObjInfo = GetItem(user);
			if (ObjInfo != null)
			{
				// Progress is treated as a percentage, so 45 becomes 0.45 and a missing value
				// becomes 0.
				ResearchProgress.Set(!ObjInfo.Progress.HasValue ? 0f : ObjInfo.Progress.Value / 100f);
				// While progress is starting, a fixed label replaces the countdown and progress is
				// held at 0.
				if (ObjInfo.IsStartingProgress)
				{
					TimeLeft.Set(StaticStringStorage.GetString("Ui.Int.ConstructionProgress"));
					ResearchProgress.Set(0);
				}
				else
				{
					var leftTime = ObjInfo.LeftTime;
					// One second or less shows an empty string, so 0.5 seconds displays nothing
					// while 90 seconds is formatted.
					TimeLeft.Set(leftTime.HasValue && leftTime.Value.TotalSeconds > 1 ? FormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.ThreeValues) : string.Empty);
					var boostCost = GetBoostCost(user);
					// A null cost or zero gold counts as free; HasFreeBoost is read back on the
					// next lines, and a free boost shows a cost of 0.
					HasFreeBoost.Set(boostCost == null || (int)boostCost.GoldMoney == 0);
					BoostCost.Set(HasFreeBoost ? 0 : (int)boostCost.GoldMoney);
					// The order of preference is free first, then owned time-boost items, then
					// crystals.
					_currentBoostType = HasFreeBoost ? BoostTypes.FreeBoost :
						BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems) ? BoostTypes.BoostWithItems : BoostTypes.BoostWithCrystals;
					BoostType.Set((int)_currentBoostType);
				}
			}
			else
			{
				// Without construction info, the time and progress are cleared, while BoostType
				// and BoostCost keep their previous values.
				TimeLeft.Set(string.Empty);
				ResearchProgress.Set(0);
				HasFreeBoost.Set(false);
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			CurrentItem = GetCurrentItem(user);
			InProgress.Set(!CurrentItem.IsNull);
			// With no current item, InProgress becomes false and nothing else is updated.
			if (CurrentItem.IsNull)
				return;
			SetProperty(user);
			var boostItems = BlackMarketItemsProvider.ItemsByType(BlackMarketItemTypeId.BoostItems);
			// Chooses items if any owned item's type matches an id in the boost-item list;
			// RefreshOnNormalized, called next, can still override this with free or by its own
			// item check.
			_currentBoostType = boostItems.Any(item => user.BlackMarket.BoughtItems.FirstOrDefault(bi => item.Id == (int)bi.TypeId) != null) ? BoostTypes.BoostWithItems : BoostTypes.BoostWithCrystals;
			BoostType.Set((int)_currentBoostType);
			RefreshOnNormalized(user);
		}

		public void OnBoostButtonClick()
		{
			// The click does nothing when there is no current item.
			if (CurrentItem.IsNull) return;
			switch (_currentBoostType)
			{
				case BoostTypes.BoostWithItems:
					AppViewModel.Forms.Open(FormType.BoostForm, GetBoostContex());
					break;
				case BoostTypes.FreeBoost:
					ExecuteBoostCmd();
					break;
				case BoostTypes.BoostWithCrystals:
					// The crystal path reads the cost again at click time instead of using
					// BoostCost, and on confirmation it runs ExecuteBoostCmd.
					Resources boost;
					using (var user = AppModel.ReadUserOrUseCurrent())
					{
						boost = GetBoostCost(user);
					}
					AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
						PurchaseConfirmationContext.State.MakePurchaseConfirmation(boost, ExecuteBoostCmd));
					break;
			}
		}
	}
}
