/*
 * Holds the one active wizard context together with its WizardType and exposes typed views of it.
 * Derived classes write both protected fields; WizardsProvider.SetWizard sets them together. Every
 * typed getter is an `as` cast of Current, so it yields null when no context exists or the context
 * is another class. Every "...Active" flag combines IsActive with an equality test on CurrentType,
 * so the flags follow the stored type rather than the context's actual class. WizardPopupParams is
 * a plain settings object for one wizard popup step.
 */
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard {
    public class WizardProviderBase {
        #region Properties
        /// <summary>
        /// Set by derived classes together with _currentWizard, but it can be reset to
        /// WizardType.None on its own, which leaves the context in place.
        /// </summary>
        protected WizardType _wType;
        /// <summary>
        /// Null until a derived class assigns it; nothing in this class clears it again.
        /// </summary>
        protected BaseWizardContext _currentWizard;

        public WizardType CurrentType
        {
            get { return _wType; }
        }

        public BaseWizardContext Current
        {
            get { return _currentWizard; }
        }

        /// <summary>
        /// True only when a context exists and its own Enabled flag is set; every ...Active flag
        /// below and GetByType depend on this check.
        /// </summary>
        public bool IsActive
        {
            get { return (null != Current && Current.Enabled); }
        }

        /// <summary>
        /// Like every typed accessor here, this does not check IsActive, so it returns a disabled
        /// context too; it yields null when Current is null or of another class.
        /// </summary>
        public BlackMarketWizardContext BlackMarket
        {
            get { return Current as BlackMarketWizardContext; }
        }

        public BunkerWizardContext Bunker
        {
            get { return Current as BunkerWizardContext; }
        }

        public BuyDrawingWizardContext BuyDrawing
        {
            get { return Current as BuyDrawingWizardContext; }
        }

        /// <summary>
        /// WizardsProvider creates this class for WizardType.PersonalSettings, so this accessor
        /// matches PersonalSettingActive.
        /// </summary>
        public ChangeNameWizardContext ChangeName
        {
            get { return Current as ChangeNameWizardContext; }
        }

        public CollectResourcesWizardContext CollectResources
        {
            get { return Current as CollectResourcesWizardContext; }
        }

        public DailyQuestsWizardContext Daily
        {
            get { return Current as DailyQuestsWizardContext; }
        }

        public DefaultWizardContext Default
        {
            get { return Current as DefaultWizardContext; }
        }

        public GlobalMissionsWizard GlobalMission
        {
            get { return Current as GlobalMissionsWizard; }
        }

        public HelpWizardContext Help
        {
            get { return Current as HelpWizardContext; }
        }

        public HospitalWizardContext Hospital
        {
            get { return Current as HospitalWizardContext; }
        }

        public IntroWizardContext Intro
        {
            get { return Current as IntroWizardContext; }
        }

        public JoinAllianceWizard JoinAlliance
        {
            get { return Current as JoinAllianceWizard; }
        }

        public MailWizardContext Mail
        {
            get { return Current as MailWizardContext; }
        }

        public ObeliskWizardContext Obelisk
        {
            get { return Current as ObeliskWizardContext; }
        }

        public PVPWizard PVP
        {
            get { return Current as PVPWizard; }
        }

        public RaidLocationWizardContext Raids
        {
            get { return Current as RaidLocationWizardContext; }
        }

        public RatingsWizardContext Ratings
        {
            get { return Current as RatingsWizardContext; }
        }

        public ScientificWizardContext Scientific
        {
            get { return Current as ScientificWizardContext; }
        }

        public SendResourcesWizardContext SendResources
        {
            get { return Current as SendResourcesWizardContext; }
        }

        public SimpleBuildingWizardContext Building
        {
            get { return Current as SimpleBuildingWizardContext; }
        }

        /// <summary>
        /// WizardsProvider creates this class for WizardType.ScientificReport, so this accessor,
        /// not Scientific, matches ScientificReportActive.
        /// </summary>
        public TechElementWizardContext TechElement
        {
            get { return Current as TechElementWizardContext; }
        }

        public TroopsTrainingWizardContext TroopsTraining
        {
            get { return Current as TroopsTrainingWizardContext; }
        }

        public VIPWizardContext VIP
        {
            get { return Current as VIPWizardContext; }
        }

        public ReinforcementsWizardContext Reinforcements
        {
            get { return Current as ReinforcementsWizardContext; }
        }
        #endregion

        #region Enums properties
        /// <summary>
        /// Example: after SetWizard(user, WizardType.Mail) with the context enabled, MailActive is
        /// true and every other flag false; after ResetCurrentType every flag is false, even if
        /// IsActive stays true.
        /// </summary>
        public bool DefaultActive
        {
            get { return (IsActive && (WizardType.DefaultWizard == CurrentType)); }
        }

        public bool IntroActive
        {
            get { return (IsActive && (WizardType.Intro == CurrentType)); }
        }

        public bool BuildingActive
        {
            get { return (IsActive && (WizardType.SimpleBuilding == CurrentType)); }
        }

        public bool ScientificActive
        {
            get { return (IsActive && (WizardType.Scientific == CurrentType)); }
        }

        public bool ScientificReportActive
        {
            get { return (IsActive && (WizardType.ScientificReport == CurrentType)); }
        }

        public bool TroopsActive
        {
            get { return (IsActive && (WizardType.Troops == CurrentType)); }
        }

        public bool MailActive
        {
            get { return (IsActive && (WizardType.Mail == CurrentType)); }
        }

        public bool BlackMarketActive
        {
            get { return (IsActive && (WizardType.BlackMarket == CurrentType)); }
        }

        public bool HospitalActive
        {
            get { return (IsActive && (WizardType.Hospital == CurrentType)); }
        }

        public bool BunkerActive
        {
            get { return (IsActive && (WizardType.Bunker == CurrentType)); }
        }

        public bool HelpActive
        {
            get { return (IsActive && (WizardType.Help == CurrentType)); }
        }

        public bool RaidLocationActive
        {
            get { return (IsActive && (WizardType.RaidLocation == CurrentType)); }
        }

        public bool PersonalSettingActive // include change name
        {
            get { return (IsActive && (WizardType.PersonalSettings == CurrentType)); }
        }

        public bool RatingsActive
        {
            get { return (IsActive && (WizardType.Ratings == CurrentType)); }
        }

        public bool JoinAllianceActive
        {
            get { return (IsActive && (WizardType.JoinAlliance == CurrentType)); }
        }

        public bool CollectResourcesActive
        {
            get { return (IsActive && (WizardType.ResourceClicker == CurrentType)); }
        }

        public bool SendResourcesUnitActive
        {
            get { return (IsActive && (WizardType.SendResourcesUnit == CurrentType)); }
        }

        public bool DailyQuestsActive
        {
            get { return (IsActive && (WizardType.DailyQuests == CurrentType)); }
        }

        public bool BuyDrawingActive
        {
            get { return (IsActive && (WizardType.BuyDrawing == CurrentType)); }
        }

        public bool GlobalMissionActive
        {
            get { return (IsActive && (WizardType.GlobalMission == CurrentType)); }
        }

        public bool PVPActive
        {
            get { return (IsActive && (WizardType.PVP == CurrentType)); }
        }

        public bool VipActive
        {
            get { return (IsActive && (WizardType.VIP == CurrentType)); }
        }

        public bool ReinforcementsActive
        {
            get { return (IsActive && (WizardType.Reinforcements == CurrentType)); }
        }

        public bool MapNavigationActive
        {
            get { return (IsActive && (WizardType.MapNavigation == CurrentType)); }
        }

        #endregion

        /// <summary>
        /// Unlike the typed accessors, this returns null while the wizard is inactive. Example:
        /// with a disabled MailWizardContext, GetByType&lt;MailWizardContext&gt;() gives null while
        /// the Mail property still returns the context.
        /// </summary>
        public T GetByType<T>() where T : BaseWizardContext {
            return IsActive ? Current as T : null;
        }
    }

    /// <summary>
    /// Every bool defaults to false and Text and Track default to null; NavArrowType is nullable,
    /// so it can be left unset.
    /// </summary>
    public class WizardPopupParams {
        public System.Action WizardCallback;
        public bool LockUi;
        public bool ShowClickableBlocker;
        public bool ShowClickableBlocker2;
        public bool EnableSelectionArea;
        public bool EnableClickableBlockerAfterContinue;
        public bool ShowAssistanAfterContinue;
        public bool ShowFullShadeAfterContinue;
        public bool ShadeUi;
        public bool ShowFullShade;
        public bool ShowNavigation;
        public bool ShowAssistant;
        public bool ShowCloseButton;
        public bool ShowNextButton;
        public bool ShowNextButton2;
        public bool ShowSkipButton;
        public bool ResetShadeAfterClick;
        public bool ResetSelectionAreaAfterClick;
        public bool NeedPlaySound;
        public string Text;
        public string Track;
        public WizardPopupContext.ArrowType? NavArrowType;
    }
}
