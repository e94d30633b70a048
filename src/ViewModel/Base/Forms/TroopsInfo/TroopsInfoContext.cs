/*
 * Backs the troops-info form. Each refresh builds a category and kind filter from the state and
 * the two drop-downs, then passes it to the embedded troops list, sets the title and decides which
 * action buttons show. OnEnabled attaches MarkAsDirty to the drop-downs and OnDisabled detaches
 * it, so a pick marks the form dirty. The owner drop-down is wired only when the state's
 * TurnOnDropDownFilter is set. Subscribe enables the user's unit-state-changed event through
 * Subscriber. The send and return-from-bunker actions go through Send, which opens the
 * troops-sending form with a new state, while the emitter-slot return runs a server command after
 * the user confirms.
 */
namespace Assets.ViewModel.Base.Forms.TroopsInfo
{
	using System;
	using Assets.Model.Base;
	using Assets.Model.Base.Common.Localization;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Locations;
	using Assets.Model.Base.Gameplay.Locations.Towers.Commands;
	using Assets.Model.Base.Gameplay.Troops;
	using Assets.Model.Base.Gameplay.Units;
	using Assets.Model.Base.Network.GameServer;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Common.Misc;
	using Assets.ViewModel.Base.Common.Navigation;
	using Assets.ViewModel.Base.Controls;
	using Assets.ViewModel.Base.Controls.DropDown;
	using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
	using Assets.ViewModel.Base.Forms.TroopsSending;
	using Assets.ViewModel.Base.Popups;
	using Assets.Dependencies.Utility;

	public class TroopsInfoContext : FormContext<TroopsInfoContext.State>
	{
		/// <summary>
		/// Set to true while a ReturnUnitFromTowerSlotCmd is between its starting and finished
		/// callbacks. ClickReturnAllTroopsFromEmitterSlot ignores clicks while it is true, so a
		/// second request cannot be started from here.
		/// </summary>
		private bool _returnFromSlotInProgress;

		public readonly TroopsInfoControlContext TroopsInfo = new TroopsInfoControlContext();

		public readonly DropDownContext OwnerDropDown = new DropDownContext();

		public readonly DropDownContext KindIdDropDown = new DropDownContext();

		public readonly AutoHideContext AutoHide = new AutoHideContext();

		public readonly BoolProperty HeaderVisibility = new BoolProperty();
		public readonly BoolProperty TroopsButtonsVisibility = new BoolProperty();
		public readonly BoolProperty OwnerFilterVisibility = new BoolProperty();
		public readonly BoolProperty IsEmpltySquad = new BoolProperty();
		public readonly BoolProperty ShowRecallTroopsFromSlotButton = new BoolProperty();
		public readonly BoolProperty SendButtonVisibility = new BoolProperty();

		public TroopsInfoContext()
		{
		}

		protected override void OnEnabled()
		{
			KindIdDropDown.Set(TroopsLocalizationHelper.TypeFilterStr);
			KindIdDropDown.OnItemSelected += MarkAsDirty;

			// OnDisabled checks the same flag. It must keep the same value between enable and
			// disable, or the owner handler would be left attached, or removed without having been
			// added.
			if (!CurrentState.TurnOnDropDownFilter)
				return;

			// The owner drop-down starts on the state's category, using the enum value as the item
			// index. Refresh casts the index back, so the list order must match the
			// TroopsFilterCategories values.
			OwnerDropDown.Set(TroopsLocalizationHelper.OwnerFilterStr, (int)CurrentState.Filter.CategoryFilter);
			OwnerDropDown.OnItemSelected += MarkAsDirty;
		}

		protected override void OnDisabled()
		{
			KindIdDropDown.OnItemSelected -= MarkAsDirty;

			if (!CurrentState.TurnOnDropDownFilter)
				return;

			OwnerDropDown.OnItemSelected -= MarkAsDirty;
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Units.OnUnitStateChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			// With the drop-down on, the user's owner pick overrides the state's category; this
			// local is then used for both the list filter and the title.
			var troopsPlaceType = CurrentState.TurnOnDropDownFilter
				? (TroopsFilterCategories)OwnerDropDown.Index
				: CurrentState.Filter.CategoryFilter;

			TroopsInfo.Set(new TroopsInfoControlContext.Data()
			{
				FilterSettings = CurrentState.FilterSettings,
				Filter = new TroopsFilterHelper.Filter()
				{
					CategoryFilter = troopsPlaceType,
					KindIdfilter = TroopsInfoHelper.GetKindIdFilterIndex(KindIdDropDown.Index)
				},
				OrderId = CurrentState.OrderId
			});

			// A null UnitId leaves unit null, and the title is built without a unit.
			var unit = CurrentState.FilterSettings.UnitId != null
			    ? user.Units.GetUnit(CurrentState.FilterSettings.UnitId.Value)
			    : null;

			TitleText.SetLocalizedValue(TroopsLocalizationHelper.GetTroopsInfoTitle(
				troopsPlaceType,
				unit,
				CurrentState.FilterSettings.TargetId));

			SetUiVisibility(user);

			// The auto-hide option is offered only when the form was opened with the Bunker order.
			AutoHide.AllowToShowAutohide(CurrentState.OrderId == TroopsOrderId.Bunker);
		}

