/*
 * Reads tournament point requirements from the sign-in parameters. Create takes the first entry
 * that starts with "tournaments:", cuts it at the first colon and parses the rest as JSON. Without
 * such an entry it returns settings whose RequiredPoints list is null.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Common.Settings
{
	public class TournamentSettings
	{
		[JsonAttribute("p")]
		public List<RequiredPoints> RequiredPoints;
		
		public static TournamentSettings Create(Gameplay.Login.SignInResultDto dto)
		{
			string tournamentParameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("tournaments:"));

			if (tournamentParameter == null)
			{
				return new TournamentSettings();
			}

			int semicolonIndex = tournamentParameter.IndexOf(':');

			string settingsStr = tournamentParameter.Substring(semicolonIndex + 1);

			return JsonMain.FromJsonStr<TournamentSettings>(settingsStr, false);
		}
	}

	/// <summary>
	/// One JSON entry: the points needed for a tournament stats type, kept apart for alliance and
	/// personal tournaments.
	/// </summary>
	public class RequiredPoints
	{
		[JsonAttribute("t")]
		public Gameplay.Quests.Data.TournamentStatsType StatsType;
		[JsonAttribute("a")]
		public bool AllianceTournament;
		[JsonAttribute("p")]
		public int Points;
	}
}
