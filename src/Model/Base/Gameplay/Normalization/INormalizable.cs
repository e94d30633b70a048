/*
 * Returns an INEvent for a given user context and time.
 */
using System;





namespace Assets.Model.Base.Gameplay.Normalization

{
    public interface INormalizable

    {




        INEvent GetNextEvent(UserEditContext user, DateTime time);

    }

}
