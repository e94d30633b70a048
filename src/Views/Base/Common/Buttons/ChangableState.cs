/*
 * A changeable button's visual state: Normal (0), Active or Disabled.
 */
namespace Assets.Views.Base.Common.Buttons
{
    public enum ChangableState
    {
        Normal = 0,
        Active,
        Disabled
    }
}
