/*
 * Runs a one-time queue of forms and popups that open by themselves once the main scene loads, and
 * can also jump to a requested map sector. The queues are static, so they are filled once per
 * process and shared by every instance. On scene load, TryOpen opens the first queued form and the
 * first queued popup whose conditions hold, dropping the entries that fail. It then runs any
 * pending sector jump and stops listening for scene loads. Later, when the form chain or every
 * popup closes, the head entry is removed and the next one is tried. ConditionsSatisfied turns
 * true and all handlers are removed once both queues are empty.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.AggressivePackItems;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.Questinfo;

namespace Assets.ViewModel.Base.Controls.MainScene
{
	public class AutoFirstOpenContext : RefreshableContext
	{
		public readonly BoolProperty ConditionsSatisfied = new BoolProperty();

		public class FormQuery
		{
			public readonly FormType Type;
			public readonly object State;

			public FormQuery(FormType type, object state = null)
			{
				Type = type;
				State = state;
			}
		}

		public class PopupQuery
		{
			public readonly PopupType Type;
			public readonly object State;

			public PopupQuery(PopupType type, object state = null)
			{
				Type = type;
				State = state;
			}
		}

		/// <summary>
		/// Set by GoToSectorOnMainScene and consumed once by TryGoToMap on the next scene load.
		/// </summary>
		private static bool _goToSector;
		private static MapPos _goToMapPos;

		private bool _autoStartDenied;
		/// <summary>
		/// Static, so only the first instance rebuilds the queues, and later instances keep
		/// whatever is left of them.
		/// </summary>
		private static bool _initialized;

		public static readonly List<FormQuery> RequiredFormTypes = new List<FormQuery>();

		public static readonly List<PopupQuery> RequiredPopupTypes = new List<PopupQuery>();

		public AutoFirstOpenContext()
		{
			if (_initialized)
				return;

			LogigInit();
		}

		#region Checkers

		/// <summary>
		/// The head of each queue is the entry currently open or next to try; an empty queue means
		/// that kind is finished.
		/// </summary>
		private bool PopupConditionsSatisfied
		{
			get { return RequiredPopupTypes.Count == 0; }
		}

		private bool FormsConditionsSatisfied
		{
			get { return RequiredFormTypes.Count == 0; }
		}

		#endregion

		#region Logig

		protected void LogigInit()
		{
			RequiredFormTypes.Clear();
			RequiredPopupTypes.Clear();
			// A deep-link query, if one parses, replaces the default forms entirely.
			RequiredFormTypes.AddRange(GetRequiredForms());
			RequiredPopupTypes.AddRange(new[]
			{
				new PopupQuery(PopupType.VipLevelUpPopup),
			});
			_initialized = true;
		}

		private IEnumerable<FormQuery> GetRequiredForms()
		{
			var deeplinkResult = AppViewModel.DeepLink.TryParseQueryFromData();
			return deeplinkResult != null
				? new[] { deeplinkResult }
				: new[]
				{
					new FormQuery(FormType.TreasureBoxForm),
					new FormQuery(FormType.AggressivePackItemsForm),
				};
		}

		protected override void OnEnabled()
		{
			// TryOpen later removes itself from OnSceneLoaded, so it runs at most once per
			// subscription.
			AppViewModel.OnSceneLoaded += TryOpen;
			AppViewModel.Forms.FormsChainOpened.OnChange += CheckClosedForms;
			AppViewModel.Popups.PopupChanged += CheckClosedPopups;
			AppViewModel.Alerts.PopupChanged += CheckClosedPopups;
		}

		protected override void OnDisabled()
		{
			UnSubscribe();
		}

		private void UnSubscribe()
		{
			AppViewModel.Forms.FormsChainOpened.OnChange -= CheckClosedForms;
			AppViewModel.Popups.PopupChanged -= CheckClosedPopups;
			AppViewModel.Alerts.PopupChanged -= CheckClosedPopups;
			AppViewModel.OnSceneLoaded -= TryOpen;
		}

		public void Reset()
		{
			_autoStartDenied = false;
		}

		public void PreventAutoStart()
		{
			_autoStartDenied = true;
			// Only the form queue is dropped; popups still open even when auto start is denied.
			RequiredFormTypes.Clear();
		}

		private void TryOpen()
		{
			if (!AppModel.IsActive)
				return;

			// Sign-in processing is only done in the two main scenes; any other scene keeps the
			// handler for the next load.
			if (AppViewModel.CurrentScene != SceneId.Main && AppViewModel.CurrentScene != SceneId.MainSync)
				return;

			using (var context = AppModel.ReadUserOrUseCurrent())
				TryOpen(context);
		}

		private void TryOpen(UserReadContext user)
		{
			TryOpenForm(user);
			TryOpenPopup(user);
			TryGoToMap();
			AppViewModel.OnSceneLoaded -= TryOpen;
		}

		#endregion

		private void TryGoToMap()
		{
			if (!_goToSector)
				return;

			_goToSector = false;
			AppViewModel.MainScene.OpenMap(_goToMapPos, GlobalMapContext.GlobalMapStates.Normal);
		}

		private void TryOpenForm(UserReadContext user)
		{
			if (_autoStartDenied)
				return;

			if (FormsConditionsSatisfied)
			{
				CheckConditionsSatisfaction();
				return;
			}
			// An opened form stays at the head of the queue until CheckClosedForms sees the chain
			// close and removes it. For example, with [TreasureBox, AggressivePack], if the
			// treasure box fails it is removed and the pack is tried in the same call.
			var query = RequiredFormTypes[0];
			var formOpened = false;
			switch (query.Type)
			{
				case FormType.TreasureBoxForm:
					formOpened = TryOpenTreasureBoxForm(user);
					break;

				case FormType.AggressivePackItemsForm:
					formOpened = TryOpenAgressivePackForm(user);
					break;

				default:
					formOpened = true;
					// Forms without their own checks, such as a deep-link query, always open with
					// the stored state.
					AppViewModel.Forms.Open(query.Type, query.State);
					break;
			}
			if (formOpened)
				return;

			RequiredFormTypes.RemoveAt(0);
			TryOpenForm(user);
		}

		private void TryOpenPopup(UserReadContext user)
		{
			if (PopupConditionsSatisfied)
			{
				CheckConditionsSatisfaction();
				return;
			}
			var query = RequiredPopupTypes[0];
			var popupOpened = false;
			switch (query.Type)
			{
				case PopupType.VipLevelUpPopup:
					popupOpened = TryOpenVipLevelUpPopup(user);
					break;

				default:
					popupOpened = true;
					AppViewModel.Popups.Open(query.Type, query.State);
					break;
			}
			if (!popupOpened && !PopupConditionsSatisfied)
			{
				RequiredPopupTypes.RemoveAt(0);
				TryOpenPopup(user);
			}
		}

		#region GoToMap

		public static void GoToSectorOnMainScene(MapPos mapPos)
		{
			_goToSector = true;
			_goToMapPos = mapPos;
		}

		#endregion

		#region Open

		public static bool TryOpenTreasureBoxForm(UserReadContext user)
		{
			// This refuses exactly when neither of two cases holds: a treasure exists and there is
			// no gift discount, or a gift discount exists and this is the first sign-in today. The
			// first-deposit pack below refuses in both of those cases, so for the same user state
			// the two forms never both qualify.
			if (user.Experience.PrevSignInTime == null
				|| (QuestsHelper.CheckOpenedIntroQuests(user) && !QuestsHelper.CheckOpenedFluentQuestQuests(user))
				|| (user.GlobalEvents.Treasure == null || user.GlobalEvents.GiftDiscount != null)
					&& (user.GlobalEvents.GiftDiscount == null || !user.Stats.IsFirstSignInToday))
			{
				return false;
			}
			AppViewModel.Forms.Open(FormType.TreasureBoxForm, null);
			return true;
		}

		public static bool TryOpenAgressivePackForm(UserReadContext user)
		{
			if (!AppModel.Settings.Features.AggressivePacks.Enabled)
			{
				return false;
			}
			if (user.Experience.PrevSignInTime == null
				|| (QuestsHelper.CheckOpenedIntroQuests(user) && !QuestsHelper.CheckOpenedFluentQuestQuests(user))
				|| (user.GlobalEvents.Treasure != null && user.GlobalEvents.GiftDiscount == null)
				|| (user.GlobalEvents.GiftDiscount != null && user.Stats.IsFirstSignInToday))
			{
				return false;
			}
			// Without a first-deposit quest state there is nothing for the pack form to reference.
			var firstDepositState = user.Quests.GetFirstDepositState();
			if (firstDepositState == null)
			{
				return false;
			}
			AppViewModel.Forms.Open(FormType.AggressivePackItemsForm, new AggressivePackFormContext.State
			{
				QuestStateRef = UserRef.Make(user, firstDepositState),
				ShowBackButton = false,
			});
			return true;
		}

		public static bool TryOpenVipLevelUpPopup(UserReadContext user)
		{
			if (!user.Vip.LevelUpOnSignIn)
			{
				return false;
			}
			// Shown through Alerts, so CheckClosedPopups also waits for the alert queue to empty
			// before moving on.
			AppViewModel.Alerts.OpenSync(PopupType.VipLevelUpPopup, StaticData.Current.VipData.GetVipLevelInfo(user.Vip.VipLevel));
			return true;
		}

		#endregion

		#region Checks

		private void CheckConditionsSatisfaction()
		{
			// Both queues must be empty; only then are all event handlers removed.
			ConditionsSatisfied.Set(PopupConditionsSatisfied && FormsConditionsSatisfied);
			if (!ConditionsSatisfied.Value)
				return;

			UnSubscribe();
		}

		private void CheckClosedForms()
		{
			// The form chain is still open, so the head entry is not finished yet.
			if (!AppModel.IsActive || AppViewModel.Forms.FormsChainOpened)
				return;

			if (!FormsConditionsSatisfied)
			{
				RequiredFormTypes.RemoveAt(0);
				using (var user = AppModel.ReadUserOrUseCurrent())
					TryOpenForm(user);
				return;
			}
			// This handler is also removed here as soon as the form queue is empty.
			AppViewModel.Forms.FormsChainOpened.OnChange -= CheckClosedForms;
			CheckConditionsSatisfaction();
		}

		private void CheckClosedPopups(IPopupState state)
		{
			// Both the popup and the alert layer must be empty before the head popup entry counts
			// as closed.
			if (!AppModel.IsActive || AppViewModel.Popups.OpenedPopupType != null || AppViewModel.Alerts.OpenedPopupType != null)
				return;

			if (!PopupConditionsSatisfied)
			{
				RequiredPopupTypes.RemoveAt(0);
				using (var user = AppModel.ReadUserOrUseCurrent())
					TryOpenPopup(user);
				return;
			}
			CheckConditionsSatisfaction();
		}

		#endregion
	}
}
