/*
 * Bound to a tower location note, this context does no work of its own on refresh and only raises
 * OnRefreshed so a listener can redraw the tower area. A differing occupant alliance or tower
 * level makes two notes unequal.
 */
namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
	using System;
	using Assets.Model.Base.Gameplay;
	using Model.Base.Gameplay.Locations.Notes;

	public class GlobalMapTowerLocationAreaContext : GlobalMapItemContext<LocationNote>
	{
		public LocationNote LocationNote
		{
			get { return Note; }
		}

		protected override bool CheckEquals(LocationNote value)
		{
			return base.CheckEquals(value)
			       && Note.OccupantAllianceId == value.OccupantAllianceId
			       && Note.TowerInfo?.Level == value.TowerInfo?.Level;
		}

		public event Action<GlobalMapTowerLocationAreaContext> OnRefreshed;
		
		protected override void OnRefresh(UserReadContext user)
		{
			if (OnRefreshed != null)
				OnRefreshed(this);
		}

		public override void OpenMenu()
		{
		}
	}
}
