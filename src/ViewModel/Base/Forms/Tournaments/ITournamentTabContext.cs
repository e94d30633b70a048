using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;


namespace Assets.ViewModel.Base.Forms.Tournaments
{
    /// <summary>
    /// Дополняющий контекст, специализированный под вкладки турнира.
    /// </summary>
    public interface ITournamentTabContext : IContext
    {
        /// <summary>
        /// Receives a UserRef to the quest state rather than the state itself.
        /// </summary>
        void Set(UserReadContext user, UserRef<QuestState> questStateRef);
    }
}
