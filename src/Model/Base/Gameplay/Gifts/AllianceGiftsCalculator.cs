/*
 * Gift calculator for alliances: it hands the alliance controller's Extras and the given percent
 * to the shared base calculator.
 */
using Assets.Model.Base.Gameplay.ControllersDescriptions;
using Assets.Model.Base.Gameplay.ControllersDescriptions.Alliance;
using Assets.Model.Base.Gameplay.Static.Data;

namespace Assets.Model.Base.Gameplay.Gifts
{
    public class AllianceGiftsCalculator : AbstractGiftsCalculator
    {
        public AllianceGiftsCalculator(AllianceController controller, int percent) : base(controller.Extras, percent)
        {
        }
    }
}
