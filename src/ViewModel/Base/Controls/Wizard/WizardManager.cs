/*
 * Drives the tutorial wizards and the helper popup shown over forms and the map. Init subscribes
 * to form state changes, global map mode changes and sector-active changes. On each change,
 * CheckOpenedForm or CheckGlobalMapState reads the user and may pick a wizard type. SetWizard then
 * disables any running wizard, has the provider create the new context and hooks its OnFinished
 * back to DisableCurrentWizard. Static helpers, called by forms on tab switches, move the current
 * wizard's step forward or back or end it. OpenedUI keeps one-time wizards from starting again
 * during the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Collections;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Forms.AllianceMissionForm;
using Assets.ViewModel.Base.Forms.BuildingShop;
using Assets.ViewModel.Base.Forms.Bunker;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Forms.Gems;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.ScientificCenter;
using Assets.ViewModel.Base.Forms.Settings;
using Assets.ViewModel.Base.Forms.UnitShop;
using Assets.ViewModel.Base.Forms.VipStatus;

namespace Assets.ViewModel.Base.Controls.Wizard
{
	public class WizardManager
	{
		public readonly WizardUImanager UImanager = new WizardUImanager();
		/// <summary>
		/// Holds the current wizard context and its type; static code reaches the same instance
		/// through the Wizards property.
		/// </summary>
		private readonly WizardsProvider _wProvider = new WizardsProvider();
		/// <summary>
		/// Only assigned in DisableCurrentWizard, just before Disable is called through it.
		/// </summary>
		private IContext _wizardContext;
		/// <summary>
		/// Localization key for the helper popup. SetWizardHelpText sets it on every form state
		/// change, and CheckVipFormTab and CheckGemsFormTab overwrite it. When it is null or empty,
		/// GetHelperWizardParams returns null.
		/// </summary>
		private string _helperWizardKey;
		private readonly WizardPopupManager _wizardLayer = new WizardPopupManager();
		/// <summary>
		/// A form type counts as having helper text only if it has an entry here;
		/// CanShowHelperWizard checks for the key, and SetWizardHelpText reads the value.
		/// </summary>
		private static readonly Dictionary<int, string> HelperWizardDescriptions = new Dictionary<int, string>
		                                                                           	{
		                                                                           		{(int) FormType.UnitShopForm, "helperWizard-descriptions-unitShopForm"},
																						{(int) FormType.EmbassyForm, "helperWizard-descriptions-embassyForm"},
																						{(int) FormType.CurrentUserInfoForm, "controls-wizardPopup-openedUnitInfo"},
																						{(int) FormType.DailyQuestsForm, "controls-wizardPopup-dailyQuests"},
																						{(int) FormType.GlobalMissionForm, "controls-wizardPopup-globalMissionIntro"},
																						{(int) FormType.UserInfoForm, "controls-wizardPopup-userInfoAssistantOnly"},
																						{(int) FormType.ScientificCenterForm, "controls-wizardPopup-techTreeAssistantOnly"},
																						{(int) FormType.PvpQuestForm, "controls-wizardPopup-pvpIntro"},
																						{(int) FormType.HospitalForm, "controls-wizardPopup-hospital"},
																						{(int) FormType.BlackMarketForm, "controls-wizardPopup-blackMarketInfo"},
																						{(int) FormType.VipStatusForm, "controls-wizardPopup-vipIntro"},
																						{(int) FormType.GemsForm, "forms-gems-activationGemsControlHelp"},
																						{(int) FormType.TournamentSelectorForm, "helperWizard-descriptions-globalEventsSelectorForm"}

		                                                                           	};
		/// <summary>
		/// Per-session flags for wizards that were already started, keyed by small ints used in
		/// CheckOpenedForm and CheckGlobalMapState. The indexer throws KeyNotFoundException for a
		/// missing key, so a new key must be added here first. Reset does not clear these flags.
		/// </summary>
		public readonly Dictionary<int, bool> OpenedUI = new Dictionary<int, bool>
		                                                 	{
		                                                 		{0, false},
																{1, false},
																{2, false},
																{3, false},
																{4, false},
																{5, false},
																{6, false},
																{8, false},
																{7, false},
																{10, false},
																{11, false},
																{12, false}
		                                                 	};

		public WizardManager()
		{
			
		}

		public bool Initialized { get; private set; }

		/// <summary>
		/// Returns without marking Initialized while the app model is inactive, so a later call can
		/// still run the full setup.
		/// </summary>
		public void Init()
		{
			if (!AppModel.IsActive)
				return;

			// The handlers below are added with +=, so a second run would attach each of them
			// twice.
			if (Initialized) throw new InvalidOperationException(@"WizardManager cannot be initialized twice");

			Initialized = true;
			// A global map mode change and a sector toggle both lead to the same check, which does
			// nothing while a sector is shown.
			AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange += CheckGlobalMapState;
			AppViewModel.MainScene.Context.SectorActive.OnChange += CheckGlobalMapState;
			AppViewModel.Forms.OnFormStateChanged += CheckOpenedForm;


			using (UserReadContext user = AppModel.ReadUser())
			{
				// Starts the intro wizard on the first sign-in, when there is no previous sign-in
				// time. It also starts it when intro quests are open but the fluent-quest check
				// fails.
				if (user.Experience.PrevSignInTime == null ||
				    (QuestsHelper.CheckOpenedIntroQuests(user) && !QuestsHelper.CheckOpenedFluentQuestQuests(user)))
				{
					SetWizard(user, WizardType.Intro);
					user.Dispose();
				}
			}

			// Raised only on the path that set Initialized, after the intro wizard may have been
			// created.
			if (OnInitialized != null)
				OnInitialized();
		}

		/// <summary>
		/// Unhooks the form handler and, when the main scene context exists, the sector handler.
		/// Clearing Initialized lets Init run again afterwards.
		/// </summary>
		public void Reset()
		{
			AppViewModel.Forms.OnFormStateChanged -= CheckOpenedForm;
			var mainSceneContext = AppViewModel.MainScene.TryGetContext();
			if (mainSceneContext != null)
				mainSceneContext.SectorActive.OnChange -= CheckGlobalMapState;
			Initialized = false;
		}

		/// <summary>
		/// False while any wizard is active, so the helper popup never replaces a running tutorial.
		/// </summary>
		public bool CanShowHelperWizard
		{
			get
			{
				IFormState state = AppViewModel.Forms.CurrentForm;
				return !_wProvider.IsActive && state != null && HelperWizardDescriptions.ContainsKey((int) state.Type);
			}
		}

		public bool PopupBlocks
		{
			// A popup blocks the UI only when the current wizard's parameters ask for the
			// assistant or for shading; missing parameters count as not blocking.
			get { return (_wProvider.Current != null && _wProvider.Current.Parameters != null) && (_wProvider.Current.Parameters.ShowAssistant || _wProvider.Current.Parameters.ShadeUi); }
		}

		public bool PopupOpened
		{
			get { return _wizardLayer.PopupOpened.Value; }
		}

		public event Action<bool> ActionPanelStateRequested;
		public event Action MapPosPickerStaterequested;

		public event Action OnPopupChanged
		{
			add { _wizardLayer.PopupOpened.OnChange += value; }
			remove { _wizardLayer.PopupOpened.OnChange -= value; }
		}

		/// <summary>
		/// Uses the running wizard's parameters if there is one, otherwise the helper parameters,
		/// which are null when no helper key is set. sync selects OpenSync instead of Open, and
		/// OnRefresh is raised after either call.
		/// </summary>
		public void OpenPopup(bool sync = false)
		{
			WizardPopupParams param = _wProvider.IsActive ? _wProvider.Current.Parameters : GetHelperWizardParams();
			
			if (sync)
				_wizardLayer.OpenSync(param);
			else
				_wizardLayer.Open(param);
			RaiseOnRefresh();
		}

		public void ClosePopup()
		{
			_wizardLayer.CloseSync();
		}

		public event Action OnRefresh;

		public event Action OnInitialized;

		/// <summary>
		/// Reopens only for an active wizard, so a helper popup is never reopened by a refresh.
		/// </summary>
		public void RefreshPopup()
		{
			if (!_wProvider.IsActive)
				return;
			OpenPopup();
		}

		public bool CheckIfWizardIsShown()
		{
			return _wizardLayer.PopupOpened.Value && PopupBlocks;
		}

		/// <summary>
		/// The popup is closed first, even when no wizard exists, and OnRefresh is raised on both
		/// paths. OnFinished is unhooked before the context is disabled, so the context keeps no
		/// reference back to this handler. The step is cleared to None and the provider type is
		/// reset before Disable is called.
		/// </summary>
		public void DisableCurrentWizard()
		{
			_wizardLayer.CloseSync();

			if (_wProvider.Current == null)
			{
				RaiseOnRefresh();
				return;
			}
			_wProvider.Current.OnFinished -= DisableCurrentWizard;
			_wProvider.Current.Step = WizardStep.None;
			_wProvider.ResetCurrentType();
			_wizardContext = _wProvider.Current;
			_wizardContext.Disable();
			RaiseOnRefresh();
		}

		public void RequestMapPosPickerState()
		{
			if (MapPosPickerStaterequested != null)
				MapPosPickerStaterequested();
		}

		public void RequestActionPanelState(bool opened)
		{
			if (ActionPanelStateRequested != null)
				ActionPanelStateRequested(opened);
		}

		/// <summary>
		/// Order matters: the old wizard is disabled before the provider builds a new one. A null
		/// Current means the provider made no wizard for this type and user. Callers that read
		/// _wProvider.Current right after this call rely on it being non-null.
		/// </summary>
		private void SetWizard(UserReadContext user, WizardType type)
		{
			DisableCurrentWizard();
			_wProvider.SetWizard(user, type);
			if (_wProvider.Current == null)
				return;

			// When the wizard finishes, its context calls back into DisableCurrentWizard, which
			// removes this handler again.
			_wProvider.Current.OnFinished += DisableCurrentWizard;
			// Enable is reached through the IContext interface and is skipped when the context is
			// already enabled.
			if (!_wProvider.Current.Enabled)
				((IContext) _wProvider.Current).Enable();
		}

		/// <summary>
		/// Builds a closable, fully shaded popup with the assistant and sound, whose text is the
		/// localized helper key.
		/// </summary>
		private WizardPopupParams GetHelperWizardParams()
		{
			if (string.IsNullOrEmpty(_helperWizardKey))
				return null;

			return new WizardPopupParams
			       	{
			       		ShowClickableBlocker = true,
			       		ShowFullShade = true,
			       		ShowAssistant = true,
			       		ShowCloseButton = true,
			       		NeedPlaySound = true,
			       		Text = Localizer.Instance.Localize(_helperWizardKey)
			       	};
		}

		private void SetWizardHelpText(FormType type)
		{
			// TryGetValue sets the key to null for a form without an entry, so the previous form's
			// helper text does not carry over.
			HelperWizardDescriptions.TryGetValue((int) type, out _helperWizardKey);
		}

		/// <summary>
		/// Static shortcut to the provider of the WizardManager instance held by
		/// AppViewModel.Wizard.
		/// </summary>
		public static WizardProviderBase Wizards
		{
			get { return AppViewModel.Wizard._wProvider; }
		}

		public static void SkipWizard()
		{
			AppViewModel.Wizard.DisableCurrentWizard();
		}

		public static void BuildingShopCheckTab(BuildingShopContext.Tabs tab)
		{
			// Of the building shop tabs, only Workers ends the current wizard; other tabs leave it
			// as it is.
			if (tab == BuildingShopContext.Tabs.Workers)
			{
				AppViewModel.Wizard.DisableCurrentWizard();
			}
		}

		/// <summary>
		/// The Info tab saves the current step in PrevStep and shows BunkerInfoTab. Other tabs
		/// restore PrevStep only while BunkerInfoTab is still shown. Example: step S, then Info
		/// gives BunkerInfoTab with PrevStep S, and another tab gives S again.
		/// </summary>
		public static void CheckBunkerTab(BunkerContext.Tab tab)
		{
			if (!Wizards.BunkerActive)
				return;

			if (tab == BunkerContext.Tab.Info)
			{
				Wizards.Current.PrevStep = Wizards.Current.Step;
				Wizards.Current.SetWizardStep(WizardStep.BunkerInfoTab);
			}
			else
			{
				if (Wizards.Current.Step == WizardStep.BunkerInfoTab)
					Wizards.Current.SetWizardStep(Wizards.Current.PrevStep);
			}
		}

		/// <summary>
		/// For the scientific-report and reinforcements wizards, the matching report tab moves the
		/// tab-hint step on to FirstReport, and any other tab moves FirstReport back to the hint.
		/// The two blocks are checked independently.
		/// </summary>
		public static void CheckMailTab(MailContext.Tabs tab)
		{
			if (Wizards.ScientificReportActive)
			{
				if (tab == MailContext.Tabs.ScientificReports)
				{
					if (Wizards.Current.Step == WizardStep.ScientificTab)
						Wizards.Current.SetWizardStep(WizardStep.FirstReport);
				}
				else
				{
					if (Wizards.Current.Step == WizardStep.FirstReport)
						Wizards.Current.SetWizardStep(WizardStep.ScientificTab);
				}
			}
			if (Wizards.ReinforcementsActive)
			{
				if (tab == MailContext.Tabs.MilitaryReports)
				{
					if (Wizards.Current.Step == WizardStep.MilitaryTab)
						Wizards.Current.SetWizardStep(WizardStep.FirstReport);
				}
				else
				{
					if (Wizards.Current.Step == WizardStep.FirstReport)
						Wizards.Current.SetWizardStep(WizardStep.MilitaryTab);
				}
			}
		}

		public static bool CheckForMailActiveWizardType()
		{
			// True only for an active wizard of one of the three mail-related types.
			return Wizards.IsActive &&
			       (Wizards.CurrentType == WizardType.Mail || Wizards.CurrentType == WizardType.ScientificReport ||
			        Wizards.CurrentType == WizardType.Reinforcements);
		}

		public static bool CheckForBlackMarketActiveWizardType()
		{
			return Wizards.BlackMarketActive;
		}

		public static void CheckSelectedMemberItemmenu(bool opened)
		{
			// Opening the member item menu selects WhiteListItemSelected and closing it returns to
			// AllianceWhiteList. Nothing happens unless the send-resources wizard is active.
			if (Wizards.SendResourcesUnitActive)
				Wizards.Current.SetWizardStep(opened ? WizardStep.WhiteListItemSelected : WizardStep.AllianceWhiteList);
		}

		public static void SettingsCheckTab(SettingsContext.Tab tab)
		{
			if (!Wizards.HelpActive)
				return;

			// Any tab other than Help sets the HelpTab hint step; opening Help leaves the step
			// unchanged.
			if (tab != SettingsContext.Tab.Help)
				Wizards.Current.SetWizardStep(WizardStep.HelpTab);
		}

		public static void UnitShopCheckTab(UnitShopContext.Tab tab)
		{
			if (tab == UnitShopContext.Tab.Infantry)
			{
				if (Wizards.TroopsActive)
				{
					// The spearman quest step is chosen only when the previous step was the
					// infantry hint and the current step is not one of the three listed steps.
					// Unlike the bunker and scientific handlers, PrevStep is not written here.
					if (Wizards.Current.PrevStep == WizardStep.InfantryTab &&
					    Wizards.Current.Step != WizardStep.UnitShopQueueBoost &&
					    Wizards.Current.Step != WizardStep.UnitShopAssistantOnly &&
					    Wizards.Current.Step != WizardStep.SectorNavigationQuests)
						Wizards.Current.SetWizardStep(WizardStep.UnitShopSpearmanQuest);
				}
			}
			else
			{
				if (Wizards.TroopsActive)
				{
					// Leaving Infantry while a unit quest step is shown goes back to the
					// InfantryTab hint.
					if (Wizards.Current.Step == WizardStep.UnitShopSpearmanQuest ||
					    Wizards.Current.Step == WizardStep.UnitShopHuntressQuest)
						Wizards.Current.SetWizardStep(WizardStep.InfantryTab);
				}
			}
		}

		public static void ScientificCenterCheckTab(ScientificCenterContext.Tab tab)
		{
			if (!Wizards.ScientificActive && !Wizards.BuyDrawingActive)
				return;

			// On the TechTree tab, the TechTree step moves to ScientificCenterInfoTab and the step
			// is remembered in PrevStep. Any other step ends the wizard. Other tabs restore
			// PrevStep only from ScientificCenterInfoTab.
			if (tab == ScientificCenterContext.Tab.TechTree)
			{
				if (Wizards.Current.Step == WizardStep.TechTree)
				{
					Wizards.Current.PrevStep = Wizards.Current.Step;
					Wizards.Current.SetWizardStep(WizardStep.ScientificCenterInfoTab);
				}
				else
				{
					AppViewModel.Wizard.DisableCurrentWizard();
				}
			}
			else
			{
				if (Wizards.Current.Step == WizardStep.ScientificCenterInfoTab)
					Wizards.Current.SetWizardStep(Wizards.Current.PrevStep);
			}
		}

		public static int GetTechElementPositionX()
		{
			// Returns -1 when the current type is not Scientific or BuyDrawing, or when the typed
			// context is null; the Y getter below follows the same rule.
			switch (Wizards.CurrentType)
			{
				case WizardType.Scientific:
					var sContext = Wizards.Scientific;
					return sContext == null ? -1 : sContext.TechIndexX;
				case WizardType.BuyDrawing:
					var bddContext = Wizards.BuyDrawing;
					return bddContext == null ? -1 : bddContext.TechIndexX;
				default:
					return -1;
			}
		}

		public static int GetTechElementPositionY()
		{
			switch (Wizards.CurrentType)
			{
				case WizardType.Scientific:
					var sContext = Wizards.Scientific;
					return sContext == null ? -1 : sContext.TechIndexY;
				case WizardType.BuyDrawing:
					var bddContext = Wizards.BuyDrawing;
					return bddContext == null ? -1 : bddContext.TechIndexY;
				default:
					return -1;
			}
		}

		public static void EmbassyCheckTab(EmbassyContext.Tab tab)
		{
			// The send-resources wizard ends on any embassy tab except AllianceInfo. This check
			// runs before the join-alliance handling.
			if (Wizards.SendResourcesUnitActive && tab != EmbassyContext.Tab.AllianceInfo)
			{
				AppViewModel.Wizard.DisableCurrentWizard();
				return;
			}

			if (tab == EmbassyContext.Tab.Alliances)
			{
				// For join-alliance, returning to Alliances from the wrong-tab hint resumes the
				// selector. Leaving Alliances from the selector or the wrong-subtab step shows the
				// wrong-tab hint.
				if (Wizards.JoinAllianceActive)
				{
					if (Wizards.Current.Step == WizardStep.AlliancesWrongTab)
						Wizards.Current.SetWizardStep(WizardStep.JoinAllianceSelector);
				}
			}
			else
			{
				if (Wizards.JoinAllianceActive)
				{
					if (Wizards.Current.Step == WizardStep.JoinAllianceSelector ||
					    Wizards.Current.Step == WizardStep.WrongAlliancesSubtab)
						Wizards.Current.SetWizardStep(WizardStep.AlliancesWrongTab);
				}
			}
		}

		public static void CheckEmbassyAlliancesSubTab(AlliancesTabContext.Tab tab)
		{
			// Same pattern one level down: the EnterToAlliance subtab toggles between the selector
			// and the wrong-subtab hint.
			if (tab == AlliancesTabContext.Tab.EnterToAlliance)
			{
				if (Wizards.JoinAllianceActive)
				{
					if (Wizards.Current.Step == WizardStep.WrongAlliancesSubtab)
						Wizards.Current.SetWizardStep(WizardStep.JoinAllianceSelector);
				}
			}
			else
			{
				if (Wizards.JoinAllianceActive)
				{
					if (Wizards.Current.Step == WizardStep.JoinAllianceSelector)
						Wizards.Current.SetWizardStep(WizardStep.WrongAlliancesSubtab);
				}
			}
		}

		public static void CheckDailyQuestsTabs(DailyQuestKind tab)
		{
			// The daily quests wizard ends as soon as a tab other than Daily is chosen.
			if (Wizards.DailyQuestsActive && tab != DailyQuestKind.Daily)
				AppViewModel.Wizard.DisableCurrentWizard();
		}

		public bool NeedBlockCoordPicker
		{
			// True only during the GoToPosition step of the map navigation wizard.
			get { return Wizards.MapNavigationActive && Wizards.Current.Step == WizardStep.GoToPosition; }
		}

		/// <summary>
		/// Does not check for an active wizard, so callers must make sure Current exists.
		/// </summary>
		public void ProcessPickerStep(bool showCoordPicker)
		{
			Wizards.Current.SetWizardStep(showCoordPicker ? WizardStep.CoordPicker : WizardStep.MapPinView);
		}

		public void DisableByCoordsPickerHiding()
		{
			if (Wizards.MapNavigationActive && Wizards.Current.Step == WizardStep.GoToPosition)
				AppViewModel.Wizard.DisableCurrentWizard();
		}

		public static void DisableByGlobalMapDrag()
		{
			// The raid location wizard ends when the map is dragged during either of its two
			// global map steps.
			if (Wizards.RaidLocationActive)
			{
				if (Wizards.Current.Step == WizardStep.GlobalMap ||
				    Wizards.Current.Step == WizardStep.GlobalMapRaidLocation)
				{
					AppViewModel.Wizard.DisableCurrentWizard();
					return;
				}
			}
		}

		public bool ChangeCameraZoom
		{
			// True only during the BeaconsMap step of the map navigation wizard.
			get { return Wizards.MapNavigationActive && Wizards.Current.Step == WizardStep.BeaconsMap; }
		}

		/// <summary>
		/// Runs on every state change, including a form closing, and updates the helper key first.
		/// In each case, return and break have the same effect because nothing follows the switch.
		/// </summary>
		private void CheckOpenedForm(IFormState state)
		{
			SetWizardHelpText(state.Type);
			switch (state.Type)
			{
				case FormType.QuestInfoForm:
					// Quest info is ignored while the intro wizard runs. The quest's prototype id
					// is mapped first, and the completions are checked only when the id maps to
					// None.
					if (state.IsOpened && !_wProvider.IntroActive)
					{
						var ctxQuestInfo = state.CurrentContextState as QuestInfoContext.State;
						if (ctxQuestInfo != null)
						{
							using (UserReadContext user = AppModel.ReadUser())
							{
								WizardType wType = GetWizardTypeByQuest(ctxQuestInfo.QuestState.Get(user).PrototypeId);
								if (wType == WizardType.None)
									wType = GetwizardTypeByCompletions(ctxQuestInfo.QuestState.Get(user));
								if (wType != WizardType.None)
								{
									SetWizard(user, wType);
									if (wType != WizardType.None)
										_wProvider.Current.SetQuestState(user, ctxQuestInfo.QuestState);
								}
							}
						}
					}
					break;
				case FormType.BlackMarketForm:
					if (!state.IsOpened || _wProvider.BlackMarketActive)
						return;

					using (UserReadContext user = AppModel.ReadUser())
					{
						// The black market wizard starts once per session while this fluent quest
						// is not yet completed, and only if that wizard is not already active.
						bool questIsNotComplete = !user.Quests.CompletedFluentQuests.Contains(120);
						if (questIsNotComplete && !OpenedUI[2])
						{
							SetWizard(user, WizardType.BlackMarket);
							user.Dispose();
							_wProvider.Current.SetWizardStep(WizardStep.BlackMarketForm);
							OpenedUI[2] = true;
						}
					}
					break;
				case FormType.HospitalForm:
					// The user read is limited to deciding and creating the wizard. isHosp carries
					// the result out, so the step and the completion command run after the read
					// context is released.
					if (!state.IsOpened || OpenedUI[10])
						return;

					bool isHosp;
					using (UserReadContext user = AppModel.ReadUser())
					{
						isHosp = !user.Quests.IsWizardCompleted(WizardKindId.HospitalFirst);
						if (isHosp)
							SetWizard(user, WizardType.Hospital);
					}
					if (isHosp)
					{
						OpenedUI[3] = true;
						_wProvider.Current.SetWizardStep(WizardStep.Hospital);
						new AddCompletedWizardCmd(WizardKindId.HospitalFirst).Execute();
					}
					break;
				case FormType.ScientificCenterForm:
					if (!state.IsOpened || OpenedUI[4])
						return;

					// When the scientific wizard is already running, only the flag is set.
					if (Wizards.ScientificActive)
						OpenedUI[4] = true;
					else
					{
						var ctxScientific = state.CurrentContextState as ScientificCenterContext.State;
						// When the form opens straight onto the Info tab, the wizard is still
						// created but no step is set and the flag stays false. Example: TabToOpen
						// is Info, so outroSkipScientific is true and the next opening tries
						// again.
						bool outroSkipScientific = ctxScientific != null && ctxScientific.TabToOpen == ScientificCenterContext.Tab.Info;
						bool isScientific;
						using (UserReadContext user = AppModel.ReadUser())
						{
							isScientific = user.Technologies.HasActiveTechnology(1058);
							if (!isScientific)
								SetWizard(user, WizardType.Scientific);
						}

						if (!isScientific && !OpenedUI[4] && !outroSkipScientific)
						{
							_wProvider.Current.SetWizardStep(WizardStep.TechTreeAssistantOnly);
							OpenedUI[4] = true;
						}
					}
					break;
				case FormType.CurrentUserInfoForm:
					if (!state.IsOpened || OpenedUI[1])
						return;

					// The same pattern as the unit shop below: an already active wizard just sets
					// the flag. Otherwise the wizard starts, and its step is assigned directly
					// through the property rather than through SetWizardStep.
					if (_wProvider.PersonalSettingActive)
						OpenedUI[1] = true;
					else
					{
						using (UserReadContext user = AppModel.ReadUser())
						{
							if (!user.Quests.CompletedFluentQuests.Contains(126))
							{
								SetWizard(user, WizardType.PersonalSettings);
								OpenedUI[1] = true;
								user.Dispose();
								_wProvider.Current.Step = WizardStep.PersonalSettingsAssistantOnly;
							}
						}
					}
					break;
				case FormType.UnitShopForm:
					if (!state.IsOpened || OpenedUI[0])
						return;

					if (_wProvider.TroopsActive)
						OpenedUI[0] = true;
					else
					{
						using (UserReadContext user = AppModel.ReadUser())
						{
							if (!user.Quests.CompletedFluentQuests.Contains(110))
							{
								SetWizard(user, WizardType.Troops);
								user.Dispose();
								OpenedUI[0] = true;
								_wProvider.Current.Step = WizardStep.UnitShopAssistantOnly;
							}
						}
					}
					break;
				case FormType.ObeliskForm:
					// The flag is checked before IsOpened, so once set, even close events return
					// here early.
					if (OpenedUI[11])
						return;

					if (state.IsOpened)
					{
						using (UserReadContext user = AppModel.ReadUser())
						{
							Skill obelisk = user.Skills.Get().FirstOrDefault(s => s.TypeId == 1);
							// The obelisk wizard starts only with no skill being researched, no
							// skill of type 1 learned and a nonzero point count.
							if (!user.Skills.IsSkillResearching() && obelisk == null && user.Skills.Points != 0)
							{
								SetWizard(user, WizardType.Obelisk);
								_wProvider.Current.Step = WizardStep.ObeliskTreeElement;
								OpenedUI[11] = true;
							}
						}
					}
					break;
				case FormType.EmbassyForm:
					if (!state.IsOpened || OpenedUI[6])
						return;

					if (_wProvider.JoinAllianceActive)
						OpenedUI[6] = true;
					else
					{
						using (UserReadContext user = AppModel.ReadUser())
						{
							if (!user.Quests.CompletedFluentQuests.Contains(121))
							{
								SetWizard(user, WizardType.JoinAlliance);
								user.Dispose();
								_wProvider.Current.SetWizardStep(WizardStep.JoinAllianceAssistantOnly);
								OpenedUI[6] = true;
							}
						}
					}
					break;
				case FormType.DailyQuestsForm:

					// This case uses break where the others use return; the effect is the same.
					if (!state.IsOpened || OpenedUI[8])
						break;

					using (UserReadContext user = AppModel.ReadUser())
					{
						double dailyQuests = user.Stats.GetValue(StatsTypeId.DailyQuestCompleted);
						double dailyAllianceQuests = user.Stats.GetValue(StatsTypeId.AllianceDailyQuestCompleted);
						// Both stat values at or below Double.Epsilon means no daily or alliance
						// daily quest was ever completed. The wizard also requires that no daily
						// quest is in progress.
						if (dailyQuests <= Double.Epsilon &&
						    dailyAllianceQuests <= Double.Epsilon &&
						    !user.Quests.DailyQuestsInProgres())
						{
							OpenedUI[8] = true;
							SetWizard(user, WizardType.DailyQuests);
							user.Dispose();
							_wProvider.Current.SetWizardStep(WizardStep.DailyQuest);
						}
					}
					break;
				case FormType.QuestsForm:

					// During the intro wizard the quests form is ignored, except at its Outro
					// step.
					if (!state.IsOpened || (_wProvider.IntroActive && _wProvider.Current.Step != WizardStep.Outro))
						return;

					using (UserReadContext user = AppModel.ReadUser())
					{
						bool allQuestsCompleted = user.Quests.GetCompletedQuests().FirstOrDefault(q => q.PrototypeId == 200161) != null;
						// The default wizard starts when the fluent quest is not completed, or
						// when the listed quest prototype is among the completed quests.
						if (!user.Quests.CompletedFluentQuests.Contains(161) || allQuestsCompleted)
						{
							SetWizard(user, WizardType.DefaultWizard);
							user.Dispose();
							if (allQuestsCompleted && !OpenedUI[7])
								_wProvider.Current.SetWizardStep(WizardStep.AllTutorialQuestsCompleted);
							else
								_wProvider.Current.SetWizardInitialStep(state.CurrentContextState);
							// The all-completed step is shown only once. Example: first opening
							// with all completed, the flag is false, so AllTutorialQuestsCompleted
							// is shown and the flag becomes true. The next opening uses
							// SetWizardInitialStep with the form's context state.
							OpenedUI[7] = allQuestsCompleted;
						}
					}
					break;


				case FormType.GlobalMissionForm:

					if (!state.IsOpened)
						return;

					using (UserReadContext user = AppModel.ReadUser())
					{
						// break leaves both the using block and the switch, so no step is set and
						// no command runs.
						if (user.Quests.IsWizardCompleted(WizardKindId.GlobalMission))
							break;

						SetWizard(user, WizardType.GlobalMission);
					}
					_wProvider.Current.SetWizardStep(WizardStep.GlobalMissionInfo);
					new AddCompletedWizardCmd(WizardKindId.GlobalMission).Execute();
					break;

				case FormType.PvpQuestForm:

					if (!state.IsOpened)
						return;

					using (UserReadContext user = AppModel.ReadUser())
					{
						if (user.Quests.IsWizardCompleted(WizardKindId.PvP))
							break;

						SetWizard(user, WizardType.PVP);
					}
					_wProvider.Current.SetWizardStep(WizardStep.PVPIntro);
					new AddCompletedWizardCmd(WizardKindId.PvP).Execute();
					break;

				case FormType.VipStatusForm:
					if (!state.IsOpened)
						return;

					var ctxVip = state.CurrentContextState as VipStatusContext.State;
					// The VIP wizard starts only when the form opens onto the Vip tab; other tabs
					// return without starting it.
					if (ctxVip == null || ctxVip.TabToOpen != VipStatusContext.Tab.Vip)
						return;

					SetVipStatusFormWizard();
					break;
			}
		}

		/// <summary>
		/// Runs once per user, gated by the completed-wizard check, not by OpenedUI. The completion
		/// command is executed right after the wizard and its first step are set.
		/// </summary>
		private void SetVipStatusFormWizard()
		{

			using (UserReadContext user = AppModel.ReadUser())
			{
				if (user.Quests.IsWizardCompleted(WizardKindId.VipForm))
					return;

				SetWizard(user, WizardType.VIP);
				_wProvider.Current.SetWizardStep(WizardStep.VipIntro);
				new AddCompletedWizardCmd(WizardKindId.VipForm).Execute();
			}
		}

		/// <summary>
		/// Does nothing while a sector is shown. Normal map mode may start the raid location
		/// wizard, and any other mode may start map navigation.
		/// </summary>
		private void CheckGlobalMapState()
		{
			if (AppViewModel.MainScene.Context.SectorActive.Value)
				return;

			using (UserReadContext user = AppModel.ReadUser())
			{
				if (AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value == Assets.ViewModel.Base.Controls.MainScene.Map.GlobalMapContext.GlobalMapStates.Normal)
				{
					// A running raid location or map navigation wizard is not replaced by a new
					// raid location wizard.
					if (Wizards.RaidLocationActive || Wizards.MapNavigationActive)
						return;

					var quest = user.Quests.OpenedStates.FirstOrDefault(q => q.PrototypeId == 200111);
					// Starts when the quest is opened but not completed, once per session.
					if (quest != null && quest.StateId != QuestStateId.Completed && !OpenedUI[5])
					{
						SetWizard(user, WizardType.RaidLocation);
						_wProvider.Current.SetWizardStep(WizardStep.GlobalMapAssistantOnly);
						OpenedUI[5] = true;
					}
				}
				else
				{
					bool hasNavigationQuest = Wizards.MapNavigationActive;
					var quest = user.Quests.OpenedStates.FirstOrDefault(q => q.PrototypeId == 215002);
					// Map navigation starts when no navigation wizard runs and its quest is opened
					// but not completed, once per session.
					bool navigationQuestShown = !hasNavigationQuest &&
					                            quest != null &&
					                            quest.StateId != QuestStateId.Completed &&
					                            !OpenedUI[12];
					if (navigationQuestShown)
					{
						SetWizard(user, WizardType.MapNavigation);
						_wProvider.Current.SetWizardStep(WizardStep.BeaconsMapAssistantOnly);
						OpenedUI[12] = true;
						// Also setting flag 5 keeps the raid location wizard from starting later
						// in this session.
						OpenedUI[5] = true;
					}
				}
			}
		}


		/// <summary>
		/// Maps quest prototype ids to wizard types. Any id not listed gives None, which makes the
		/// caller fall back to GetwizardTypeByCompletions.
		/// </summary>
		private WizardType GetWizardTypeByQuest(int prototypeId)
		{
			switch (prototypeId)
			{
				case 200102:
				case 200103:
				case 200104:
				case 200106:
				case 200107:
				case 200109:
				case 200114:
				case 200115:
				case 200116:
				case 200122:
				case 200123:
				case 200146:
				case 200147:
				case 70631:
				case 70760:
					return WizardType.SimpleBuilding;
				case 200113:
					return WizardType.Mail;
				case 200120:
					return WizardType.BlackMarket;
				case 200154:
					return WizardType.Ratings;
				case 200124:
					return WizardType.Help;
				case 200108:
				case 200117:
					return WizardType.Scientific;
				case 200181:
					return WizardType.BuyDrawing;
				case 200126:
					return WizardType.PersonalSettings;
				case 200110:
				case 200118:
					return WizardType.Troops;
				case 200149:
				case 200150:
					return WizardType.Bunker;
				case -1:
					return WizardType.ScientificReport;
				case 200111:
				case 200119:
				case 200127:
				case 200134:
				case 200142:
					return WizardType.RaidLocation;
				case 200121:
					return WizardType.JoinAlliance;
				case 200153:
					return WizardType.SendResourcesUnit;
				case 200151:
					return WizardType.ResourceClicker;
				case 200135:
					return WizardType.Hospital;
				case 200125:
					return WizardType.Reinforcements;
				default:
					return WizardType.None;
			}
		}


		/// <summary>
		/// Returns None when Completions is null. Otherwise only the first completion is read, and
		/// only its client code decides MapNavigation.
		/// </summary>
		private WizardType GetwizardTypeByCompletions(QuestState state)
		{
			if (state.Completions == null)
				return WizardType.None;

			if (state.Completions[0].ByClient != null && state.Completions[0].ByClient.Code == QuestCompletionByClientCode.OpenTowersMap)
				return WizardType.MapNavigation;
			return WizardType.None;
		}

		private void RaiseOnRefresh()
		{
			if (OnRefresh != null)
				OnRefresh();
		}

		/// <summary>
		/// Ends whatever wizard is running when buying the given object type still misses
		/// resources. A null or empty missing-resources set leaves the wizard as it is.
		/// </summary>
		public static void CheckForResourcesCapacity(int typeId)
		{
			bool recyclingQuestIsNeed;
			using (UserReadContext user = AppModel.ReadUser())
			{
				var sot = StaticData.GetObjectType(typeId);
				var resources = user.Buying.GetBuyingObject(sot).Buyable.MissingResources;
				recyclingQuestIsNeed = resources != null && !resources.IsEmpty();
			}
			if (recyclingQuestIsNeed)
				AppViewModel.Wizard.DisableCurrentWizard();
		}

		/// <summary>
		/// A resource counts as ready when its amount differs from its limit by more than
		/// Double.Epsilon, meaning it is not at the cap. Uranium is checked before titanite.
		/// Example: uranium 500 with limit 1000 is ready; the first building storing at least 1.0
		/// uranium is returned, and one storing 0.5 is skipped. Returns null when no building
		/// matches.
		/// </summary>
		public static long? GetTargetResourceBuilding(UserReadContext user)
		{
			Resources res = user.Resources.Raw;
			bool uraniumReady = Math.Abs(res.Uranium - user.Resources.ResourcesLimit.Uranium) > Double.Epsilon;
			bool titaniteReady = Math.Abs(res.Titanite - user.Resources.ResourcesLimit.Titanite) > Double.Epsilon;

			if (uraniumReady)
			{
				var building = user.Sector.Buildings.FirstOrDefault(b => b.BuildingInfo.LocalStorage != null && b.BuildingInfo.LocalStorage.Uranium >= 1.0);
				if (building != null)
					return building.Id;
			}

			if (titaniteReady)
			{
				var building = user.Sector.Buildings.FirstOrDefault(b => b.BuildingInfo.LocalStorage != null && b.BuildingInfo.LocalStorage.Titanite >= 1.0);
				if (building != null)
					return building.Id;
			}
			return null;
		}

		/// <summary>
		/// Advances the first step of several linear chains, one transition per call. At
		/// BeaconsMapAssistantOnly it raises the map position picker request instead of changing
		/// the step.
		/// </summary>
		public static void SetNextStepExternally()
		{
			if (!Wizards.IsActive)
				return;

			if (Wizards.Current.Step == WizardStep.PreRecommendedQuest)
			{
				Wizards.Current.SetWizardStep(WizardStep.RecommendedQuest);
			}
			else if (Wizards.Current.Step == WizardStep.PreJoinAllianceSelector)
			{
				Wizards.Current.SetWizardStep(WizardStep.JoinAllianceSelector);
			}
			else if (Wizards.Current.Step == WizardStep.GlobalMissionOutro)
			{
				Wizards.Current.SetWizardStep(WizardStep.GlobalMissionRadar);
			}
			else if (Wizards.Current.Step == WizardStep.GlobalMissionInfo)
			{
				Wizards.Current.SetWizardStep(WizardStep.GlobalMissionTime);
			}
			else if (Wizards.Current.Step == WizardStep.PVPIntro)
			{
				Wizards.Current.SetWizardStep(WizardStep.PVPTime);
			}
			else if (Wizards.Current.Step == WizardStep.VipIntro)
			{
				Wizards.Current.SetWizardStep(WizardStep.VipLevel);
			}
			else if (Wizards.Current.Step == WizardStep.Hospital)
			{
				Wizards.Current.SetWizardStep(WizardStep.HospitalUpgradeInfo);
			}
			else if (Wizards.Current.Step == WizardStep.PVPOutro)
			{
				Wizards.Current.SetWizardStep(WizardStep.PVPGlobalMap);
			}
			else if (Wizards.Current.Step == WizardStep.BeaconsMapAssistantOnly)
			{
				AppViewModel.Wizard.MapPosPickerStaterequested();
			}
		}

		/// <summary>
		/// Second advance action, also one transition per call. Example VIP chain: VipIntro goes to
		/// VipLevel through the first action, then VipPoints, VipActivationOrPurchase and
		/// VipBonuses through this one. PVP: Progress goes to Trophies, then Outro here, then
		/// GlobalMap through the first action.
		/// </summary>
		public static void SetNextStepExternally2()
		{
			if (!Wizards.IsActive)
				return;

			if (Wizards.Current.Step == WizardStep.GlobalMissionTime)
			{
				Wizards.Current.SetWizardStep(WizardStep.GlobalMissionInfoContimue);
			}
			else if (Wizards.Current.Step == WizardStep.PVPTime)
			{
				Wizards.Current.SetWizardStep(WizardStep.PVPContinue);
			}
			else if (Wizards.Current.Step == WizardStep.GlobalMissionProgress)
			{
				Wizards.Current.SetWizardStep(WizardStep.GlobalMissionTrophies);
			}
			else if (Wizards.Current.Step == WizardStep.PVPProgress)
			{
				Wizards.Current.SetWizardStep(WizardStep.PVPTrophies);
			}
			else if (Wizards.Current.Step == WizardStep.PVPTrophies)
			{
				Wizards.Current.SetWizardStep(WizardStep.PVPOutro);
			}
			else if (Wizards.Current.Step == WizardStep.VipLevel)
			{
				Wizards.Current.SetWizardStep(WizardStep.VipPoints);
			}
			else if (Wizards.Current.Step == WizardStep.VipPoints)
			{
				Wizards.Current.SetWizardStep(WizardStep.VipActivationOrPurchase);
			}
            else if (Wizards.Current.Step == WizardStep.VipActivationOrPurchase)
            {
                Wizards.Current.SetWizardStep(WizardStep.VipBonuses);
            }
			else if (Wizards.Current.Step == WizardStep.GlobalMissionTrophies)
			{
				Wizards.Current.SetWizardStep(WizardStep.GlobalMissionOutro);
			}
		}

		public static void HandleAllianceMissionTab(AllianceMissionContext.Tab tab)
		{
			// In the PVP progress, trophies and global map steps, any tab other than MissionInfo
			// ends the wizard.
			if (Wizards.PVPActive)
			{
				if (Wizards.Current.Step == WizardStep.PVPProgress ||
				    Wizards.Current.Step == WizardStep.PVPTrophies ||
				    Wizards.Current.Step == WizardStep.PVPGlobalMap)
				{
					if (tab != AllianceMissionContext.Tab.MissionInfo)
						AppViewModel.Wizard.DisableCurrentWizard();
				}
			}
		}

		public static void CheckVipFormTab(VipStatusContext.Tab tab)
		{
			// Overwrites the helper key set when the form opened. DailyLoyalty also ends the
			// running wizard first, and other tabs leave the key as it is.
			switch (tab)
			{
				case VipStatusContext.Tab.Vip:
					AppViewModel.Wizard._helperWizardKey = "controls-wizardPopup-vipIntro";
					break;
				case VipStatusContext.Tab.DailyLoyalty:
					AppViewModel.Wizard.DisableCurrentWizard();
					AppViewModel.Wizard._helperWizardKey = "controls-wizardPopup-loyaltyIntro";
					break;
			}
		}

		public static void CheckGemsFormTab(GemsFormContext.Tab tab)
		{
			// Switches the helper text between the activation and crafting help; other tabs keep
			// the current key.
			switch (tab)
			{
				case GemsFormContext.Tab.Activation:
					AppViewModel.Wizard._helperWizardKey = "forms-gems-activationGemsControlHelp";
					break;
				case GemsFormContext.Tab.Crafting:
					AppViewModel.Wizard._helperWizardKey = "forms-gems-craftingGemsControl-help";
					break;
			}
		}

		public static bool UILockStatus
		{
			get
			{
				// The UI stays locked while the intro wizard runs and is released at its Outro
				// step.
				return Wizards.CurrentType == WizardType.Intro &&
				       !(Wizards.Current.Step == WizardStep.Outro);
			}
		}

		public static bool EnableClickableBlockerAfterContinue
		{
			// These three flags are false when no wizard is active; otherwise they copy the
			// current wizard's parameters.
			get { return Wizards.IsActive && Wizards.Current.Parameters.EnableClickableBlockerAfterContinue; }
		}

		public static bool ShowAssistanAfterContinue
		{
			get { return Wizards.IsActive && Wizards.Current.Parameters.ShowAssistanAfterContinue; }
		}

		public static bool ShowFullShadeAfterContinue
		{
			get { return Wizards.IsActive && Wizards.Current.Parameters.ShowFullShadeAfterContinue; }
		}
	}
}
