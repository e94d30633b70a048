/*
 * Supplies the Nords tree rows: each holds three NordsTechTreeElementContext elements at the
 * First, Second and Third positions, the fixed three-column shape the route code indexes.
 */
using Assets.ViewModel.Base.Forms.ScientificCenter;

namespace Assets.ViewModel.Nords.Forms.ScientificCenter
{
    public class NordsTechTreeRowContext : TechTreeRowContext
    {
        public NordsTechTreeRowContext()
            : base(
                new NORDS.Forms.ScientificCenter.NordsTechTreeElementContext(Position.First),
                new NORDS.Forms.ScientificCenter.NordsTechTreeElementContext(Position.Second),
                new NORDS.Forms.ScientificCenter.NordsTechTreeElementContext(Position.Third))
        {
        }
    }
}
