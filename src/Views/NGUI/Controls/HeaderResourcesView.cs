/*
 * When AdditionalResourcesContraction is set, gives six header resource contexts a formatter that
 * shortens counts above 1000 to thousands with a localized suffix. When it is not set, their
 * formatter is cleared to null.
 */
using System;
using System.Globalization;
using Assets.ViewModel.Base.Controls;
using Assets.Views.Base.Common;
using Assets.Model.Base.Common.Localization;

namespace Assets.Views.NGUI.Controls
{
	public class HeaderResourcesView : BaseView<HeaderResourcesContext>
	{
		public bool AdditionalResourcesContraction;
	
		/// <summary>
		/// Context has to be available after base.Awake, because the formatters are assigned
		/// straight after it.
		/// </summary>
		public void Awake()
		{
			base.Awake();
			SetNumberProcessing(Context.Resources.ProtoCrystals, AdditionalResourcesContraction);
			SetNumberProcessing(Context.Resources.Biochips, AdditionalResourcesContraction);
			SetNumberProcessing(Context.Resources.SkillPoints, AdditionalResourcesContraction);
			SetNumberProcessing(Context.Resources.UpgradeBuilding, AdditionalResourcesContraction);
			SetNumberProcessing(Context.Resources.UpgradeTechnology1, AdditionalResourcesContraction);
			SetNumberProcessing(Context.Resources.UpgradeTechnology2, AdditionalResourcesContraction);
		}

		private static void SetNumberProcessing(ResourceContext resource, bool enable)
		{
			resource.NumbersProcessing = !enable ? null : new Func<int, string>(FormatNumber);
		}

		private static string FormatNumber(int count)
		{
			// Counts up to 1000 are printed in full, so 1000 stays "1000". 1500 becomes "1.5" plus
			// the suffix and 2000 becomes "2", because "#.#" drops a zero decimal.
			return count <= 1000 ? count.ToString(CultureInfo.InvariantCulture) : string.Format("{0:#.#}{1}", count / 1000f, Localizer.Instance.Localize("command-shortening-thousand"));
		}
	}
}
