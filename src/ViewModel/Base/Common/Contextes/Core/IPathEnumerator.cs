/*
 * Steps through path segments, giving each as a string or as an index, and offers both MoveNext
 * and CanMoveNext.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core {

    public interface IPathEnumerator {
        int Count { get; }
        string Current { get; }

        int CurrentAsIndex { get; }

        bool MoveNext();
        bool CanMoveNext();
    }

}
