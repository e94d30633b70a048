/*
 * Backs a popup for a portal user note on the global map. Set fills the numbered name, button
 * text, coordinates or an unavailable message, and the map state id. Click starts a direct
 * teleport only for an InactiveFree portal that passes the teleport checks, and closes the popup
 * in every case once a state with a note is present.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;

namespace Assets.ViewModel.Base.Popups
{
	public class GlobalMapTeleportPopupContext : PopupContext<GlobalMapTeleportPopupContext.State>
	{
		public class State
		{
			public UserNote Note;
		}

		public readonly StringProperty Name       = new StringProperty();
		public readonly StringProperty ButtonText = new StringProperty();
		public readonly StringProperty Coordinats = new StringProperty();
		public readonly IntProperty    MapStateId = new IntProperty();

		protected override void Set()
		{
			// With no note, Set returns and every property keeps its previous value.
			if (CurrentState.Note == null)
			{
				return;
			}

			// The note id fills the first placeholder of the localized name.
			Name.Set(string.Format("popups-globalMapTeleport-portalNameWithNumber".Localize(), CurrentState.Note.Id));
			ButtonText.Set(GetButtonText(CurrentState.Note));
			// A locked portal shows the unavailable message instead of its map position.
			Coordinats.Set(CurrentState.Note.MapStateId != Assets.Model.Base.Gameplay.Map.MapStateId.InactiveLocked ? LocationsHelper.GetMapPosString(CurrentState.Note.MapPos) : "popups-globalMapTeleport-portalUnavailable-message".Localize());
			MapStateId.Set((int) CurrentState.Note.MapStateId);
		}

		/// <summary>
		/// Static, so other code can reuse it; a null note gives an empty string, InactiveLocked
		/// gives the OK text, and every other state gives the jump label.
		/// </summary>
		public static string GetButtonText(UserNote note)
		{
			if (note == null)
			{
				return string.Empty;
			}

			switch (note.MapStateId)
			{
				case Assets.Model.Base.Gameplay.Map.MapStateId.InactiveLocked:
					{
						return "global-app_ok".Localize();
					}

				default:
					{
						return "popups-globalMapTeleport-button-jumphHere".Localize();
					}
			}
		}

		public void Click()
		{
			if (CurrentState == null || CurrentState.Note == null)
			{
				return;
			}

			// Only InactiveFree opens the teleport action popup; any other state, including
			// InactiveLocked whose button reads OK, just closes.
			if (CurrentState.Note.MapStateId == Assets.Model.Base.Gameplay.Map.MapStateId.InactiveFree)
			{
				using (var user = AppModel.ReadUser())
				{
					// If either check fails, the popup closes without opening the action popup.
					if (TeleportHelper.CheckTeleportationAvailability(user) == false || TeleportHelper.CheckTeleportTimeLimitAvailability(user, true) == false)
					{
						ClosePopup();
						return;
					}
				}

				AppViewModel.Popups.Open(PopupType.TeleportActionPopup, new TeleportActionPopupContext.State
				                                                        {
					                                                        Note             = CurrentState.Note,
					                                                        IsDirectTeleport = true,
						                                                }
				);
			}

			// Also reached after the action popup opens, so this popup always closes on a click
			// with a note.
			ClosePopup();
		}

		// Note: This need for case when we switch map mode and make closing by this path. In general case close performs in form.
		public override void ClosePopup()
		{
			Close(true);
		}
	}
}
