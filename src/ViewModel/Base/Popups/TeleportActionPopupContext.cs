/*
 * Drives the popup that confirms moving the user's sector to a noted map position, by direct or
 * random teleport. Set fills the captions and texts for the teleport mode. It then reads the user
 * for the current position and the sector look, and reads the note for the target position. OnMove
 * checks that the user has the matching teleport item. Without it, this popup closes and the
 * unavailable popup opens in item-info mode with the same note. Otherwise the position change is
 * requested and the popup closes.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.ViewModel.Base.Popups {
	public class TeleportActionPopupContext : PopupContext<TeleportActionPopupContext.State> {

		public class State {
			public UserNote Note;
			public bool IsDirectTeleport;
		}

		public readonly IntProperty TeleportTypeId = new IntProperty();
		public readonly StringProperty Caption = new StringProperty();
		public readonly StringProperty ImportantInfo = new StringProperty();
		public readonly StringProperty NewMapPos = new StringProperty();
		public readonly StringProperty CurrentMapPos = new StringProperty();
		public readonly StringProperty GenaralInfo = new StringProperty();
		public readonly Property<SectorSkinType> SkinType = new Property<SectorSkinType>();
		public readonly IntProperty SectorIconId = new IntProperty();
		public readonly IntProperty SectorSkinId = new IntProperty(-1);
		public readonly BoolProperty SectorSkinExistance = new BoolProperty();
		
		protected override void Set() {
			if (CurrentState == null) return;

			// 1 for a direct teleport, 0 for a random one.
			TeleportTypeId.Set(CurrentState.IsDirectTeleport ? 1 : 0);
			Caption.Set(TeleportHelper.GetActionPopupCaption(CurrentState.IsDirectTeleport));
			ImportantInfo.Set(TeleportHelper.GetImportantTeleportInfo(CurrentState.IsDirectTeleport));
			GenaralInfo.Set(TeleportHelper.GetGeneralTeleportInfo(CurrentState.IsDirectTeleport));

			using (var user = AppModel.ReadUser()) {
				CurrentMapPos.Set(LocationsHelper.GetMapPosString(user.MapPos));

				bool isActiveSkin = user.Sector.SkinData != null;
				SectorSkinExistance.Set(isActiveSkin);

				// With skin data, SkinType comes from the skin's static type. Without it,
				// SectorIconId is derived from the user's experience level. SectorSkinId is set in
				// both cases and starts at -1.
				if (user.Sector.SkinData != null) {
					SkinType.Set(StaticData.GetSectorSkinType(user.Sector.SkinData.CurrentSkinTypeId));
				}
				else {
					SectorIconId.Set(GlobalMapSectorsHelper.GetSectorSkin(user.Experience.Level));
				}
				SectorSkinId.Set(GlobalMapSectorsHelper.GetSectorFullSkinId(user, AppModel.UserNotes[AppModel.UserId]));
			}

			// A missing note passes a null position to GetMapPosString.
			NewMapPos.Set(LocationsHelper.GetMapPosString(CurrentState.Note == null ? null : CurrentState.Note.MapPos));
		}

		public void OnMove() {
			if (CurrentState == null) {
				return;
			}
			bool isTeleportExist;

			using (var user = AppModel.ReadUser()) {
				// The second argument is the inverse of IsDirectTeleport, so a random teleport
				// passes true.
				isTeleportExist = TeleportHelper.CheckTeleportItemExistance(user, !CurrentState.IsDirectTeleport);
			}

			if (!isTeleportExist) {
				ClosePopup();
				AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup, new TeleportationUnavailablePopupContext.State { InfoType = TeleportInfoType.ItemInfo, Note = CurrentState.Note });
				return;
			}

			TeleportHelper.ChangeMapPosition(CurrentState.Note, CurrentState.IsDirectTeleport);
			ClosePopup();
		}

		public override void ClosePopup() {
			Close(true);
		}
	}
}
