/*
 * State bit flags. Moving is 3, the union of Incoming 1 and Outgoing 2.
 */
namespace Assets.Model.Base.Gameplay.Map

{
    [System.FlagsAttribute()]

    public enum UnitFilterStateId

    {

        Any = -1,

        Incoming = 1,

        Outgoing = 2,

        InThisSector = 4,

        InOtherSector = 8,

        Moving = 3

    }

}
