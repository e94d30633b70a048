/*
 * Lets a header view switch six resource counters to an abbreviated number format, chosen once at
 * Awake by the AdditionalResourcesContraction flag.
 */
using System;
using System.Globalization;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Controls;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Controls
{
    public class HeaderResourcesView : BaseView<HeaderResourcesContext>
    {
        public bool AdditionalResourcesContraction;

        public new void Awake()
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
            // Assigning null when the flag is off overwrites any formatter already set on the
            // resource context.
            resource.NumbersProcessing = enable ? FormatNumber : (Func<int, string>) null;
        }

        private static string FormatNumber(int count)
        {
            // Only counts above 1000 are shortened. For example, 1500 becomes 1.5 plus the
            // localised thousand suffix, 2000 becomes 2 because #.# drops a zero fraction, and
            // exactly 1000 stays 1000. The shortened form uses the current culture's decimal
            // separator, while the plain form uses the invariant culture.
            return count > 1000
                ? string.Format("{0:#.#}{1}", (count / 1000f), Localizer.Instance.Localize("command-shortening-thousand"))
                : count.ToString(CultureInfo.InvariantCulture);
        }
    }
}
