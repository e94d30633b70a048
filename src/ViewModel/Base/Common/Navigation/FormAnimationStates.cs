/*
 * A form's animation phase: None, Opening or Closing.
 */
namespace Assets.ViewModel.Base.Common.Navigation
{
    public enum FormAnimationStates
    {
        None,
        Opening,
        Closing
    }
}
