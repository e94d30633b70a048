/*
 * Owner bit flags that combine, for example Ally | Enemy = 6. Any, at -1, has every bit set.
 */
namespace Assets.Model.Base.Gameplay.Map

{
    [System.FlagsAttribute()]

    public enum UnitFilterOwnerId

    {

        Any = -1,

        ThisUser = 1,

        Ally = 2,

        Enemy = 4

    }

}
