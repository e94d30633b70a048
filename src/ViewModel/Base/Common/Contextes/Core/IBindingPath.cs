/*
 * A binding path with a depth, an emptiness flag and a segment enumerator.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core {
    public interface IBindingPath {
        int Depth { get; }
        bool Empty { get; }

        IPathEnumerator GetEnumerator();
    }
}
