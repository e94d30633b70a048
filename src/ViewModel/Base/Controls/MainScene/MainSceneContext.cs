/*
 * Drives the main game scene by switching between the sector view and the global map, and exposes
 * sound, music and alliance state as bindable properties. The constructor takes the sector context
 * and falls back to new VIP and auto-report contexts when given null. It builds a ContextChildren
 * helper with the map and sector names marked as ignored, so only OpenMap and OpenSector switch
 * those two. Subscribe registers the settings and alliance change events that feed Refresh. While
 * enabled, it listens to form events to log analytics screens.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Map;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.ViewModel.Base.Controls.NotificationPopup;

namespace Assets.ViewModel.Base.Controls.MainScene
{
    public class MainSceneContext : RefreshableContext
    {
        /// <summary>
        /// Consts are compile-time values, so this initializer can use them before they are
        /// declared. The same strings are also the analytics screen names.
        /// </summary>
        private static readonly string[] IgnoredChildren = { GlobalMapFormName, SectorFormName };

        private const string GlobalMapFormName = "GlobalMap";
        private const string SectorFormName = "Sector";

        public readonly SectorContext Sector;
        public readonly MainSceneVipContext Vip;

        private readonly ContextChildren _children;
        /// <summary>
        /// Starts true, so CheckChainChanges logs the sector screen until OpenMap sets it to false.
        /// </summary>
        public readonly BoolProperty SectorActive = new BoolProperty(true);
        public readonly BoolProperty IsSoundEnabled = new BoolProperty();
        public readonly BoolProperty IsMusicEnabled = new BoolProperty();
        public readonly BoolProperty UserInAlliance = new BoolProperty();
        public readonly LongProperty UserAllianceId = new LongProperty();
        public readonly LevelUpManagerContext LevelUpManager = new LevelUpManagerContext();
        public readonly AutoReportOpeningContext AutoBattleReportOpening = new AutoReportOpeningContext();
        public readonly AutoFirstOpenContext AutoFirstOpening = new AutoFirstOpenContext();
        public readonly MainSceneBluelightContext Bluelight = new MainSceneBluelightContext();
        public readonly MainSceneQuestsContext Quests = new MainSceneQuestsContext();
        public readonly GlobalMapContext GlobalMap = new GlobalMapContext();
        public readonly NotificationsContext Notifications = new NotificationsContext();
        public readonly MainSceneChatContext Chat = new MainSceneChatContext();
        public readonly BoolProperty LoyaltyTabOpened = new BoolProperty();
        public bool SessionChestAvailableReward
        {
            get
            {
                // The using block disposes the read handle after the checks. The result is true
                // only when a session chest exists and has an available reward.
                using (var user = AppModel.ReadUser())
                    return user.SessionChest != null && user.SessionChest.AvailableChestReward != null;
            }
        }
        public MainSceneContext(SectorContext sectorContext, MainSceneVipContext vipContext, AutoReportOpeningContext autoReportOpeningContext)
        {
            Sector = sectorContext;
            // Null arguments get fresh contexts. A non-null auto-report context replaces the one
            // created by the field initializer.
            Vip = vipContext ?? new MainSceneVipContext();
            AutoBattleReportOpening = autoReportOpeningContext ?? new AutoReportOpeningContext();
            _children = new ContextChildren(this, IgnoredChildren);
        }

        public void OpenMap()
        {
            // Clears the Map-type cache before the map context is enabled.
            AppModel.Map.Clear(MapCacheTypeId.Map);
            ((IContext)GlobalMap).Enable();
            ((IContext)Sector).Disable();
            // Set after the contexts are swapped, so the flag tracks which view is enabled.
            SectorActive.Set(false);
            AppModel.Analytics.LogScreen(GlobalMapFormName);
        }

        public void OpenSector()
        {
            ((IContext)GlobalMap).Disable();
            ((IContext)Sector).Enable();
            SectorActive.Set(true);
            AppModel.Analytics.LogScreen(SectorFormName);
        }

        protected override void Initialize(UserReadContext user)
        {
            // ProcessLost runs on the payments model when the context initializes.
            AppModel.Payments.ProcessLost();
        }
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.GameSettings.OnChanged);
            Subscriber.Enable(user.Alliance.OnChanged);
        }
        protected override void Refresh(UserReadContext user)
        {
            IsSoundEnabled.Set(user.GameSettings.SoundsEnabled);
            IsMusicEnabled.Set(user.GameSettings.MusicEnabled);
            UserInAlliance.Set(user.Alliance.HasAlliance);
            // When the user has no alliance, the id becomes -1 and UserInAlliance becomes false,
            // even if Alliance.Id holds some other value.
            UserAllianceId.Set(!user.Alliance.HasAlliance ? -1 : user.Alliance.Id);
        }
        protected override void EnableChildren()
        {
            _children.Enable();
        }
        protected override void DisableChildren()
        {
            _children.Disable();
        }
        protected override void OnEnabled()
        {
            // These handlers are removed in OnDisabled, so repeated enable and disable cycles do
            // not stack duplicate handlers.
            AppViewModel.Forms.OnFormStateChanged += CheckOpenedForm;
            AppViewModel.Forms.FormsChainOpened.OnChange += CheckChainChanges;
        }
        protected override void OnDisabled()
        {
            AppViewModel.Forms.OnFormStateChanged -= CheckOpenedForm;
            AppViewModel.Forms.FormsChainOpened.OnChange -= CheckChainChanges;
        }

        private void CheckChainChanges()
        {
            // When the forms chain closes, the scene underneath is logged again. SectorActive
            // picks the sector or map name.
            if (!AppViewModel.Forms.FormsChainOpened.Value)
            {
                AppModel.Analytics.LogScreen(SectorActive ? SectorFormName : GlobalMapFormName);
            }
        }

        private void CheckOpenedForm(IFormState state)
        {
            // Null states and states that are not opened are skipped, so only openings are logged.
            if (state != null && state.IsOpened)
            {
                FormsAnalytics.LogScreen(AppModel.Analytics, state.Type, state.CurrentContextState);
            }
        }
    }
}
