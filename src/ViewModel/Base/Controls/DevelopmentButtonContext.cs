/*
 * Binds a button to a public method found by name on a supplied object. Set looks the method up by
 * reflection, checks that it takes either no parameters or one string, and turns on the text input
 * when it takes the string. OnButtonClick then invokes the method, passing the input text only
 * when the input is shown.
 */
using System;
using System.Reflection;

using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls
{
    public class DevelopmentButtonContext : SimpleContext, ISettableContext<DevelopmentButtonContext.State>
    {
        public readonly StringProperty ButtonName = new StringProperty();

        public readonly StringProperty Input = new StringProperty();

        public readonly BoolProperty ShowInput = new BoolProperty();

        private object _obj;

        private MethodInfo _info;


        public struct State
        {
            public string Name;

            public object  Obj;
        }

        public void OnButtonClick()
        {
            _info.Invoke( _obj, ShowInput ? new object[] { Input.Value } : null );
        }

        public void Set(State value)
        {
            ButtonName.Set( value.Name );
            _obj = value.Obj;
            // GetMethod with only a name searches public methods and throws when more than one
            // overload shares that name.
            _info = value.Obj.GetType().GetMethod( value.Name );
            var parameters = _info.GetParameters( );

            // The only accepted shapes are zero parameters or a single string parameter. Anything
            // else throws before ShowInput is updated, although the name and target object are
            // already stored.
            if ( parameters.Length > 1 || (parameters.Length == 1 &&  parameters[0].ParameterType != typeof(string) ) )
            {
                throw new InvalidOperationException("Invalid method parameters");
            }

            ShowInput.Set( parameters.Length == 1 );
        }
    }
}
