/*
 * A context that a single call to SetFake switches into a fake state.
 */
namespace Assets.ViewModel.Base.Common.Contextes {
    public interface IFakeableContext {
        void SetFake();
    }
}
