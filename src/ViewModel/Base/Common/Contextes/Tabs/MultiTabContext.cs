/*
 * A tab made of groups of data values. TabIndex picks a group and VisibleGroup picks an item
 * inside it. A data change comes either from outside through TrySetData, which moves both indices
 * to the matching item, or from a tab or group switch. Only switches raise DataChangedByUser, and
 * only when the value actually changes.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes.Tabs
{
    public class MultiTabContext<TData> : RefreshableContext, ITabContext<TData>
        where TData : IConvertible
    {
        protected const int HideAllGrops = -1;

        public readonly IntProperty
            VisibleGroup = new IntProperty(),
            TabIndex = new IntProperty();

        private readonly GroupLink[] _links;
        private bool _settingData;

        /// <summary>
        /// At least one link with at least one data value is required, or the initial Data lookup
        /// throws. The handler is attached before Data is set, so a change to TabIndex can already
        /// reach it.
        /// </summary>
        public MultiTabContext(params GroupLink[] links)
        {
            _links = links;
            TabIndex.OnChange += OnTabIndexChanged;
            Data = _links[0].Datas[0];
        }

        public class GroupLink
        {
            public readonly TData[] Datas;

            public GroupLink(params TData[] datas)
            {
                Datas = datas;
            }
        }

        public event Action<TData> DataChangedByUser;

        public TData Data { get; private set; }

        /// <summary>
        /// Searches the groups in order, and the first equal value wins. For example, with links
        /// {A,B} and {C,D}, TrySetData(D) sets TabIndex 1, VisibleGroup 1 and Data D. It returns
        /// false and changes nothing when no group contains the value.
        /// </summary>
        public virtual bool TrySetData(TData cat)
        {
            for (var i = 0; i < _links.Length; i++)
            {
                var link = _links[i];
                var datas = link.Datas;

                for (var j = 0; j < datas.Length; j++)
                {
                    if (!datas[j].Equals(cat)) continue;

                    // The flag stops OnTabIndexChanged from resetting the group to its first item
                    // during this programmatic set. The finally block clears it even if a handler
                    // throws.
                    _settingData = true;
                    try { TabIndex.Set(i); }
                    finally { _settingData = false; }
                    VisibleGroup.Set(j);
                    Data = cat;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs on a user-driven tab switch. It shows the first item of the new group and reports
        /// that item as the new data. Groups that are null or empty are ignored.
        /// </summary>
        private void OnTabIndexChanged()
        {
            if (_settingData) return;
            var group = _links[TabIndex];
            if (group == null || group.Datas.Length == 0) return;

            VisibleGroup.Set(0);
            TryChangeData(group.Datas[0]);
        }

        /// <summary>
        /// When VisibleGroup.Set returns false, every group is hidden and the data is left
        /// unchanged. Passing HideAllGrops hides the groups without touching the data. Any other
        /// index selects that item in the current tab's group.
        /// </summary>
        protected void SetGroupIndex(int index)
        {
            if (!VisibleGroup.Set(index))
            {
                VisibleGroup.Set(HideAllGrops);
                return;
            }

            if (index == HideAllGrops) return;

            var link = _links[TabIndex];
            TryChangeData(link.Datas[index]);
        }

        private void TryChangeData(TData data)
        {
            var current = Data;
            if (current.Equals(data)) return;

            Data = data;
            if (DataChangedByUser != null) DataChangedByUser(data);
        }
    }
}
