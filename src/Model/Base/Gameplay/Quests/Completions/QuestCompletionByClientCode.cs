/*
 * Quest completion codes from the client, in spaced bands: opening screens 5 to 70, social steps
 * 100 to 113, account creation 140 to 142, invitations 152 and battles 180.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using UnityEngine;





namespace Assets.Model.Base.Gameplay.Quests.Completions

{

    public enum QuestCompletionByClientCode

    {

        /// <summary>
        /// Skipped is -1 and None is 0, so an unset code reads as None.
        /// </summary>
        Skipped = -1,

        None = 0,

        OpenAchievements = 5,

        OpenRatings = 6,

        OpenProfile = 7,

        OpenMail = 8,

        OpenAdviser = 9,

        OpenFullScreen = 10,

        OpenHelp = 19,

        OpenBlackMarket = 20,

        OpenUserDemo = 30,

        OpenUserBeginner = 31,

        OpenUserEnemy = 32,

        OpenSceneObject = 50,

        OpenTreasure = 60,

        OpenTowersMap = 70,

        AddKnownUser = 100,

        LikeFacebook = 110,

        JoinGroupOdnoklassniki = 111,

        JoinGroupMailRu = 112,

        JoinGroupVk = 113,



        CreateGlobalId = 140,

        CreateFacebookId = 141,

        BindAccountExternalId = 142,



        SendFbInvitation = 152,

        OpenBattle = 180

    }

}
