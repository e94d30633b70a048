/*
 * Binds Path to a command delegate: Bind looks it up, Unbind clears it, and the invoke methods do
 * nothing while none is bound.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Assets.Views.Base.Common.Bindings.Core
{
    public class CommandBinding : Binding
    {
        private Delegate _command;

        protected bool Binded
        {
            [ExcludeFromCodeCoverage]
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
                // DynamicInvoke throws when the arguments don't match the delegate's parameters,
                // and wraps exceptions from the command in TargetInvocationException.
                _command.DynamicInvoke();
            }
        }

        public void InvokeCommandWithArgs(params object[] values)
        {
            if (_command != null)
            {
                _command.DynamicInvoke(values);
            }
        }
    }
}
