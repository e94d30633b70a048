/*
 * A form that opens with an untyped state and can be closed.
 */
namespace Assets.ViewModel.Base.Common.Navigation
{
    public interface IForm : IFormState
    {
        void Open(object state);
        void Close();
    }
}
