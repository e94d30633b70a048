using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Chat;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Chat;

namespace Assets.ViewModel.Base.Controls.MainScene
{
    /// <summary>
    /// Chat state of the main scene: the tab shown, which tabs the user has (the alliance tabs
    /// only in an alliance) and the regional chat chosen in the chat settings.
    /// </summary>
    public class MainSceneChatContext : RefreshableContext
    {
        public readonly Property<ChatTab> CurrentTab = new Property<ChatTab>(ChatTab.Global);
        public readonly StringProperty RegionalChatLanaguage = new StringProperty();

        public readonly EventNoExcept TabsChanged = new EventNoExcept("MainSceneChatContext.TabsChanged");
        public readonly EventNoExcept RegionChanged = new EventNoExcept("MainSceneChatContext.RegionChanged");

        private readonly Dictionary<ChatTab, BoolProperty> _tabActivity = new Dictionary<ChatTab, BoolProperty>();

        public MainSceneChatContext()
        {
            foreach (ChatTab tab in System.Enum.GetValues(typeof(ChatTab)))
                _tabActivity[tab] = new BoolProperty(!IsAllianceChatTab(tab));
        }

        public IEnumerable<ChatTab> ActiveTabs
        {
            get { return _tabActivity.Where(p => p.Value.Value).Select(p => p.Key).ToList(); }
        }

        public ReadProperty<bool> IsChatTabActive(ChatTab tab)
        {
            return _tabActivity[tab];
        }

        public bool IsAllianceChatTab(ChatTab tab)
        {
            return tab == ChatTab.Alliance || tab == ChatTab.AllianceMain || tab == ChatTab.AllianceTrusted;
        }

        /// <summary>
        /// The room of the tab, as the chat model names it: the radio room for the global tab, the
        /// regional room of the chosen language, and the alliance's common, main or trusted room for
        /// the alliance tabs. Null when the user has no such room (yet).
        /// </summary>
        public ChatRoom GetRoom(ChatTab tab)
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (tab == ChatTab.Global)
                    return AppModel.Chat.GetRoom(AppModel.Chat.GetRadioRoomId());
                if (tab == ChatTab.Regional)
                    return AppModel.Chat.GetRoom(AppModel.Chat.GetRegionalRoomId(user.ChatSettings.Get()));

                var allianceId = user.Alliance.UserAllianceId;
                if (!allianceId.HasValue)
                    return null;
                var roomId = (AllianceChatRoomId)ChatContext.AllianceChatTabRoomsIds[(int)tab];
                return AppModel.Chat.GetRoom(roomId == AllianceChatRoomId.Common
                    ? AppModel.Chat.GetAllianceRoomId(allianceId.Value)
                    : AppModel.Chat.GetCustomAllianceRoomId(allianceId.Value, roomId));
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Alliance.OnChanged);
            Subscriber.Enable(user.ChatSettings.ChatChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            var inAlliance = user.Alliance.UserInAlliance;
            var tabsChanged = false;
            foreach (var pair in _tabActivity)
                if (IsAllianceChatTab(pair.Key))
                    tabsChanged |= pair.Value.Set(inAlliance);

            if (tabsChanged)
            {
                if (!_tabActivity[CurrentTab.Value].Value)
                    CurrentTab.Set(ChatTab.Global);
                TabsChanged.Enqueue();
            }

            var settings = user.ChatSettings.Get();
            if (settings != null && RegionalChatLanaguage.Set(settings.SelectedRegionalChat))
                RegionChanged.Enqueue();
        }
    }
}
