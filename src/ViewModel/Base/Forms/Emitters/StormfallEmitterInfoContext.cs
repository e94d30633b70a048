/*
 * Emitter info form that supplies a Stormfall units tab and passes null for the other three
 * constructor slots.
 */
using Assets.ViewModel.Base.Forms.Emitters.EmmiterUnits;

namespace Assets.ViewModel.Base.Forms.Emitters
{
    public class StormfallEmitterInfoContext : EmitterInfoContext
    {
        public StormfallEmitterInfoContext()
            : base(null, new StormfallEmitterUnitsTabContext(), null, null) { }
    }
}
