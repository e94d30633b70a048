/*
 * Replaces the active wizard with a new context object chosen from a WizardType. It records that
 * type, so the base class's typed accessors and Active flags line up with the new context. Each
 * successful call discards the previous context. An unknown type throws and leaves both fields as
 * they were. ResetCurrentType clears only the type and leaves the context object assigned.
 */
using System;
using Assets.Model.Base.Gameplay;

namespace Assets.ViewModel.Base.Controls.Wizard {
    public class WizardsProvider : WizardProviderBase {
        #region Manage

        /// <summary>
        /// Each case builds a fresh context, so its state starts over even when the same type was
        /// already active. PersonalSettings maps to ChangeNameWizardContext and ScientificReport
        /// maps to TechElementWizardContext, so callers need the ChangeName and TechElement
        /// accessors for those types.
        /// </summary>
        public void SetWizard(UserReadContext user, WizardType type) {
            switch (type) {
                case WizardType.Intro:
                    _currentWizard = new IntroWizardContext();
                    break;
                case WizardType.SimpleBuilding:
                    _currentWizard = new SimpleBuildingWizardContext();
                    break;
                case WizardType.Mail:
                    _currentWizard = new MailWizardContext();
                    break;
                case WizardType.BlackMarket:
                    _currentWizard = new BlackMarketWizardContext();
                    break;
                case WizardType.Ratings:
                    _currentWizard = new RatingsWizardContext();
                    break;
                case WizardType.Help:
                    _currentWizard = new HelpWizardContext();
                    break;
                case WizardType.Scientific:
                    _currentWizard = new ScientificWizardContext();
                    break;
                case WizardType.PersonalSettings:
                    _currentWizard = new ChangeNameWizardContext();
                    break;
                case WizardType.Troops:
                    _currentWizard = new TroopsTrainingWizardContext();
                    break;
                case WizardType.Bunker:
                    _currentWizard = new BunkerWizardContext();
                    break;
                case WizardType.Hospital:
                    _currentWizard = new HospitalWizardContext();
                    break;
                case WizardType.Obelisk:
                    _currentWizard = new ObeliskWizardContext();
                    break;
                case WizardType.ScientificReport:
                    _currentWizard = new TechElementWizardContext();
                    break;
                case WizardType.RaidLocation:
                    _currentWizard = new RaidLocationWizardContext();
                    break;
                case WizardType.JoinAlliance:
                    _currentWizard = new JoinAllianceWizard();
                    break;
                case WizardType.SendResourcesUnit:
                    _currentWizard = new SendResourcesWizardContext();
                    break;
                case WizardType.ResourceClicker:
                    _currentWizard = new CollectResourcesWizardContext();
                    break;
                case WizardType.DailyQuests:
                    _currentWizard = new DailyQuestsWizardContext();
                    break;
                case WizardType.DefaultWizard:
                    _currentWizard = new DefaultWizardContext();
                    break;
                case WizardType.BuyDrawing:
                    _currentWizard = new BuyDrawingWizardContext();
                    break;
                case WizardType.GlobalMission:
                    _currentWizard = new GlobalMissionsWizard();
                    break;
                case WizardType.PVP:
                    _currentWizard = new PVPWizard();
                    break;
                case WizardType.VIP:
                    _currentWizard = new VIPWizardContext();
                    break;
                case WizardType.Reinforcements:
                    _currentWizard = new ReinforcementsWizardContext();
                    break;
                // The base class has no typed accessor for this context; reach it through
                // GetByType<MapNavigationWizardContext>().
                case WizardType.MapNavigation:
                    _currentWizard = new MapNavigationWizardContext();
                    break;
                // Any other value, WizardType.None included, throws before either field is
                // written, so the previous wizard and type stay intact.
                default:
                    throw new ArgumentException("WizardProviderBase: unknown wizard type");
            }

            // The type is stored only after a context was built, so after a successful call the
            // two fields always agree.
            _wType = type;
        }

        /// <summary>
        /// Only the type changes: Current keeps the old context, so IsActive may remain true and
        /// the typed accessors still return it, but every ...Active flag becomes false.
        /// </summary>
        public void ResetCurrentType() {
            _wType = WizardType.None;
        }
        #endregion
    }
}
