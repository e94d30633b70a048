/*
 * Describes a game cluster read from JSON under short keys: id, locale, segment addresses and
 * optional details. The extension maps the details' Population codes 0, 1 and 2 to three localized
 * population labels. It returns an empty string for null details or any other code.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Json;

namespace Assets.Model.Base.Common.Settings
{
	public class GameCluster
	{
		[JsonAttribute("i")]
		public int Id;

		[JsonAttribute("c")]
		public string Locale;

		[JsonAttribute("s")]
		public List<string> SegmentAddresses;

		[JsonAttribute("d")]
		public ClusterDetails Details;

		public class ClusterDetails
		{
			[JsonAttribute("p")]
			public int Population;

			[JsonAttribute("l")]
			public string Locale;

			[JsonAttribute("n")]
			public string Name;
		}
	}

	public static class ClusterDetailsExtentions
	{
		/// <summary>
		/// Being an extension method, it can be called on a null details value and handles that
		/// case instead of throwing.
		/// </summary>
		public static string GetLocalizedPopulation(this GameCluster.ClusterDetails details)
		{
			if (details == null)
			{
				return string.Empty;
			}

			switch (details.Population)
			{
				case 0:
					return Localizer.Instance.Localize("forms-settings-serverSelection-serverPopulation-low");
				case 1:
					return Localizer.Instance.Localize("forms-settings-serverSelection-serverPopulation-medium");
				case 2:
					return Localizer.Instance.Localize("forms-settings-serverSelection-serverPopulation-height");
				default:
					return string.Empty;
			}
		}
	}
}
