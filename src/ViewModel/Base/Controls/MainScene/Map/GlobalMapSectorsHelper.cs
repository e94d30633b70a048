/*
 * Stateless helpers that turn a sector's user note into what the map shows: owner type, teleport
 * state and skin id. They also provide a position-based note comparer and a check that the current
 * user has a map position. Sector contexts call these on each refresh. Skin ids come from the live
 * sector skin and experience for the current user, and from the note for everyone else.
 */
namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
	using System.Collections.Generic;
	using System.Reflection;
	using Assets.Dependencies.Logging;
	using Assets.Model.Base;
	using Assets.Model.Base.Common.Localization;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Map;
	using Assets.Model.Base.Gameplay.Users.Notes;
	using Assets.ViewModel.Base.Popups;

	public class GlobalMapSectorsHelper
	{
		public enum SectorSkins
		{
			DemoUser = 0,
			Level01_5 = 1,
			Level05_15 = 2,
			Level15_30 = 3,
			Level30 = 4,
			LandingZone = 5,
		}

		public enum SectorOwnerType
		{
			CurrentUser = 0,
			ForeignUser = 1,
			LandingZone = 2,
		}

		public enum SectorTeleportationState
		{
			None = 0,
			InProgress = 1,
		}

		private static readonly ILog Log = Dependencies.Logging.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public class UserNoteMapPosComparer : IEqualityComparer<UserNote>
		{
			public bool Equals(UserNote note1, UserNote note2)
			{
				// Two notes are equal only when both have a map position and the positions match.
				return note1.MapPos != null && note2.MapPos != null && note1.MapPos.Equals(note2.MapPos);
			}

			public int GetHashCode(UserNote note)
			{
				// XOR of X and Y, so equal positions always give equal hashes.
				return (note.MapPos.X ^ note.MapPos.Y).GetHashCode();
			}
		}

		public static SectorTeleportationState GetSectorTeleportationStateId(UserReadContext user, UserNote note)
		{
			if (note == null)
				return SectorTeleportationState.None;

			// The state is in progress when this is the player's own sector while the map is
			// moving, or when the pending move target equals this note's position.
			return ((note.Id == Assets.Model.Base.AppModel.UserId && user.Map.StateId == MapStateId.ActiveMoving)
				|| (user.Map.ChangingToMapPos != null && user.Map.ChangingToMapPos.Equals(note.MapPos)))
				? SectorTeleportationState.InProgress
				: SectorTeleportationState.None;
		}

        public static int GetSectorSkin(UserNote note)
        {
			// A null note is logged and gets the lowest-level skin.
			if (note == null)
			{
				Log.Error("GlobalMapSectorsHelper: requested SectorSkin for null UserNote");
				return (int)SectorSkins.Level01_5;
			}

	        if (note.MapStateId == MapStateId.InactiveFree || note.MapStateId == MapStateId.InactiveLocked)
		        return (int) SectorSkins.LandingZone;

            if (note.Id == 0L)
                return (int)SectorSkins.DemoUser;

            // A stored skin id other than -1 takes precedence over the level-based one.
            if (note.SectorSkinId != -1)
                return note.SectorSkinId;

            return GetSectorSkin(note.Level);
        }

        public static int GetSectorFullSkinId(UserReadContext user, UserNote note)
        {
			if (note == null)
				return -1;

			// Free inactive sectors get the fixed id 3 before any skin or character lookup.
			if (note.MapStateId == MapStateId.InactiveFree)
				return 3;

            bool isMe = note.Id == Assets.Model.Base.AppModel.UserId;
            int skinId = isMe ? GetMySectorSkin(user) : GetSectorSkin(note);

            if (note.CharacterTypeId != null)
            {
                // Example: CharacterTypeId 2 gives flag 3 and index 1; with skinId 4 the digits
                // join to "14", so the result is 14. CharacterTypeId 0 gives index 0 and "04",
                // which parses as 4.
                int flagTypeId = note.CharacterTypeId.Value + 1;
                int genderIndex = flagTypeId / 2;
                int skin = System.Convert.ToInt32(string.Format("{0}{1}", genderIndex, skinId));
                return skin;
            }
            return skinId;
        }

		public static int GetMySectorSkin(UserReadContext user)
		{
			// A non-default sector skin takes precedence; otherwise the experience level picks
			// one.
			if (user.Sector.SkinData != null && user.Sector.SkinData.CurrentSkinTypeId != Model.Base.Gameplay.SectorScene.SectorSkinType.DefaultId)
				return user.Sector.SkinData.CurrentSkinTypeId;

			return GetSectorSkin(user.Experience.Level);
		}

		public static int GetSectorSkin(int level)
		{
			// Example: level 20 fails the 30 check and passes the 15 check, giving Level15_30.
			// Levels below 5 give Level01_5.
			if (level >= 30) 
				return (int)SectorSkins.Level30;
			if (level >= 15) 
				return (int)SectorSkins.Level15_30;
			if (level >= 5) 
				return (int)SectorSkins.Level05_15;
			
			return (int)SectorSkins.Level01_5;
		}

		public static SectorOwnerType? GetSectorOwnerType(UserNote note)
		{
			if (note == null)
				return null;

			// The current user's note counts as CurrentUser whatever its map state.
			if (note.Id == AppModel.UserId)
				return SectorOwnerType.CurrentUser;

			return (note.MapStateId == MapStateId.InactiveLocked || note.MapStateId == MapStateId.InactiveFree)
					? SectorOwnerType.LandingZone
					: SectorOwnerType.ForeignUser;
		}

		public static bool CheckIsMapAllowed()
		{	
			bool result;
			// The read context is disposed before the message box opens.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				result = user.MapPos != null;
			}
			
			if (!result)
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("controls-messageBox-youCantGoToMapNow"), 
					DialogResult.Ok,
					true);

			return result;
		}
	}
}
