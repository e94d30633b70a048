/*
 * Creates or edits one alliance chat room, covering its name and which member ranks may join it.
 * Set reads the user's alliance chat rooms. If the state's room is not among them, the popup is in
 * create mode with a localized default name and a default rank selection. Otherwise it loads the
 * saved name and allowed ranks. Create and save check the name against the profanity filter and
 * against reserved and existing names, then send the room command with the selected ranks plus
 * Leader. Delete sends the remove command. Both close the popup when their command finishes, and
 * closing reports the room id through OnClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.ProfanityFilter;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.Model.Base.Network.GameServer;

namespace Assets.ViewModel.Base.Popups
{
    public class AllianceChatSettingsContext : PopupContext<AllianceChatSettingsContext.State>
    {
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty ChatName = new StringProperty();
        public readonly Collection<RankListItemContext> Ranks = new Collection<RankListItemContext>();
        public readonly BoolProperty IsNewChat = new BoolProperty();
        public readonly BoolProperty IsCancellable = new BoolProperty(true);

        /// <summary>
        /// Default allowed rank values, keyed by room id: room 0 gets nine ranks and room 1 gets
        /// two. A new room needs an entry here for the lookup in Set to succeed.
        /// </summary>
        private readonly Dictionary<int, List<int>> _defaultRanks = new Dictionary<int, List<int>>
        {
            {0, new List<int> {20, 30, 40, 45, 50, 55, 60, 70, 80}},
            {1, new List<int> {20, 30}}
        };

        protected override void Set()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                AllianceChatRoomData roomData = null;
                if (user.Alliance.Chat.Rooms != null)
                {
                    // TryGetValue leaves roomData null when the room is absent, and that null is
                    // what selects create mode.
                    user.Alliance.Chat.Rooms.TryGetValue((int) CurrentState.Room, out roomData);
                }
                IsNewChat.Set(roomData == null);
                Title.SetLocalizedValue(IsNewChat.Value ? "popup-chatSettings-createChatTitle" : 
                    "popup-chatSettings-changeChatTitle")
                ;
                ChatName.Set(roomData != null
                    ? roomData.Name
                    : Localizer.Instance.Localize(
                        (int) CurrentState.Room != 0
                            ? "popup-chatSettings-defaultTrustedChatName"
                            : "popup-chatSettings-defaultMainChatName"));
                var memberRanks = new List<RankListItemContext>();

                foreach (AllianceMemberRankId rank in Enum.GetValues(typeof(AllianceMemberRankId)))
                {
                    // Leader and Invited are never offered. Leader is added unconditionally on
                    // submit.
                    if (rank == AllianceMemberRankId.Leader || rank == AllianceMemberRankId.Invited) continue;
                    memberRanks.Add(new RankListItemContext().Set(rank,
                        roomData != null ? roomData.AllowedRanks.Contains((int) rank) : _defaultRanks[(int) CurrentState.Room].Contains((int) rank), null));
                }
                Ranks.Set(memberRanks);
            }
        }

        public override void ClosePopup()
        {
            // Create, save and delete all close through this method, so OnClose fires after each
            // of them, once the base close has run.
            base.ClosePopup();
            if (CurrentState.OnClose != null)
                CurrentState.OnClose(CurrentState.Room);
        }

        public void OnCreateClick()
        {
            if (!ProfanityManager.CheckChatName(ChatName))
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-allianceChatSettings-badWords"));
                return;
            }

            // The existing-name check skips this room, so saving a room under its current name
            // passes.
            if (IsNameExists(ChatName, CurrentState.Room))
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-allianceChatSettings-nameAlreadyExists"));
                return;
            }

            var selectedRanks = Ranks.Where(context => context.IsSelected).Select(context => context.Rank).ToList();
            // Leader is not among the listed ranks, so it is added here to keep the leader in
            // every room.
            selectedRanks.Add(AllianceMemberRankId.Leader);
            var cmd = new SetAllianceChatRoomCmd(CurrentState.Room, ChatName, selectedRanks);
            cmd
                .IfFinished(cmd1 => ClosePopup())
                .Execute();
        }

        public void OnSaveClick()
        {
            // Save uses the same validation and the same command as create.
            OnCreateClick();
        }
        
        public void OnDeleteClick()
        {
            var cmd = new RemoveAllianceChatRoomCmd(CurrentState.Room);
            cmd
                .IfFinished(cmd1 => ClosePopup())
                .Execute();
        }

        /// <summary>
        /// A name counts as taken if it exactly matches a localized built-in tab name or another
        /// room's name, using a case-sensitive Equals, so "Main" and "main" differ. A null name
        /// counts as free.
        /// </summary>
        private static bool IsNameExists(string name, AllianceChatRoomId room)
        {
            if (name == null) return false;
            if (name.Equals(Localizer.Instance.Localize("forms-chat-alliance-main")) ||
                name.Equals(Localizer.Instance.Localize("forms-chatForm-globalTabName")) ||
                name.Equals(Localizer.Instance.Localize("forms-chatForm-regionalTabName")) ||
                name.Equals(Localizer.Instance.Localize("forms-chatForm-allianceTabName")))
            {
                return true;
            }

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var allianceChatRooms = user.Alliance.Chat.Rooms;
                // Rooms with a null value are skipped, and so is the edited room's own key.
                if (allianceChatRooms != null && allianceChatRooms.Any(
                    kv => kv.Value != null && kv.Key != (int) room && kv.Value.Name.Equals(name)))
                    return true;
            }

            return false;
        }

        public class State
        {
            public AllianceChatRoomId Room;
            public Action<AllianceChatRoomId> OnClose;
        }
    }
}
