/*
 * Event with a timestamp that acts on a UserEditContext, given a starting date.
 */
using System;





namespace Assets.Model.Base.Gameplay.Normalization

{
    public interface INEvent

    {

        DateTime Time { get; }




        void Process(UserEditContext user, DateTime fromDate);

    }

}
