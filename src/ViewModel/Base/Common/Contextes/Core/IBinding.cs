/*
 * A binding that can reset or update its link to a context.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core {
    public interface IBinding {
        void ResetContext();
        void UpdateContext();
    }
}
