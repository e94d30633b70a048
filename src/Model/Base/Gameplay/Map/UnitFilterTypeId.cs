/*
 * Unit type bit flags: Troops is 1 and Trading is 2, and -1 sets every bit.
 */
namespace Assets.Model.Base.Gameplay.Map

{
    [System.FlagsAttribute()]

    public enum UnitFilterTypeId

    {

        Any = -1,

        None = -1,

        Troops = 1,

        Trading = 2

    }

}
