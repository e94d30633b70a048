/*
 * Hosts two tabs, the alliance ratings list and the join-immediately list. It creates one
 * `TabItem` per `Tab` value, in declaration order, each with its own loader. Refresh selects tab 0
 * for alliance members and tab 1 otherwise. Both tab contexts raise `OnJoinInited`, which sets the
 * static `JoinAllianceInProgress`. `UpdateCommandStatus` clears that flag once the user's alliance
 * is not loading.
 */
using System;

using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;

namespace Assets.ViewModel.Base.Forms.Embassy
{
    public class AlliancesTabContext : RefreshableContext
    {
        public readonly TabsContext Tabs;
        public readonly BoolProperty ShowDefaultAlliancesList = new BoolProperty();
        private bool _userHasAlliance;


        public AlliancesTabContext()
        {
            // Array position equals enum order, so `AlliancesList` is index 0 and
            // `EnterToAlliance` index 1, matching the indices chosen in Refresh.
            Tab[] tabs = (Tab[])Enum.GetValues(typeof(Tab));
            var tabItems = new TabItem[tabs.Length];
            for (int i = 0; i < tabs.Length; i++) {
                tabItems[i] = CreateTabItem(tabs[i]);
            }
            Tabs = new TabsContext(tabItems);
        }


        private TabItem CreateTabItem(Tab tab)
        {
            switch (tab) {
                case Tab.AlliancesList:
                    return GetAlliancesListTab();
                case Tab.EnterToAlliance:
                    return GetEnterToAllianceTab();
                default:
                    // A new `Tab` value without a case here makes the constructor throw.
                    throw new InvalidOperationException("Tab doesn't exists");
            }
        }


        protected override void Refresh(UserReadContext user)
        {
            // Stores membership for the ratings loader and the list visibility in one step.
            ShowDefaultAlliancesList.Set(_userHasAlliance = user.Alliance.HasAlliance);
            Tabs.Index = user.Alliance.HasAlliance ? 0 : 1;
        }


        protected virtual TabItem GetAlliancesListTab()
        {
            var context = new Ratings.AlliancesDataContext();
            context.OnJoinInited += OnJoinInited;
            return new TabItem(context,
                               () => context.LoadRatings(_userHasAlliance));
        }


        protected virtual TabItem GetEnterToAllianceTab()
        {
            var context = new EnterImmediatelyTabContext();
            context.OnJoinInited += OnJoinInited;
            return new TabItem(context, context.LoadAlliances);
        }


        public void UpdateCommandStatus(UserReadContext user)
        {
            // While the alliance is loading, the flag stays set, so the join still counts as in
            // progress.
            if (user.Alliance.IsLoading) {
                return;
            }
            JoinAllianceInProgress = false;
        }


        /// <summary>
        /// Static, so every instance shares one flag.
        /// </summary>
        public static bool JoinAllianceInProgress { get; private set; }


        private static void OnJoinInited()
        {
            JoinAllianceInProgress = true;
        }


        public enum Tab
        {
            AlliancesList,
            EnterToAlliance
        }
    }
}
