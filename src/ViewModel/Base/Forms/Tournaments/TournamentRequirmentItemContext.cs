/*
 * Shows one tournament requirement: its name, button text, type id and collected points. On click
 * it sends the user to the part of the game where that kind of point is earned. Set stores the
 * statistics type for OnClick, which closes forms, opens forms or opens the map depending on that
 * type.
 */
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.ViewModel.Base.Forms.ScientificCenter;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
	public class TournamentRequirmentItemContext : SimpleContext, ISettableContext<TournamentRequirmentItemContext.Params>
	{
		private TournamentStatsType _requirmentType;

		public class Params
		{
			public TournamentStatsType StatisticsType;

			public int? CollectedPoints;
		}

		public readonly StringProperty CollectedPoints = new StringProperty();

		public readonly IntProperty RequirmentTypeId = new IntProperty();

		public readonly StringProperty ButtonText = new StringProperty();

		public readonly StringProperty Name = new StringProperty();

		public void Set(Params data)
		{
			_requirmentType = data.StatisticsType;
			Name.Set(TournamentHelper.GetRequirmentName(data.StatisticsType));
			// The type id is the enum value minus one, so a type whose value is 1 becomes id 0.
			RequirmentTypeId.Set((int)data.StatisticsType - 1);
			ButtonText.Set(TournamentHelper.GetRequirmentButtonText(data.StatisticsType));
			// A missing count is shown as 0.
			int collectedPoints = data.CollectedPoints.HasValue ? data.CollectedPoints.Value : 0;
			CollectedPoints.Set(collectedPoints);
		}

		public void OnClick()
		{
			// Types without a case do nothing on click.
			switch (_requirmentType)
			{
				case TournamentStatsType.PvP:
				case TournamentStatsType.ResourcesRobbed:
					AppViewModel.Forms.Close();
					AppViewModel.MainScene.OpenMap();
					break;
				case TournamentStatsType.PvE:
					RadarContext.State radarState = new RadarContext.State();
					radarState.TabToOpen = RadarContext.Tab.RaidLocations;
					AppViewModel.Forms.Open(FormType.RadarForm, radarState);
					break;
				case TournamentStatsType.TroopsTrained:
					AppViewModel.Forms.Open(FormType.UnitShopForm, null);
					break;
				case TournamentStatsType.TowerTroopsKilled:
					// Opens the map, then inverts its mode through the global map context.
					AppViewModel.Forms.Close();
					AppViewModel.MainScene.OpenMap();
					AppViewModel.MainScene.Context.GlobalMap.InvertMapMode();
					break;
				case TournamentStatsType.TechnologiesFinished:
					ScientificCenterContext.State scienceState = new ScientificCenterContext.State();
					scienceState.TabToOpen = ScientificCenterContext.Tab.TechTree;
					AppViewModel.Forms.Open(FormType.ScientificCenterForm, scienceState);
					break;
				case TournamentStatsType.BuildingsFinished:
					// Only closes the current form and opens nothing else.
					AppViewModel.Forms.Close();
					break;
			}
		}
	}
}
