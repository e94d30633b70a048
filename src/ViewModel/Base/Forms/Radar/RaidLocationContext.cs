/*
 * Fills the display properties of one raid location row and remembers its map position for
 * navigation. Set copies the avatar, static type name, level, strength, kind and story flag. It
 * writes the coordinates and distance only when the positions exist, and it returns the same
 * context so calls can be chained. OnGoToClick closes the forms and opens the map on the
 * remembered position.
 */
namespace Assets.ViewModel.Base.Forms.Radar
{
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Map;
	using Assets.Model.Base.Gameplay.Raids.Data;
	using Assets.Model.Base.Gameplay.Static;
	using Assets.Model.Base.Gameplay.Units;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Controls;

	/// <summary>
	/// One raid location in a list: its avatar, name, level, strength and distance from the
	/// user's sector; a click shows it on the global map.
	/// </summary>
	public class RaidLocationContext : SimpleContext
	{
		public readonly LocationAvatarContext Avatar = new LocationAvatarContext();
		public readonly StringProperty Name = new StringProperty();
		public readonly IntProperty Level = new IntProperty();
		public readonly IntProperty Strength = new IntProperty();
		public readonly IntProperty KindId = new IntProperty();
		public readonly BoolProperty IsStory = new BoolProperty();
		public readonly StringProperty MapPosX = new StringProperty();
		public readonly StringProperty MapPosY = new StringProperty();
		public readonly StringProperty Distance = new StringProperty();

		private MapPos _mapPos;

		public RaidLocationContext Set(UserReadContext user, RaidLocation location)
		{
			_mapPos = location.MapPos;

			Avatar.Set(location);
			var type = StaticData.GetRaidLocationType(location.TypeId);
			// An unknown type id gives an empty name instead of failing.
			Name.Set(type != null ? (string) type.Name : string.Empty);
			Level.Set(location.Level);
			Strength.Set(location.Strength);
			KindId.Set((int) location.KindId);
			IsStory.Set(location.StoryInfo != null);

			if (location.MapPos != null)
			{
				MapPosX.Set(location.MapPos.X);
				MapPosY.Set(location.MapPos.Y);
			}

			// The distance is cast to int before formatting, so 12.7 shows as "12". The text is
			// empty when either the user's or the location's position is missing.
			Distance.Set(user.MapPos != null && location.MapPos != null
				? ((int) UnitWrapperReadOnly.GetDistance(user.MapPos, location.MapPos)).ToString()
				: string.Empty);

			return this;
		}

		public void OnGoToClick()
		{
			// A location set without a position leaves _mapPos null, and the click then does
			// nothing.
			if (_mapPos == null)
				return;

			AppViewModel.Forms.Close();
			AppViewModel.MainScene.OpenMap(_mapPos);
		}
	}
}
