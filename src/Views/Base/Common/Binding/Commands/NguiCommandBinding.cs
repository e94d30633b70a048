/*
 * Resolves Path to a command delegate on Bind and clears it on Unbind. InvokeCommand calls that
 * delegate through DynamicInvoke with no arguments, and does nothing while it is unbound.
 */
using System;
using Assets.Views.Base.Common.Binding.Core;

namespace Assets.Views.Base.Common.Binding.Commands
{
    public class NguiCommandBinding : NguiBinding
    {
        private Delegate _command;

        protected bool Binded
        {
            get
            {
                return _command != null;
            }
        }

        protected override void Unbind()
        {
            _command = null;
        }

        protected override void Bind()
        {
            _command = FindCommand(Path);
        }

        public void InvokeCommand()
        {
            if (_command != null)
            {
                _command.DynamicInvoke();
            }
        }

    }
}
