/*
 * Shows one row of the emitter list, fed either a LocationNote or a user Location. A row with a
 * Location shows extra live data: antigen, upgrade progress and troop count. A note-only row can
 * instead open a troop menu for attack or reconnaissance. Each Set call resets _isInit, so the
 * next Refresh recomputes the avatar, title, image, map position and distance once. Later
 * refreshes update only the live counts. If both inputs are given, the avatar comes from the note
 * but the title and position come from the location.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Emitters
{
	public class EmittersListItemContext : RefreshableContext, ISettableContext<LocationNote>, ISettableContext2<Location>
	{
		/// <summary>
		/// Filled during the init pass and used later by GoToOnMap.
		/// </summary>
		private MapPos _mapPos;
		private UserRef<Location> _locationRef;
		private LocationNote _note;

		public readonly StringProperty Title = new StringProperty();
		public readonly IntProperty ImageIndex = new IntProperty();


		// Эти дле не у всех
		public readonly StringProperty MapPos = new StringProperty();
		public readonly StringProperty Range = new StringProperty();
		public readonly IntProperty UpgradesCount = new IntProperty();
		public readonly IntProperty UpgradesTotal = new IntProperty();
		public readonly IntProperty AntigenCount = new IntProperty();
		public readonly IntProperty AntigenTotal = new IntProperty();
		public readonly BoolProperty ShowHiddenInfo = new BoolProperty();
		public readonly BoolProperty ShowMenu = new BoolProperty();
		public readonly BoolProperty IsMenuOpened = new BoolProperty();
		public readonly LongProperty UnitsCount = new LongProperty();
		

		public readonly TowerAvatarContext TowerAvatarContext = new TowerAvatarContext();

		/// <summary>
		/// Starts true and is set again by each Set call. It is cleared after the first Refresh
		/// computes the fields that do not change.
		/// </summary>
		private bool _isInit = true;

		public void Set(UserReadContext user, Location loc)
		{
			_locationRef = new UserRef<Location>(user, loc);
			_isInit = true;
			MarkAsDirty();
		}

		public void Set(LocationNote note)
		{
			_note = note;
			_isInit = true;
			MarkAsDirty();
		}

		protected override void Refresh(UserReadContext user)
		{
			var localizer = Localizer.Instance;
			var maxLevelString = localizer.Localize("forms-techInfo-level");

			// Extra info exists only when a Location reference was given; rows built from a note
			// alone lack it.
			ShowHiddenInfo.Set(!_locationRef.IsNull);
			
			// The troop menu is offered only for rows without extra info, and only while the user
			// has a map position.
			var showMenu = !ShowHiddenInfo && user.MapPos != null;

			if (_note != null)
			{
				var braredexs = StaticData.Current.BraredexTowerIds;
				// Towers listed in BraredexTowerIds never show the troop menu.
				if (braredexs != null && braredexs.Contains(_note.Id))
					showMenu = false;
			}

			ShowMenu.Set(showMenu);

			if (_isInit)
			{
				if (_note != null)
				{
					TowerAvatarContext.Set(_note);
				}
				else
				{
					TowerAvatarContext.Set(_locationRef.Get(user));
				}

				if (!ShowHiddenInfo)
				{
					// With no location reference this branch depends on _note having been set.
					Title.Set(string.Format("{0} ({1})", _note.Name,
						string.Format(maxLevelString, _note.TowerInfo.Level, StaticData.Current.TowerData.MaximumTowerLevel)));
					ImageIndex.Set(_note.TowerInfo.Level - 1); // as index
					_mapPos = _note.MapPos;
				}
				else
				{
					var location = _locationRef.Get(user);
					Title.Set(string.Format("{0} ({1})", location.GameData.Name, string.Format(maxLevelString, location.GameData.TowerData.Level, StaticData.Current.TowerData.MaximumTowerLevel)));
					ImageIndex.Set(location.GameData.TowerData.Level - 1); // as index
					_mapPos = location.GameData.MapPos;
				}

				var rangeFormat = localizer.Localize("forms-radar-rangeValue");

				MapPos.Set(LocationsHelper.GetMapPosString(_mapPos));
				// Distance from the user's map position to the tower, rounded to two decimals.
				Range.Set(string.Format(rangeFormat, Math.Round(UnitWrapperReadOnly.GetDistance(user.MapPos, _mapPos), 2)));

				_isInit = false;
			}

			if (ShowHiddenInfo)
			{
				var location = _locationRef.Get(user);
				var towerData = location.GameData.TowerData;
				var staticTowerData = StaticData.Current.TowerData;
				// Uses the same max-level rule as the info tab: with N upgrade prices, level N+1
				// is the maximum.
				var isMaxUpgradeLevel = towerData.Level - 1 == staticTowerData.UpgradePrice.Length;
				var upgradeCost = isMaxUpgradeLevel ? null : Resources.Scale(staticTowerData.UpgradePrice[towerData.Level - 1].Clone(), 1 / 100d);
				// Upgrade progress in one-percent steps. For example, 300 money contributed
				// against a 100-per-step cost gives 3 of 100. At max level it reads 100 without
				// using upgradeCost.
				var upgradesCount = isMaxUpgradeLevel ? 100 : (int)Math.Round(towerData.Resources.Money / upgradeCost.Money);
				
				AntigenCount.Set((int)towerData.Antigen);
				AntigenTotal.Set((int)staticTowerData.AntigenLimitByLevel[towerData.Level - 1]);

				UpgradesCount.Set(upgradesCount);
				UpgradesTotal.Set(100);

				long unitsCount = 0;
				// Sums the troop counts of every type over all units at the location. Any missing
				// level in the chain counts as zero rather than throwing.
				if (location.GameData != null && location.GameData.WorldData != null && location.GameData.WorldData.Units != null)
					foreach (var unit in location.GameData.WorldData.Units)
					{
						if (unit.TroopsPayload != null && unit.TroopsPayload.Troops != null && unit.TroopsPayload.Troops.CountByType != null)
							foreach (var kv in unit.TroopsPayload.Troops.CountByType)
							{
								unitsCount += kv.Value;
							}
					}
				UnitsCount.Set(unitsCount);
			}
		}

		private void Send(TroopsOrderId orderId)
		{
			// Opens troop sending aimed at the note's tower, with the note id negated as TargetId,
			// showing all of this user's troops of every kind. _note must be set, which holds for
			// rows that show the menu.
			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					TargetId = -_note.Id,
					MapObjTypeId = MapObjectTypeId.UserOrLocation,
					OwnerId = AppModel.UserId,
				},
				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = TroopsFilterCategories.ThisUserAll,
					KindIdfilter = TroopsKindId.All,
				},
				OrderId = orderId,
				SelectedSectorTroopsPayload = null,
				SelectedBunkerTroops = null
			});
		}

		public void OnClick()
		{
			// Only the user's own locations open the detailed emitter form; clicks on note-only
			// rows do nothing.
			if (ShowHiddenInfo)
			{
				AppViewModel.Forms.Open(FormType.EmitterInfoForm, new EmitterInfoContext.State{LocationRef = _locationRef});
			}
		}

		public void GoToOnMap()
		{
			// After the user confirms with Yes, opens the map at the stored position and closes
			// the current form.
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-emitterListItem-goToMapAlert"), DialogResult.Yes | DialogResult.No, true
				, result =>
				{
					if (result != DialogResult.Yes) return;

					AppViewModel.MainScene.OpenMap(_mapPos, GlobalMapContext.GlobalMapStates.Normal);
					AppViewModel.Forms.Close();
				});
		}

		public void OnShowMenu()
		{
			IsMenuOpened.Set(!IsMenuOpened);
		}

		public void OnAttack()
		{
			Send(TroopsOrderId.Occupation);
		}

		public void OnRecon()
		{
			Send(TroopsOrderId.Intelligence);
		}
	}
}
