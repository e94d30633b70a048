/*
 * Shows the outcome of one battle from the current user's side. Set finds the battle-result
 * message by the id passed in State. If that message is gone, it closes the popup at once.
 * Otherwise it works out victory and the left (user) and right (opponent) troop counts, then fills
 * the trophy list from the message body. The caller's close callback is attached to OnCloseAction
 * before anything else, and ClosePopup closes the popup and then raises that event.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.MailForm;

namespace Assets.ViewModel.Base.Popups
{
public class BattlegroundResultPopupContext : PopupContext<BattlegroundResultPopupContext.State>
{
    public readonly BoolProperty IsVictory = new BoolProperty();
    public readonly StringProperty LeftAliveTroops = new StringProperty();
    public readonly StringProperty LeftTotalTroops = new StringProperty();
    public readonly StringProperty RightAliveTroops = new StringProperty();
    public readonly StringProperty RightTotalTroops = new StringProperty();
    
    public readonly Collection<TrophyItemBattlegroundContext> Trophies =
        new Collection<TrophyItemBattlegroundContext>();
    
    public event Action OnCloseAction;
    
    protected override void Set()
    {
        using (var user = AppModel.ReadUserOrUseCurrent())
        {
            // Subscribed before the message lookup so the caller's callback also runs when the
            // missing-message branch below closes the popup.
            OnCloseAction += CurrentState.CloseCallback;
            var battleResultMessage = GetMessage(user, CurrentState.MessageId);
            
            if (battleResultMessage == null)
            {
                ClosePopup();
                return;
            }
            
            var battleResult = battleResultMessage.Body.BattleResult;
            var isUserAttacker = battleResult.AttackerUserId == user.Id;
            // Victory means the attacker-won flag matches the user's role; e.g. the user defended
            // (isUserAttacker false) and AttackerWon is false, so the result is true.
            IsVictory.Set(battleResult.AttackerWon == isUserAttacker);

            var leftInitialCapacity = battleResult.TroopsInitial == null ? 0L : battleResult.TroopsInitial.Capacity();
            var rightInitialCapacity = battleResult.OpponentTroopsInitial == null ? 0L : battleResult.OpponentTroopsInitial.Capacity();
            // Alive count is initial capacity minus losses capacity, with a null troop set
            // counting as zero; e.g. 120 initial and 45 lost gives 75 alive.
            var leftAliveCapacity = leftInitialCapacity - (battleResult.TroopsLosses == null ? 0L : battleResult.TroopsLosses.Capacity());
            var rightAliveCapacity = rightInitialCapacity - (battleResult.OpponentTroopsLosses == null ? 0L : battleResult.OpponentTroopsLosses.Capacity());
            LeftAliveTroops.Set(leftAliveCapacity);
            LeftTotalTroops.Set(leftInitialCapacity);
            // The opponent side shows "??" for both numbers when its initial capacity is zero or
            // less, so an unknown opponent army is not shown as 0/0.
            RightAliveTroops.Set(rightInitialCapacity <= 0 ? "??" : rightAliveCapacity.ToString());
            RightTotalTroops.Set(rightInitialCapacity <= 0 ? "??" : rightInitialCapacity.ToString());
            
            Trophies.Set(user, BattleResultContext.GetTrophiesContexts(user, battleResultMessage.Body));
        }
    }

    public static Message GetMessage(UserReadContext user, long messageId)
    {
        return user.Messages.Repository
            .Messages
            .FirstOrDefault(message => message.Header.Id == messageId);
    }

    /// <summary>
    /// Closes first, then raises OnCloseAction if anything is subscribed.
    /// </summary>
    public override void ClosePopup()
    {
        Close(true);
        if (OnCloseAction != null)
        {
            OnCloseAction();
        }
    }

    public class State
    {
        public long MessageId;
        public Action CloseCallback;
    }
}
}
