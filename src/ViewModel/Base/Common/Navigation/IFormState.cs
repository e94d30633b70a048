/*
 * A read-only view of a form: its type, its open flag and its current context state.
 */
namespace Assets.ViewModel.Base.Common.Navigation
{
    public interface IFormState
    {
        FormType Type { get; }
        bool IsOpened { get; }
        object CurrentContextState { get; }
    }
}
