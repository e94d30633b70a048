/*
 * Builds the display state of one emitter tower's info tab from the user's location data and the
 * static tower tables. The tab also launches the three contribution actions: resources, gold and
 * antigen. Set stores the location reference and marks the context dirty. Refresh then recomputes
 * every property from the current user data. It runs again on location or alliance changes and
 * after a successful contribution. OnSendResources uses the one-percent upgrade cost that the last
 * non-max-level Refresh stored in _upgradeCost.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Towers;
using Assets.Model.Base.Gameplay.Locations.Towers.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Emitters
{
	public class EmitterInfoTabContext : RefreshableContext
	{
		/// <summary>
		/// One percent of the next level's upgrade price, with gold removed. It is set only when
		/// the tower is below max level and is reused by OnSendResources.
		/// </summary>
		private Resources _upgradeCost;
		private UserRef<Location> _locationRef;
		private long _id;

		public readonly IntProperty ImageIndex = new IntProperty();
		public readonly StringProperty Level = new StringProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly StringProperty InfluenceRadius = new StringProperty();
		public readonly StringProperty DefenceBonus = new StringProperty();
		public readonly FloatProperty UpgradesOccupancy = new FloatProperty();
		public readonly StringProperty AntigenCount = new StringProperty();
		public readonly FloatProperty AntigenOccupancy = new FloatProperty();
		public readonly StringProperty SentResourcesString = new StringProperty();
		public readonly StringProperty FullUpdatePriceDescription = new StringProperty();
		public readonly BoolProperty IsMaxLevel = new BoolProperty();
		public readonly BoolProperty ShowSendAntigenButton = new BoolProperty();

		public readonly ResourcesContext UpgradeCost = new ResourcesContext();
		public readonly ResourcesContext FullUpgradeCost = new ResourcesContext();

		public void Set(UserRef<Location> locationRef)
		{
			// Ignores null references and the already shown reference, so reopening the same tower
			// does not force an extra refresh.
			if (locationRef.IsNull || _locationRef == locationRef) return;

			_locationRef = locationRef;

			MarkAsDirty();
		}

		protected override void Subscribe(UserReadContext user)
		{
			// Alliance changes matter as well as location changes, because the user's rank decides
			// ShowSendAntigenButton.
			Subscriber.Enable(user.Locations.LocationsChanged);
			Subscriber.Enable(user.Alliance.OnChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (_locationRef.IsNull) return;

			var location = _locationRef.Get(user);
			_id = location.Id;
			var towerData = location.GameData.TowerData;
			var staticTowerData = StaticData.Current.TowerData;

			ImageIndex.Set(towerData.Level - 1); // as index
			// Reads the index back and adds one, so level equals towerData.Level.
			var level = ((ReadProperty<int>)ImageIndex) + 1;

			Level.SetLocalizedValue("forms-techInfo-level", level, staticTowerData.MaximumTowerLevel);
			Description.SetLocalizedValue("forms-emitterInfo-description");
			InfluenceRadius.SetLocalizedValue("forms-radar-rangeValue", LocationsHelper.GetTowerInfluenceRadius(level));
			DefenceBonus.Set(string.Format("{0}%", LocationsHelper.GetTowerDefenceBonus(level)));

			// With N upgrade prices there are N+1 levels. For example, 4 prices make level 5 the
			// maximum.
			IsMaxLevel.Set( staticTowerData.UpgradePrice.Length + 1 == level);

			if (!IsMaxLevel)
			{
				FullUpdatePriceDescription.SetLocalizedValue("forms-emitterInfo-fullUpgradeCost", 100);
				// Each send contributes 1/100 of the level's price. For example, a money price of
				// 10000 gives a send of 100.
				_upgradeCost = Resources.Scale(staticTowerData.UpgradePrice[(int) ImageIndex].Clone(), 1/100d);
				_upgradeCost.GoldMoney = 0;
				UpgradeCost.Set(_upgradeCost);

				var goldPrice = Resources.FromGoldMoney(ContributeResourcesCmd.GetGoldUpgradePrice(towerData));
				FullUpgradeCost.Set(goldPrice);
			}

			// Shows progress in sends of one percent. For example, 2500 money already contributed
			// divided by 100 per send gives 25. At max level the value is fixed at 100, so the
			// stale _upgradeCost is not read.
			var percent = IsMaxLevel ? 100 : (int)Math.Round(towerData.Resources.Money/_upgradeCost.Money);
			SentResourcesString.SetLocalizedValue("forms-emitterInfo-sentResources", string.Format("({0}/{1})", IsMaxLevel ? 100 : percent, 100));
			UpgradesOccupancy.Set(IsMaxLevel ? 1 : percent/100f);

			AntigenCount.Set(string.Format("{0}[-]/{1}", towerData.Antigen,
				staticTowerData.AntigenLimitByLevel[towerData.Level - 1]));

			AntigenOccupancy.Set((float)(towerData.Antigen/staticTowerData.AntigenLimitByLevel[towerData.Level - 1]));

			// Only alliance leaders and deputies may send antigen.
			ShowSendAntigenButton.Set(user.Alliance.UserRankId == AllianceMemberRankId.Leader || user.Alliance.UserRankId == AllianceMemberRankId.Deputy);
		}

		public void OnSendResources()
		{
			// The command blocks the UI while it starts, refreshes this tab on success, and
			// unblocks the UI when it finishes, whatever the outcome.
			AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation(_upgradeCost, new ContributeResourcesCmd(_id, _upgradeCost).IfStarting(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked)).IfOk(cmd => MarkAsDirty()).IfFinished(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked)).Execute).ApplyText(Localizer.Instance.Localize("popup-purchaseConformation-emitterUpgradeDescription"), Localizer.Instance.Localize("popups-purchaseConformationPopup-button-confirm")));
		}

		public void OnSendGoldMoney()
		{
			if (_locationRef.IsNull) return;

			LocationTowerData towerData;
			// Reads the tower data again at click time, so the gold price matches the current
			// contribution rather than the last refresh.
			using (var u = AppModel.ReadUserOrUseCurrent())
				towerData = _locationRef.Get(u).GameData.TowerData;
			if (towerData == null) return;

			var goldPrice = Resources.FromGoldMoney(ContributeResourcesCmd.GetGoldUpgradePrice(towerData));
			AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation(goldPrice, new ContributeResourcesCmd(_id, goldPrice).IfStarting(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked)).IfOk(cmd => MarkAsDirty()).IfFinished(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked)).Execute));
		}

		public void OnSendAntigen()
		{
			// Uses the occupancy from the last refresh, so a tower with no antigen shows a message
			// instead of the form.
			if (AntigenOccupancy == 0)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitterInfo-noAntigen"), DialogResult.Ok);
				return;
			}

			using (var u = AppModel.ReadUserOrUseCurrent())
			{
				var members = u.Alliance.Towers.OccupiedTowerIds;
				// Keeps the user's cached locations whose ids are among the alliance's occupied
				// towers. At least two of them are required before the send form opens.
				var list = members == null ? null : u.Locations.CachedLocations.Where(location => members.Any(l => l == location.Id));
				if (list == null || list.Count() < 2)
				{
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitterInfo-notEnoughEmitters"), DialogResult.Ok);
					return;
				}
			}

			AppViewModel.Forms.Open(FormType.SendAntigenForm, new SendAntigenContext.State { LocationRef = _locationRef});
		}
	}
}
