/*
 * Backs the popup menu for a tower location on the global map. Refresh copies the current map
 * mode, then reads the note's tower info and occupant alliance to fill the owner name, emblem,
 * button-state index, toggle-button label and a cached header view. Each button handler first
 * closes the popup and stops if the app model is inactive. Otherwise it closes open forms and then
 * does one of four things: switches map mode and recentres on the tower, opens the embassy, opens
 * troop sending with an order, or fetches own locations from the server before opening the emitter
 * info form.
 */
using System.Collections.Generic;

using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.ViewModel.Base.Forms.Emitters;
using Assets.ViewModel.Base.Forms.TroopsInfo;
using Assets.ViewModel.Base.Forms.TroopsSending;

namespace Assets.ViewModel.Base.Popups.GlobalMap
{
	public class GlobalMapTowerMenuContext : GlobalMapMenuContext<LocationNote>
	{
		public GlobalMapTowerMenuContext ()
		{
			// Opening alliance info from the emblem closes this popup through the same ClosePopup
			// path the buttons use.
			AllianceEmblem.AllianceInfoOpening += ClosePopup;
		}

		/// <summary>
		/// Holds the tower header; Refresh rebuilds it only when the tower id differs from the
		/// cached one.
		/// </summary>
		public readonly Property<GlobalMapTowerLocationContext.TowerLocationView>	View = new Property<GlobalMapTowerLocationContext.TowerLocationView>();
		public readonly StringProperty			OwnerName = new StringProperty();
		public readonly StringProperty			ButtonOnGlobalMapLabelText = new StringProperty();
		public readonly AllianceEmblemContext	AllianceEmblem = new AllianceEmblemContext();
		public readonly BoolProperty			HasOwner = new BoolProperty(false);
		/// <summary>
		/// Carries a ButtonStates value as an int: 0 own, 1 foreign, 2 hide all.
		/// </summary>
		public readonly IntProperty			StateIndex = new IntProperty();
		public readonly IntProperty			GlobalMapMode = new IntProperty();

		protected override bool NullableState { get { return false; } }

		protected override void Refresh (UserReadContext user)
		{
			// Copied before the TowerInfo check, so the mode stays current even when the view is
			// cleared.
			GlobalMapMode.Set((int)AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value);

			// Without tower info only View is cleared; owner, emblem, state and label keep their
			// previous values.
			if (this.Note.TowerInfo == null)
			{
				View.Set(null);
				return;
			}

			AllianceNote ownerAllianceNote = null;

			// Foreigh is the default, so it covers both an unoccupied tower and one held by
			// another alliance.
			ButtonStates buttonStatesState = ButtonStates.Foreigh;

			if (this.Note.OccupantAllianceId != null)
			{
				// The note may exist with a null Name, which the hasOwner check below accounts
				// for.
				ownerAllianceNote = AppModel.AllianceNotes[this.Note.OccupantAllianceId.Value];

				// The user's own alliance is tested first, so it takes precedence over the
				// BraredexAllianceId case.
				if (user.Alliance != null && this.Note.OccupantAllianceId == user.Alliance.UserAllianceId)
				{
					buttonStatesState = ButtonStates.Own;
				}
				else if (StaticData.Current.BraredexAllianceId != null && StaticData.Current.BraredexAllianceId.Value == this.Note.OccupantAllianceId)
				{
					// A tower held by the alliance whose id is StaticData's BraredexAllianceId
					// gets state 2, HideAll.
					buttonStatesState = ButtonStates.HideAll;
				}
			}

			StateIndex.Set((int) buttonStatesState);

			// With no named owner, OwnerName becomes empty and the emblem is not updated, so it
			// keeps whatever it last showed.
			var hasOwner = (ownerAllianceNote != null && ownerAllianceNote.Name != null);
			HasOwner.Set(hasOwner);
			OwnerName.Set(hasOwner ? ownerAllianceNote.Name : string.Empty);

			if (hasOwner)
			{
				var allianceEmblemData = new AllianceEmblemData().Set(ownerAllianceNote.Logo,
				                                                      ownerAllianceNote.Id);
				AllianceEmblem.Set(allianceEmblemData, ownerAllianceNote.Name);
			}

			// In Normal mode the label uses the onMap key, in any other mode the onGlobalMap key;
			// OnGlobalMapClicked inverts this mode.
			ButtonOnGlobalMapLabelText.SetLocalizedValue(AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode == GlobalMapContext.GlobalMapStates.Normal ? "controls-globalMapTower-onMap" : "controls-globalMapTower-onGlobalMap");

			// Refreshes for the same tower keep the existing View instance, so Name and MapPos are
			// built only when the tower id changes.
			if (View.Value != null && View.Value.TowerId == this.Note.Id)
			{
				return;
			}

			// Name is the note name, a space, then the localized level header with TowerInfo.Level
			// passed as its argument.
			View.Set(new GlobalMapTowerLocationContext.TowerLocationView
			         {
				         TowerId = this.Note.Id,
				         Name    = string.Format("{0} {1}", this.Note.Name, "forms-emitterInfo-header-level".Localize(this.Note.TowerInfo.Level)),
				         MapPos  = LocationsHelper.GetMapPosString(this.Note.MapPos),
			         });
		}

