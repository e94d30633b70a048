/*
 * Invokes the bound command, without arguments, whenever OnDrop is called.
 */
namespace Assets.Views.Base.Common.Bindings.Commands
{
    public class OnDropBinding : Core.CommandBinding
    {
        protected void OnDrop()
        {
            base.InvokeCommand();
        }
    }
}
