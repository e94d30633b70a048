/*
 * Emitter info form that supplies a Nords units tab and passes null for the other three
 * constructor slots.
 */
using Assets.ViewModel.Base.Forms.Emitters.EmmiterUnits;

namespace Assets.ViewModel.Base.Forms.Emitters
{
    public class NordsEmitterInfoContext : EmitterInfoContext
    {
        public NordsEmitterInfoContext()
            : base(null, new NordsEmitterUnitsTabContext(), null, null) { }
    }
}
