/*
 * NGUI binding subclass that adds nothing to NguiBinding.
 */
using Assets.Views.Base.Common.Binding.Core;

namespace Assets.ViewModel.Base.Forms.ScientificCenter
{
    public class TreeBinding : NguiBinding
    {
    }
}