		/// <summary>
		/// Returns true only when slotId has a value that differs from the current user id, and the
		/// current user either appears in the alliance's list of members permitted to return tower
		/// troops from slots or is the alliance lead. A null list counts as no permission.
		/// </summary>
		private static bool CheckReturnFromEmitterSlotRights(UserReadContext user, long? slotId)
		{
			bool troopsBelongsToThisUser = slotId.HasValue && slotId.Value != AppModel.UserId;

			if (!troopsBelongsToThisUser)
				return false;

			var membersPermittedTo = user.Alliance.Towers.MembersPermittedToReturnTowerTroopsFromSlots;

			var haveRight = (membersPermittedTo != null && membersPermittedTo.Contains(AppModel.UserId)) || user.Alliance.IsAllianceLead;

			return haveRight;
		}

		private void SetUiVisibility(UserReadContext user)
		{
			var filter = CurrentState.Filter;
			var filterSettings = CurrentState.FilterSettings;

			// True only when the filter's owner is set and equals the current user.
			var hasRightForUserSectorTroops = filterSettings.OwnerId == AppModel.UserId && filterSettings.OwnerId != null;
			var troopsBelongsToThisUser =
				CheckReturnFromEmitterSlotRights(user, filterSettings.TowerUnitSlotId);
			// The slot-return button needs all three conditions: the owner is not the current
			// user, the slot-rights check passes, and the category is AllyUnitInEmitter.
			var isReturnFromTower = !hasRightForUserSectorTroops
				&& troopsBelongsToThisUser
				&& filter.CategoryFilter == TroopsFilterCategories.AllyUnitInEmitter;
			// The send button shows for the user's own troops when the category is
			// ThisUserInBunker or when the target id is negative. For example, OwnerId equal to
			// the user with TargetId -5 shows it in any category.
			var isBunker = hasRightForUserSectorTroops
				&& (filter.CategoryFilter == TroopsFilterCategories.ThisUserInBunker
					|| (filterSettings.TargetId != null && filterSettings.TargetId.Value < 0));

			ShowRecallTroopsFromSlotButton.Set(isReturnFromTower);
			SendButtonVisibility.Set(isBunker);

			var troopsSendingButtonVisibility = TroopsInfoHelper.CheckIfUnitCompoundCanBeChanged(
				filter.CategoryFilter,
				filterSettings.OwnerId);

			// The troops buttons row shows if CheckIfUnitCompoundCanBeChanged allows it, or
			// otherwise whenever the slot-return button shows.
			TroopsButtonsVisibility.Set(troopsSendingButtonVisibility ? true : isReturnFromTower);
			IsEmpltySquad.Set(TroopsInfoHelper.CheckIsSquadEmpty(user, filter.CategoryFilter, filterSettings.TargetId));
			HeaderVisibility.Set(TroopsInfoHelper.GetTroopsInfoHeaderVisibility(filter.CategoryFilter));

			OwnerFilterVisibility.Set(filter.CategoryFilter == TroopsFilterCategories.AllFriendly);
		}

		/// <summary>
		/// Opens the troops-sending form with a fresh state. Only the category is set in its
		/// filter, and both selected-troops fields start null, so that form begins with nothing
		/// preselected.
		/// </summary>
		private static void Send(
			TroopsFilterCategories filter,
			TroopsOrderId orderId,
			long? ownerId,
			long? targetId,
			int? slotId)
		{
			var state = new TroopsSendingContext.State()
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					OwnerId = ownerId,
					TargetId = targetId,
					TowerUnitSlotId = slotId
				},
				Filter = new TroopsFilterHelper.Filter { CategoryFilter = filter },
				OrderId = orderId,
				SelectedSectorTroopsPayload = null,
				SelectedBunkerTroops = null
			};

