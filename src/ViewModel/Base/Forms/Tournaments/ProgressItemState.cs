/*
 * Whether a progress item is Reached (0) or Unreached.
 */
namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public enum ProgressItemState
    {
        Reached = 0,
        Unreached
    }
}
