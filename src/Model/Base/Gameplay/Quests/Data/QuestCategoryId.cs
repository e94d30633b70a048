/*
 * Quest categories numbered mostly in tens, from None at 0 to GlobalEventGift at 230; 220 is
 * unused.
 */
namespace Assets.Model.Base.Gameplay.Quests.Data

{

    public enum QuestCategoryId

    {

        None = 0,



        Wizard = 5,


        WizardProgress = 6,



        Construction = 10,



        Gift = 30,


        /// <summary>
        /// GiftBoxes and GiftDiscount follow Gift implicitly as 31 and 32.
        /// </summary>
        GiftBoxes,


        GiftDiscount,



        Raid = 40,



        GlobalMission = 50,



        FirstDeposit = 60,



        /// <summary>
        /// OneTimeDiscount breaks the tens pattern at 61, next to FirstDeposit at 60.
        /// </summary>
        OneTimeDiscount = 61,



        Mines = 70,



        Features = 80,



        Treasure = 90,



        RaidStory = 100,



        Farming = 110,



        Achievement = 120,



        PvP = 130,



        Daily = 140,



        Tutorial = 150,



        Military = 160,



        Research = 170,



        BlackMarket = 180,



        VipSupport = 190,



        Tournament = 200,



        Robbery = 210,



        GlobalEventGift = 230

    }

}
