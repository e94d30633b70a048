/*
 * Shows a popup for choosing which alliance member ranks receive a broadcast message, then hands
 * that choice to the broadcast message form. Set fills Ranks with one checker item per rank.
 * OnWrite reads the selected items, closes the popup and opens the form with their rank ids and
 * the message amount passed in through State.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.AllianceBroadcastMessage;

namespace Assets.ViewModel.Base.Popups
{
    public class AllianceMessageRecipientsContext : PopupContext<AllianceMessageRecipientsContext.State>
    {
        public readonly Collection<RankCheckerItemContext> Ranks = new Collection<RankCheckerItemContext>();

        public AllianceMessageRecipientsContext()
        {
        }

        #region Context

        protected override void Set()
        {
            // index counts only the ranks kept by the filter, so items are numbered 0, 1, 2 and so
            // on in enum order, with no gaps where Leader and Invited are skipped.
            var index = 0;
            var rankCheckers = new List<RankCheckerItemContext>();

            foreach (var rank in Enum.GetValues(typeof(AllianceMemberRankId)).Cast<AllianceMemberRankId>().Where(r => r != AllianceMemberRankId.Leader && r != AllianceMemberRankId.Invited).ToList())
            {
                rankCheckers.Add(new RankCheckerItemContext().Set(rank.ToString(), index, rank));
                index++;
            }

            Ranks.Set(rankCheckers);
        }

        #endregion

        #region Commands

        public void OnWrite()
        {
            OnClose();

            AppViewModel.Forms.Open(FormType.AllianceBroadcastMessageForm, new AllianceBroadcastMessageContext.State()
            {
               RankIds = Ranks.Where(r => r.IsSelected)
               .Select(r => (int)r.RankId).ToList(),
               MessagesAmount = CurrentState.MessagesAmount
            });
        }

        public void OnClose()
        {
            ClosePopup();
        }

        #endregion

        #region Internal

        public class State
        {
            /// <summary>
            /// Passed unchanged into the broadcast form's state by OnWrite.
            /// </summary>
            public int MessagesAmount;
        }

        #endregion
    }
}
