/*
 * Describes a form to open together with its state; the optional action runs on every GetQuery
 * call before the FormQuery is built, so it can fill or replace State at that moment.
 */
using System;
using Assets.ViewModel.Base.Controls.MainScene;

namespace Assets.ViewModel.Base.Common.DeepLink
{
  public class DeeplinkQuery
  {
    public FormType Type;
    public object State;
    private readonly Action<DeeplinkQuery> _action;

    public DeeplinkQuery(FormType type, object state = null, Action<DeeplinkQuery> action = null)
    {
      Type = type;
      State = state;
      _action = action;
    }

    public AutoFirstOpenContext.FormQuery GetQuery()
    {
      if (_action != null)
      {
        _action(this);
      }

      return new AutoFirstOpenContext.FormQuery(Type, State);
    }
  }
}
