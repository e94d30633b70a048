/*
 * A form that can opt into animation and has a settable animation phase.
 */
namespace Assets.ViewModel.Base.Common.Navigation
{
    public interface IAnimatedForm : IFormState, IForm
    {
        bool UseAnimation { get; }
        FormAnimationStates AnimatingState { get; set; }
    }
}
