/*
 * Invokes the bound command when an OnDrop message reaches this object.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Commands
{
    [AddComponentMenu("NGUI/NData/OnDrop Binding")]
    public class NguiOnDropBinding : NguiCommandBinding
    {
        protected void OnDrop()
        {
            InvokeCommand();
        }
    }
}
