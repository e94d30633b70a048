/*
 * A list of contexts with a change event, both a plain count and a ReadProperty count, index
 * access, and a placeholder for each index.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core {
    public interface IContextCollection {
        event Collection.ItemsChanged OnItemsChanged;

        ReadProperty<int> ItemsCount { get; }
        int Count { get; }

        VariableContext GetItemPlaceholder(int collectionItemIndex);
        IContext this[int index] { get; }

    }

}