		#region button events 
		/// <summary>
		/// The popup closes even when the app model is inactive; the mode is inverted before
		/// OpenMap so the map opens in the new mode at the tower's position.
		/// </summary>
		public void OnGlobalMapClicked()
		{
			ClosePopup();

			if (AppModel.IsActive == false)
			{
				return;
			}

			AppViewModel.Forms.Close();
			AppViewModel.MainScene.Context.GlobalMap.InvertMapMode();

			AppViewModel.MainScene.OpenMap(new MapPos(Note.MapPos.X, Note.MapPos.Y), AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode);
		}

		public void OnAllianceBuildingClicked()
		{
			ClosePopup();

			if (AppModel.IsActive == false)
			{
				return;
			}

			AppViewModel.Forms.Close();

			bool isOwn;

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				// isOwn is true only when the user has an alliance with HasAlliance set and its
				// occupied tower ids include this tower; a null or empty list gives false.
				var towerIds = user.Alliance != null ? user.Alliance.Towers.OccupiedTowerIds : null;
				isOwn = user.Alliance != null && user.Alliance.HasAlliance && towerIds != null && towerIds.Count > 0 && towerIds.Contains(Note.Id);
			}

			// An owned tower opens the AllianceNews tab, any other the Diplomacy tab.
			AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State
			                                              {
				                                              TabToOpen = isOwn ? EmbassyContext.Tab.AllianceNews : EmbassyContext.Tab.Diplomacy
			                                              });
		}

		/// <summary>
		/// Opens troop sending filtered to the current user's troops of the given kind, targeting
		/// this location by the negated NoteId and flagged as coming from the global map.
		/// </summary>
		private void Send(TroopsOrderId orderId, TroopsKindId kindId)
		{
			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			                                                  {
				                                                  FilterSettings        = new TroopsFilterHelper.FilterSettings
				                                                                          {
					                                                                          OwnerId      = AppModel.UserId,
					                                                                          TargetId     = -NoteId,
					                                                                          MapObjTypeId = MapObjectTypeId.UserOrLocation,
				                                                                          },
				                                                  Filter                = new TroopsFilterHelper.Filter
				                                                                          {
					                                                                          CategoryFilter = TroopsFilterCategories.ThisUserAll,
					                                                                          KindIdfilter   = kindId,
				                                                                          },
				                                                  OrderId               = orderId,
				                                                  SelectedSectorTroopsPayload = null,
				                                                  SelectedBunkerTroops  = null,
				                                                  FromGlobalMap         = true,
			                                                  });
		}

		public void OnIntelligenceClicked()
		{
			ClosePopup();

			if (AppModel.IsActive == false)
			{
				return;
			}

			AppViewModel.Forms.Close();

			// Reconnaissance sends only recon troops.
			Send(TroopsOrderId.Intelligence, TroopsKindId.Recon);
		}

		public void OnAttackClicked()
		{
			ClosePopup();

			if (AppModel.IsActive == false)
			{
				return;
			}

			AppViewModel.Forms.Close();

			// Attack is an occupation order with troops of every kind.
			Send(TroopsOrderId.Occupation, TroopsKindId.All);
		}

		public void OnReinforcementClicked()
		{
			ClosePopup();

			if (AppModel.IsActive == false)
			{
				return;
			}

			AppViewModel.Forms.Close();

			// Reinforcement also allows troops of every kind.
			Send(TroopsOrderId.Reinforcement, TroopsKindId.All);
		}

		public void OnInTowerClicked()
		{
			ClosePopup();

			if (AppModel.IsActive == false)
			{
				return;
			}

			AppViewModel.Forms.Close();

			// The UI is blocked while the command starts and unblocked when it finishes; only a
			// successful result reaches OnOwnLocationsReceived.
			new GetOwnLocationsCmd(new List<long>{Note.Id}).IfStarting(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked)).IfOk(OnOwnLocationsReceived).IfFinished(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked)).Execute();
		}
		#endregion
		// Note: This need for case when we switch map mode and make closing by this path. In general case close performs in form.
		public override void ClosePopup()
		{
			Close(true);
		}

		/// <summary>
		/// Values match the ints written to StateIndex.
		/// </summary>
		private enum ButtonStates
		{
			Own		= 0,
			Foreigh	= 1,
			HideAll	= 2,
		}

		#region GetEmitterLocationCmd
		/// <summary>
		/// Runs after GetOwnLocationsCmd succeeds; it looks up this tower in the user's cached
		/// locations and wraps it with the user while the read is still open.
		/// </summary>
		private void OnOwnLocationsReceived (WrapperCmd<Void> cmd)
		{
			UserRef<Location> emitterLocation;

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				var location = user.Locations.CachedLocations.Find(cachedLocation => Note.Id == cachedLocation.Id);

				emitterLocation = new UserRef<Location>(user, location);
			}

			AppViewModel.Forms.Open(FormType.EmitterInfoForm, new EmitterInfoContext.State
			                                                  {
				                                                  LocationRef = emitterLocation
			                                                  });
		}
		#endregion
	}
}
