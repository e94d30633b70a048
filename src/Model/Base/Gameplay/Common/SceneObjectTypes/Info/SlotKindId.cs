/*
 * Slot kinds for scene objects: implicit 0 to 18 from CommandCenter to Hospital, then explicit 20
 * and 21, with Undefined at -1 and 19 unused.
 */
namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info

{
    public enum SlotKindId

    {

        CommandCenter,


        Standard,

        TradeGate,

        TradeGateVolumeUpdate,

        TradeGateSpeedUpdate,


        SkillTree,

        UnitShop,

        Bunker,

        Radar,

        ResourceTitanium,

        ResourceUranium,

        ResourceCredits,

        Turrets,

        Robots,

        Decor,

        Wall,

        Gate,

        Consulate,

        Hospital,



        UraniumPreparationFactory = 20,

        DragonHatchery = 21,

        /// <summary>
        /// default(SlotKindId) is CommandCenter, not Undefined, so an unset field reads as
        /// CommandCenter.
        /// </summary>
        Undefined = -1

    }

}
