/*
 * Server command RefreshDailyQuests, sent with no input and an empty result, as
 * QuestWrapper.RefreshDaily uses it.
 */
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Quests
{
    public class RefreshDailyQuestsCmd : UserEditCmd<Void>
    {
        public RefreshDailyQuestsCmd()
        {
            Init("RefreshDailyQuests");
        }
    }
}
