/*
 * The state of a PvP quest: InProgress (0), Won or Lost.
 */
namespace Assets.ViewModel.Base.Common.Misc
{
    public enum PvpQuestState
    {
        InProgress = 0,
        Won,
        Lost
    }
}
