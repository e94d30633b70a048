/*
 * Quest completion codes with explicit values from 1 to 37 and gaps between them.
 */
namespace Assets.Model.Base.Gameplay.Quests.Completions

{

    public enum QuestCompletionByServerCode

    {

        /// <summary>
        /// No member is 0, so default(QuestCompletionByServerCode) is not a named code, and casting
        /// 0 gives an unnamed value.
        /// </summary>
        ChangeSectorName = 1,



        SaveWarcamp = 2,



        AddClanMember = 5,



        SellDrawingPart = 11,



        ResurrectUnit = 12,



        ResurrectFreeUnit = 13,



        CreateOrAcceptTradingOffer = 15,



        /// <summary>
        /// Codes 20 to 29 are contiguous, so adding one to this run needs a number outside it.
        /// </summary>
        SendTroopsUnit = 20,



        SendTradingUnitWithResources = 21,



        SendTradingUnitWithDrawing = 22,



        RetrievedTroopsFromBunker = 23,



        SentUnitToBunker = 24,



        CaptureMine = 25,



        CollectResourcesFromMine = 26,



        CollectResourcesFromLocalStorage = 27,



        CollectResourcesFromOccupiedSector = 28,



        SendTroopsToBunker = 29,



        CreateAcademy = 31,



        CraftGem = 32,



        CreateAlliance = 33,



        UserHeroItem = 35,



        UpgradeItem = 36,



        UnsealItem = 37

    }

}