			AppViewModel.Forms.Open(FormType.TroopsSendingForm, state);
		}

		private void ClickSendCallback()
		{
			// From the bunker the order is a return; from anywhere else it moves the troops into the bunker.
			var orderId = CurrentState.Filter.CategoryFilter == TroopsFilterCategories.ThisUserInBunker
				          ? TroopsOrderId.Return
				          : TroopsOrderId.Bunker;
			// Without an owner in the filter settings, the current user is sent as the owner.
			var ownerId = CurrentState.FilterSettings.OwnerId != null
				          ? CurrentState.FilterSettings.OwnerId
				          : (long?)AppModel.UserId;

			// The sending form always opens on ThisUserAll, whatever category this form shows, and
			// keeps this form's target and slot.
			Send(
				TroopsFilterCategories.ThisUserAll,
				orderId,
				ownerId,
				CurrentState.FilterSettings.TargetId,
				CurrentState.FilterSettings.TowerUnitSlotId);
		}

		/// <summary>
		/// Unlike ClickSendCallback, this passes the owner through unchanged, even when null, and
		/// passes no slot.
		/// </summary>
		public void SendToBunker()
		{
			Send(TroopsFilterCategories.ThisUserAll,
			    TroopsOrderId.Bunker,
			    CurrentState.FilterSettings.OwnerId,
			    CurrentState.FilterSettings.TargetId, null);
		}

		/// <summary>
		/// Reuses the order this form was opened with instead of a fixed Bunker order.
		/// </summary>
		public void SendToLocation()
		{
			Send(TroopsFilterCategories.ThisUserAll,
			    CurrentState.OrderId,
			    CurrentState.FilterSettings.OwnerId,
			    CurrentState.FilterSettings.TargetId,
			    null);
		}

		public void OnClickSend()
		{
			if (CurrentState.FilterSettings.TargetId == null)
				return;

			// A non-negative target id is looked up in AppModel.UserNotes and goes through the
			// newbie check, which is handed ClickSendCallback to continue. Negative ids skip the
			// check and send at once.
			var hasNewbieRestriction = CurrentState.FilterSettings.TargetId >= 0;

			if (hasNewbieRestriction)
			{
				TroopsSendingHelper.CheckAndWarnNewbie(
					AppModel.UserNotes[CurrentState.FilterSettings.TargetId.Value],
					CurrentState.OrderId,
					ClickSendCallback);
			}
			else
			{
				ClickSendCallback();
			}
		}

		public void OnClickReturnFromBunker()
		{
			if (CurrentState == null)
				return;

			var ownerId = CurrentState.FilterSettings.OwnerId != null
				              ? CurrentState.FilterSettings.OwnerId
				              : (long?)AppModel.UserId;
			// For another owner's troops the target becomes the current user's id. For example,
			// OwnerId 42 with current user 7 sends a Return with target 7. For the user's own
			// troops the original target is kept.
			var targetId = ownerId == AppModel.UserId
				               ? CurrentState.FilterSettings.TargetId
				               : (long?)AppModel.UserId;

			Send(
				CurrentState.Filter.CategoryFilter,
				TroopsOrderId.Return,
				ownerId,
				targetId,
				CurrentState.FilterSettings.TowerUnitSlotId);
		}

		public void ClickReturnAllTroopsFromEmitterSlot()
		{
			if (_returnFromSlotInProgress)
				return;

			var message = Localizer.Instance.Localize("forms-emitterInfo-unitsTab-returnTroopsFromEmitterSlotConfirmation");

			// The return starts only on Ok; Cancel or any other result does nothing.
			AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok | DialogResult.Cancel, true, result =>
			{
				if (result == DialogResult.Ok)
					ReturnAllTroopsFromEmitterSlot();
			});
		}

		private void ReturnAllTroopsFromEmitterSlot()
		{
			// Both the slot and the target are required; otherwise no command is sent.
			if (CurrentState.FilterSettings.TowerUnitSlotId == null
				|| CurrentState.FilterSettings.TargetId == null)
			{
				return;
			}

			// The target id is passed as its absolute value, so a negative id such as -12 becomes
			// 12.
			var cmd = new ReturnUnitFromTowerSlotCmd(
				Math.Abs(CurrentState.FilterSettings.TargetId.Value),
				CurrentState.FilterSettings.TowerUnitSlotId.Value,
				null,
				true);

			// The in-progress flag spans the command from start to finish. On success a message
			// box reports it and the form navigates back through OnBackClick.
			cmd.IfStarting(_ => _returnFromSlotInProgress = true)
				.IfFinished(_ => _returnFromSlotInProgress = false)
				.IfOk(_ =>
				{
					var message = Localizer.Instance.Localize("forms-emitterInfo-unitsTab-troopsFromEmitterSlotReturned");

					AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok, true);
					OnBackClick();
				})
				.Execute();
		}

		/// <summary>
		/// Input the form is opened with. TurnOnDropDownFilter also decides whether the owner
		/// drop-down is wired and whether its index replaces Filter.CategoryFilter.
		/// </summary>
		public class State
		{
			public TroopsFilterHelper.FilterSettings FilterSettings;

			public TroopsFilterHelper.Filter Filter;

			public TroopsOrderId OrderId;

			public bool TurnOnDropDownFilter;
		}
	}
}
