/*
 * Client-side actions in two numbered blocks: OpenBuilding to OpenTechnologyTree at 0 to 8, and
 * the mobile actions from 10000.
 */
namespace Assets.Model.Base.Gameplay.Messages.Data

{
    public enum ClientActionType

    {

        OpenBuilding,

        OpenQuest,

        OpenUrl,

        OpenBank,

        OpenGift,

        OpenUnitShop,

        OpenBuildingShop,

        OpenMap,

        OpenTechnologyTree,

        /// <summary>
        /// Each later mobile member takes the previous value plus one, ending with
        /// MobileOpenMyItems at 10010.
        /// </summary>
        MobileOpenBuilding = 10000,

        MobileOpenBank,

        MobileOpenBlackMarket,

        MobileOpenMap,

        MobileOpenMapTowers,

        MobileOpenTournament,

        MobileOpenRating,

        MobileOpenAlliance,

        MobileOpenProfile,

        MobileOpenQuest,

        MobileOpenMyItems,

    }

}
