/*
 * View model for the daily quests form. It reads the user's daily quest states, counts new,
 * in-progress and completed quests for every kind, and lists only the quests of the selected tab's
 * kind. Changing TabIndex runs SetTab. SetTab loads the tab, or, for the alliance and VIP tabs,
 * may open a dialog that sets the tab back to the previous one. The item callbacks for quest
 * started and reward collected reload the list through LoadQuests. Each item receives the
 * CloseQuestContext that is created when the form is enabled and flushed when it is disabled. A
 * small derived context also shows a black market reset item as a trophy.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Vip;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.MiscItems;
using Assets.ViewModel.Base.Forms.BlackMarket.VIPItems;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.DailyQuests
{
	public class DailyQuestsContext : FormContext<DailyQuestsContext.State>
	{
		/// <summary>
		/// Descriptions are matched by QuestId = PrototypeId - 180000. For example, prototype
		/// 180007 looks up the description whose QuestId is 7.
		/// </summary>
		private const int DailyQuestPidStart = 180000;
		/// <summary>
		/// Black market prototype ids for the reset item of each tab. The VIP tab tries 10054 first
		/// and falls back to 10004.
		/// </summary>
		private const int ItemResetDailyPersonalQuestsPid = 10002;
		private const int ItemResetDailyAllianceQuestsPid = 10003;
		private const int ItemResetDailyVipQuestsPid = 10054;
		private const int ItemResetDailyVipQuestsLegacyPid = 10004;

		public readonly Collection<DailyQuestItemContext> Items = new Collection<DailyQuestItemContext>();
		public readonly BoolProperty VipsEnabled = new BoolProperty();

		public readonly BoolProperty CompletedPersonalQuests = new BoolProperty();
		public readonly BoolProperty CompletedCommonQuests = new BoolProperty();
		public readonly BoolProperty CompletedVipQuests = new BoolProperty();

		public readonly BoolProperty ShowPersonalQuestProgress = new BoolProperty();
		public readonly BoolProperty ShowCommonQuestProgress = new BoolProperty();
		public readonly BoolProperty ShowVipQuestProgress = new BoolProperty();
		public readonly BoolProperty NoDailyQuests = new BoolProperty();
		public readonly BoolProperty DisableRestDailyUI = new BoolProperty();

		public readonly IntProperty PersonalQuestsCount = new IntProperty();
		public readonly IntProperty CommonQuestsCount = new IntProperty();
		public readonly IntProperty VipQuestsCount = new IntProperty();

		public readonly IntProperty TabIndex = new IntProperty();
		public readonly StringProperty Time = new StringProperty();
		public readonly StringProperty TimerTitle = new StringProperty();
		public readonly StringProperty VipTitle = new StringProperty();
		public readonly BoolProperty HasDailyResetItems = new BoolProperty();

		/// <summary>
		/// Set during the item projection once an in-progress quest of the current kind is reached.
		/// It is cleared at the end of LoadQuests.
		/// </summary>
		private bool _someQuestInProgress;
		private bool _noQuests;
		private bool _completedQuestsLimitReached;
		/// <summary>
		/// Tab index of the last LoadQuests call. The alliance and VIP dialogs restore this value
		/// when their tab cannot be shown.
		/// </summary>
		private int _prevTabIndex;
		private BlackMarketItem _blackMarketItem;

		private CloseQuestContext _closeQuestsContext;

		/// <summary>
		/// Null until SetTab first runs. After that, Refresh loads this kind instead of the one
		/// derived from CurrentState.
		/// </summary>
		private DailyQuestKind? _currentTab;

		/// <summary>
		/// Cached next refresh time. Refresh clears it so SetTimer queries it again, while
		/// RefreshOnNormalized reuses the cached value.
		/// </summary>
		private DateTime? _nextRefreshTime;

		public DailyQuestsContext()
		{
		}

		protected override void Initialize(UserReadContext user)
		{
			HelpText.Set("controls-wizardPopup-dailyQuests");
			TitleText.Set(Localizer.Instance.Localize("forms-dailyQuestsForm-formTitle"));
			// From here on, every TabIndex.Set, including those in Refresh and in the dialog
			// callbacks, can reach SetTab.
			TabIndex.OnChange += SetTab;
			VipsEnabled.Set(VipWrapper.VipFeatureEnabled(user));
		}

		protected override void OnEnabled()
		{
			// A new instance is made on each enable and handed to every item built by LoadQuests.
			_closeQuestsContext = new CloseQuestContext();
		}

		protected override void OnDisabled()
		{
			_closeQuestsContext.Flush();
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Quests.DailyQuestsChanged);
			Subscriber.Enable(user.Quests.StatesChanged);
			Subscriber.EnableOnNormalized(user);
		}

		private void SetTab()
		{
			// Tab indexes 0 to 2 map to the kind whose value is the index plus one. For example,
			// index 0 gives Daily, matching case 0 below.
			CurrentState.Type = (DailyQuestKind)(TabIndex.Value + 1);
			_currentTab = CurrentState.Type;
			switch (TabIndex.Value)
			{
				case 0:
					using(var userContext = AppModel.ReadUser())
					{
						LoadQuests(userContext, DailyQuestKind.Daily);
					}
					break;
				case 1:
					using(var userContext = AppModel.ReadUser())
					{
						TryShowAllianceTab(userContext);
					}
					break;
				case 2:
					// With the VIP feature off, the method returns before VipTitle is updated, but
					// CurrentState.Type and _currentTab have already changed.
					if (!VipsEnabled.Value)
						return;
					using(var userContext = AppModel.ReadUser())
					{
						TryShowVipTab(userContext);
					}
					break;
			}
			
				// The title is computed from the index as it is after the switch. If a dialog
				// callback later restores the previous tab, SetTab runs again and resets the
				// title.
				var currentType = (DailyQuestKind)(TabIndex.Value + 1);
				VipTitle.Set(GetVipTitle(currentType));
		}

		protected override void Refresh(UserReadContext user)
		{
			// Setting TabIndex may run SetTab through OnChange before the load below happens.
			TabIndex.Set((int)CurrentState.Type - 1);
			var type = (DailyQuestKind)(TabIndex.Value + 1);
			LoadQuests(user, !_currentTab.HasValue ? type : _currentTab.Value);
			VipTitle.Set(GetVipTitle(!_currentTab.HasValue ? type : _currentTab.Value));
			// When the completed-quest limit is reached, the timer title switches to the limit
			// message and SetTimer blanks the time.
			_completedQuestsLimitReached = user.Quests.CheckCompletedDailyQuestsAmount();
			var timerTitle = !_completedQuestsLimitReached
				? Localizer.Instance.Localize("forms-dailyQuestsForm-timeDurationText")
				: Localizer.Instance.Localize("forms-dailyQuestsForm-completedQuestsLimitReached");
			TimerTitle.Set(timerTitle);
			_nextRefreshTime = null;
			SetTimer(user);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			SetTimer(user);
		}

		private void SetTimer(UserReadContext user)
		{
			// When LoadQuests found no quest data, the time text is left as it was.
			if (_noQuests)
				return;

			if (_completedQuestsLimitReached)
			{
				Time.Set(string.Empty);
				return;
			}
			if (!_nextRefreshTime.HasValue)
				_nextRefreshTime = user.Quests.GetNextDailyQuestsTime();

			// If the refresh time has already passed, the negative span yields an empty string
			// instead of a negative duration.
			var timeSpan = _nextRefreshTime.Value - user.Normalization.Time;
			var time = timeSpan.TotalSeconds >= 0
				? FormatHelper.GetDateTimeString(timeSpan, DateFormatModes.Full)
				: string.Empty;

			Time.Set(time);
		}

		private void TryShowVipTab(UserReadContext user)
		{
			if (user.Vip.ActiveState != null)
			{
				LoadQuests(user, DailyQuestKind.Vip);
			}
			else
			{
				// This is read before the dialog opens so the callback does not need the user
				// context, which the caller disposes after this method returns.
				var vipActivatorBonusExist = user.BlackMarket.BoughtVipActivatorExist();

				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-dailyQuestsForm-alert-vipStatusIsNotActive"),
					DialogResult.Ok | DialogResult.Cancel, callback: res =>
					{
						// The previous tab is restored on both Ok and Cancel. Ok additionally
						// opens the black market.
						TabIndex.Set(_prevTabIndex);

						if (res != DialogResult.Ok)
							return;

						VipItemsHelper.OpenBlackMarket(vipActivatorBonusExist);
					});
			}
		}

		private void TryShowAllianceTab(UserReadContext user)
		{
			if (user.Alliance.HasAlliance)
			{
				LoadQuests(user, DailyQuestKind.Alliance);
			}
			else
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-dailyQuestUserWithoutAlliancePopup-userNotInAlliance"),
							DialogResult.Ok | DialogResult.Cancel, callback: result =>
							{
								TabIndex.Set(_prevTabIndex);

								if (result == DialogResult.Ok)
									AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State { TabToOpen = EmbassyContext.Tab.Alliances });
							});
			}
		}

		private void LoadQuests(UserReadContext user, DailyQuestKind kind)
		{
			// The list is cleared first, so on the no-quests return below it stays empty.
			Items.Set(null);

			_prevTabIndex = TabIndex.Value;

			var personalQuestsCount = 0;
			var commonQuestsCount = 0;
			var vipQuestsCount = 0;
			var quests = user.Quests.GetDailyQuests().ToList();

			var personalQuestInProgres = false;
			var commonQuestInProgres = false;
			var vipQuestInProgres = false;

			// Only an empty state list together with missing DailyQuestData counts as no quests.
			// In that case the counts, flags and reset-item state are not updated.
			_noQuests = quests.Count == 0 && user.Quests.DailyQuestData == null;

			if (_noQuests)
				return;

			// The completed flags are cleared before each rebuild because the projection below can
			// only set them to true.
			ResetFlags();

			// The projection counts quests of every kind as a side effect, but it returns items
			// only for the requested kind. The counters read after Set2 therefore depend on Set2
			// enumerating the whole sequence.
			Items.Set2(quests.Select(questState =>
			{
				var item = new DailyQuestItemContext.State();

				var desc = StaticData.Current.DailyQuestData.QuestDescriptions.SingleOrDefault(q => q.QuestId == questState.PrototypeId - DailyQuestPidStart);

				if (desc == null)
					return null;

				switch (desc.Kind)
				{
					case DailyQuestKind.Daily:
						switch (questState.StateId)
						{
							case QuestStateId.New:
								personalQuestsCount++;
								break;
							case QuestStateId.InProgress:
								personalQuestInProgres = true;
								break;
							case QuestStateId.Completed:
								CompletedPersonalQuests.Set(true);
								break;
						}
						break;
					case DailyQuestKind.Alliance:
						switch (questState.StateId)
						{
							case QuestStateId.New:
								// New alliance quests count only while the user has an alliance.
								// New VIP quests likewise count only while a VIP state is active.
								if (user.Alliance.HasAlliance)
									commonQuestsCount++;
								break;
							case QuestStateId.InProgress:
								commonQuestInProgres = true;
								break;
							case QuestStateId.Completed:
								CompletedCommonQuests.Set(true);
								break;
						}
						break;
					case DailyQuestKind.Vip:
						switch (questState.StateId)
						{
							case QuestStateId.New:
								if (user.Vip.ActiveState != null)
									vipQuestsCount++;
								break;
							case QuestStateId.InProgress:
								vipQuestInProgres = true;
								break;
							case QuestStateId.Completed:
								CompletedVipQuests.Set(true);
								break;
						}
						break;
				}

				// Counting happens before this filter, so the badges for all tabs stay current
				// whichever tab is loaded.
				if (desc.Kind != kind)
					return null;

				if (questState.StateId == QuestStateId.InProgress)
					_someQuestInProgress = true;

				item.CloseQuestContext = _closeQuestsContext;
				item.Description = desc;
				item.StateRef = new UserRef<QuestState>(user, questState);
				item.Quest = user.Quests[questState.QuestId];
				// The start button is enabled only for New quests placed before any in-progress
				// quest of this kind. A New quest that comes after one is disabled.
				item.StartButtonEnabled = questState.StateId == QuestStateId.New && !_someQuestInProgress;

				item.OnQuestStarted = OnQuestStarted;

				// Completed quests get no completion callback, so OnQuestCompleted is not hooked
				// for them.
				if (questState.StateId != QuestStateId.Completed)
					item.OnQuestCompleted = OnQuestCompleted;

				item.OnRewardCollected = OnRewardCollected;

				return item;
			}).Where(i => i != null));

			NoDailyQuests.Set(Items.Count == 0);

			PersonalQuestsCount.Set(personalQuestsCount);
			CommonQuestsCount.Set(commonQuestsCount);
			VipQuestsCount.Set(vipQuestsCount);

			// The progress indicator for a kind shows only when a quest of that kind is in
			// progress and none of that kind is completed.
			ShowPersonalQuestProgress.Set(personalQuestInProgres && !CompletedPersonalQuests);
			ShowCommonQuestProgress.Set(commonQuestInProgres && !CompletedCommonQuests);
			ShowVipQuestProgress.Set(vipQuestInProgres && !CompletedVipQuests);

			var dailyresetItems = 0;
			// The reset item is chosen by CurrentState.Type rather than by the kind parameter.
			switch (CurrentState.Type)
			{
				case DailyQuestKind.Daily:
					_blackMarketItem = StaticData.Current.BlackMarketData.GetType(ItemResetDailyPersonalQuestsPid);
					if (_blackMarketItem != null)
						dailyresetItems = user.BlackMarket.GetItemsCount(_blackMarketItem.Id);
					break;
				case DailyQuestKind.Alliance:
					_blackMarketItem = StaticData.Current.BlackMarketData.GetType(ItemResetDailyAllianceQuestsPid);
					if(_blackMarketItem != null)
					    dailyresetItems = user.BlackMarket.GetItemsCount(_blackMarketItem.Id);
					break;
				case DailyQuestKind.Vip:
					_blackMarketItem = StaticData.Current.BlackMarketData.GetType(ItemResetDailyVipQuestsPid) ??
					                   StaticData.Current.BlackMarketData.GetType(ItemResetDailyVipQuestsLegacyPid);
					// The count is the resolved item's count plus the count stored under the
					// legacy id.
					if(_blackMarketItem != null)
						dailyresetItems = user.BlackMarket.GetItemsCount(_blackMarketItem.Id) +
					                      user.BlackMarket.GetItemsCount(ItemResetDailyVipQuestsLegacyPid);
					break;
			}
			// True only when the reset-daily feature is enabled and a reset item exists for the
			// tab.
			DisableRestDailyUI.Set(AppModel.Settings.Features.ResetDailyEnabled && _blackMarketItem != null);
			
			_someQuestInProgress = false;
			HasDailyResetItems.Set(dailyresetItems > 0);
		}

		/// <summary>
		/// The badge is decremented right away. LoadQuests then recounts it from the quest states.
		/// </summary>
		private void OnQuestStarted(DailyQuestKind kind)
		{
			switch (kind)
			{
				case DailyQuestKind.Daily:
					PersonalQuestsCount.Set(PersonalQuestsCount.Value - 1);
					break;
				case DailyQuestKind.Alliance:
					CommonQuestsCount.Set(CommonQuestsCount.Value - 1);
					break;
				case DailyQuestKind.Vip:
					VipQuestsCount.Set(VipQuestsCount.Value - 1);
					break;
			}

			using(var user = AppModel.ReadUser())
			{
				LoadQuests(user, kind);
			}
		}

		/// <summary>
		/// Only the personal and alliance tabs have a VIP bonus caption. The VIP tab and any other
		/// kind get an empty string.
		/// </summary>
		private static string GetVipTitle(DailyQuestKind dailyQuestKind)
		{
			switch (dailyQuestKind)
			{
				case DailyQuestKind.Daily:
					return Localizer.Instance.Localize("forms-dailyQuestsForm-vipBonusForPersonalQuest");
				case DailyQuestKind.Alliance:
					return Localizer.Instance.Localize("forms-dailyQuestsForm-vipBonusForAllianceQuest");
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Nothing happens when the tab has no reset item or when updates for that item's kind are
		/// locked. Otherwise, the unlock popup opens only if the usage limit is not reached and
		/// fewer quests are listed than the maximum. For example, with a maximum of 5, 3 listed
		/// quests open the popup, while 5 listed quests show the full alert.
		/// </summary>
		protected void OnResetDailyQuestClick()
		{
			if (_blackMarketItem == null || QuestsHelper.CheckDailyQuestsUpdatingLock(_blackMarketItem.ResetDaily.DailyQuestKind))
				return;

			int countUsedItems;
			int vipLevel;
			using (var user = AppModel.ReadUser())
			{
				countUsedItems = user.BlackMarket.ResetDailyQuestCount;
				// Without an active VIP state, level 0 is used to get the maximum.
				vipLevel = user.Vip.ActiveState == null ? 0 : user.Vip.VipLevel;
			}
			if (countUsedItems < AppModel.Settings.Features.BlackMarket.UsedBlackMarketItemResetDailyLimit)
			{
				int maxDailyQuests = QuestsHelper.GetMaxDailyQuestsByKindAndVip(CurrentState.Type, vipLevel);
				if (maxDailyQuests > Items.Count)
				{
					AppViewModel.Popups.Open(PopupType.UnlockDailyQuestsPopup, new UnlockDailyQuestsContext.State { BlackMarketItemId = _blackMarketItem.Id });
				}
				else
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-dailyQuestsForm-fullDailyQuestAlert"), DialogResult.Ok);
			}
			else
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-dailyQuestsForm-limitExceededDailyQuestAlert"), DialogResult.Ok);
			}
		}

		/// <summary>
		/// Every listed item's start button is re-enabled and the kind is marked completed without
		/// reloading the list.
		/// </summary>
		private void OnQuestCompleted(DailyQuestKind kind)
		{
			foreach (var dailyQuestItemContext in Items)
			{
				dailyQuestItemContext.SetStartButtonEnabled(true);
			}
			switch (kind)
			{
				case DailyQuestKind.Daily:
					CompletedPersonalQuests.Set(true);
					ShowPersonalQuestProgress.Set(false);
					break;
				case DailyQuestKind.Alliance:
					ShowCommonQuestProgress.Set(false);
					CompletedCommonQuests.Set(true);
					break;
				case DailyQuestKind.Vip:
					ShowVipQuestProgress.Set(false);
					CompletedVipQuests.Set(true);
					break;
			}
		}

		/// <summary>
		/// The list is reloaded so the collected quest's new state appears.
		/// </summary>
		private void OnRewardCollected(DailyQuestKind kind)
		{
			using(var user = AppModel.ReadUser())
			{
				LoadQuests(user, kind);
			}
		}

		private void ResetFlags()
		{
			CompletedPersonalQuests.Set(false);
			CompletedCommonQuests.Set(false);
			CompletedVipQuests.Set(false);
		}

		public class State
		{
			/// <summary>
			/// The default kind is Daily, so the first Refresh sets TabIndex to 0.
			/// </summary>
			public DailyQuestKind Type = DailyQuestKind.Daily;
		}
	}

	/// <summary>
	/// Shows a black market reset item using the trophy item control.
	/// </summary>
	public class ResetDailyItemContext : BlackMarketResetDailyItemContext
	{
		public readonly TrophyItemRegularContext ItemContext = new TrophyItemRegularContext();

		protected override void SetParameters(UserReadContext user)
		{
			base.SetParameters(user);
			// Only the first trophy context built for the item and count is used. If none is
			// built, null is passed to ItemContext.Set.
			var parameter = TrophiesHelper.GetTrophiesContexts(BaseItem, user, Count, null, default(TrophiesHelper.MakerParams)).FirstOrDefault();
			ItemContext.Set(user, parameter);
		}
	}
}
