/*
 * Lists the orders a unit can carry, 0 to 6, with None set to -1, so default(UnitOrderId) is
 * Robbery.
 */
namespace Assets.ViewModel.Base.Common.Misc {
    public enum UnitOrderId {
        None = -1,
        Robbery = 0,
        Occupation = 1,
        Reinforcement = 2,
        Intelligence = 3,
        Return = 4,
        Bunker = 5,
        Traiding = 6,
    }
}
