/*
 * Exposes a single long Key value.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core {
    public interface IKeyAdapter {
        long Key { get; }
    }
}
