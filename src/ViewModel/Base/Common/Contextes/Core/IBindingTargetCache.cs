/*
 * Registers named properties and commands, and looks them up with Try methods that report success
 * as a bool and return the value through an out parameter.
 */
using System;


namespace Assets.ViewModel.Base.Common.Contextes.Core {
    public interface IBindingTargetCache {
        void RegisterProperty(string name, Property value);
        void RegisterCommand(string name, Delegate value);

        bool TryGetProperty(string name, out Property value);
        bool TryGetCommand(string name, out Delegate value);
    }
}
