/*
 * A tab context holding data of a convertible type T, with a TrySetData attempt and an event
 * raised when the user changes the data.
 */
using System;

using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes.Tabs {
    public interface ITabContext<T> : IContext where T : IConvertible {
        T Data { get; }
        bool TrySetData(T cat);
        event Action<T> DataChangedByUser;
    }
}
