/*
 * Bluelight states Active = 1 and Closed = 2; zero, the default value, names neither.
 */
namespace Assets.Model.Base.Gameplay.Bluelight.Data
{
    public enum BluelightStateId
    {
        Active = 1,
        Closed = 2,
    }
}
