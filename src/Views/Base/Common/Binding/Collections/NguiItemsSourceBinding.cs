using Assets.Views.Base.Common.Binding.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Collections
{
    /// <summary>
    /// Base for bindings that own a list of item contexts: an item reports its click here and the
    /// source decides the selection.
    /// </summary>
    public abstract class NguiItemsSourceBinding : NguiBinding
    {
        public abstract void OnSelectionChange(GameObject item);
    }
}
