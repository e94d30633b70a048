/*
 * Holds robbery outcome codes. Only Success is defined, and its value is 0.
 */
namespace Assets.Model.Base.Gameplay.Troops
{
    public enum RobberyStatus
    {
        Success = 0,
    }
}
