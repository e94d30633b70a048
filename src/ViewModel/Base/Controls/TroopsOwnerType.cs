/*
 * The troop owner is Own (0) or Foreigh; Other aliases Foreigh, so both equal 1.
 */
namespace Assets.ViewModel.Base.Controls
{
    public enum TroopsOwnerType
    {
        Own = 0,
        Foreigh,
        Other = Foreigh
    }
}
