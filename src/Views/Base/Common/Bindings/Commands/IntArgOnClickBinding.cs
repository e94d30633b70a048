/*
 * Click binding that passes the inspector-set Argument to the command instead of invoking it bare.
 */
namespace Assets.Views.Base.Common.Bindings.Commands
{
    public class IntArgOnClickBinding : OnClickBinding
    {
        public int Argument;

        protected override void OnClick()
        {
            base.InvokeCommandWithArgs(Argument);
        }
    }
}
