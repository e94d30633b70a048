/*
 * Creates the scientific center form, giving the base constructor this faction's tech tree
 * context.
 */
using Assets.ViewModel.Base.Forms.ScientificCenter;

namespace Assets.ViewModel.NORDS.Forms.ScientificCenter
{
    public class NordsScientificCenterContext : ScientificCenterContext
    {
        #region Constructors

        public NordsScientificCenterContext() : base(new NordsTechTreeContext()) {}

        #endregion
    }
}
