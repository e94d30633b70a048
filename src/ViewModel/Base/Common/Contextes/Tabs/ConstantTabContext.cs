/*
 * A tab whose data value is fixed. It accepts only data equal to that value, and because its event
 * accessors drop every handler, it never raises DataChangedByUser.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes.Tabs
{
    public abstract class ConstantTabContext<TData> : RefreshableContext, ITabContext<TData>
        where TData : IConvertible
    {
        public abstract TData Data { get; }

        event Action<TData> ITabContext<TData>.DataChangedByUser
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Never changes anything. It only reports whether the requested data matches the fixed
        /// value.
        /// </summary>
        public bool TrySetData(TData data)
        {
            return data.Equals(Data);
        }
    }
}
