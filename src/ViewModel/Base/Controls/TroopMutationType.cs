/*
 * Troop mutation status: None (0), Allowed or Forbidden.
 */
namespace Assets.ViewModel.Base.Controls
{
    public enum TroopMutationType
    {
        None = 0,
        Allowed,
        Forbidden
    }
}
