/*
 * A context that can be enabled or disabled. Given a binding path and the requesting binding, it
 * resolves the path to a command, a property or a collection.
 */
using System;


namespace Assets.ViewModel.Base.Common.Contextes.Core {
    public interface IContext {
        bool Enabled { get; }
        void Enable();
        void Disable();

        Delegate FindCommand(IBindingPath path, IBinding binding);
        Property FindProperty(IBindingPath path, IBinding binding);
        IContextCollection FindCollection(IBindingPath path, IBinding binding);
    }
}
