/*
 * How a troop list is used: Info (0) or Selectable.
 */
namespace Assets.ViewModel.Base.Controls
{
    public enum TroopsUsageType
    {
        Info = 0,
        Selectable
    }
}
