/*
 * Fills the invite-info tab with two achievement blocks. The first counts friends who accepted an
 * invitation, and the second counts invited friends who reached the target level. Every Refresh
 * calls Set again on both blocks, which recomputes their titles, texts, friend counts and
 * available prize counts. SetBlockTitlesMode only stores a flag, and the next Refresh applies it.
 */
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Localization;
using Assets.Model.Base.Common.Localization;

namespace Assets.ViewModel.Base.Forms.Virality
{
    public class ViralityInfoTabContext : RefreshableContext
    {
        /// <summary>
        /// This value fills the placeholder of the second block's promo and target texts.
        /// </summary>
        private const int InvitedPlayerTargetLevel = 15;
        /// <summary>
        /// Chooses between the form title keys and the shorter control title keys.
        /// </summary>
        private bool _showFullTitles;

        public readonly StringProperty FirstGroupTitle = new StringProperty();
        public readonly ViralityInfoBlockContext FirstInfoBlock = new ViralityInfoBlockContext();
        public readonly ViralityInfoBlockContext SecondInfoBlock = new ViralityInfoBlockContext();
        

		public ViralityInfoTabContext()
		{
		}

        protected override void Refresh(UserReadContext user)
        {
            this.FirstGroupTitle.SetLocalizedValue("forms-viralityForm-inviteFriendsGetReward");
            // The first block is driven by the FriendsRegistered achievement and by the number of
            // accepted invitations.
            FirstInfoBlock.Set(user, new ViralityInfoBlockContext.ViralityInfoParamters
                                            {
                                                Title = Localizer.Instance.Localize(_showFullTitles
                                                            ? "forms-viralityForm-joinFriendsToGame"
                                                            : "controls-viralityControl-joinFriendsToGameTitle"),
                                                PromoText = Localizer.Instance.Localize("forms-viralityForm-friendsStarPlayYouGerReward"),
                                                TargetText = Localizer.Instance.Localize("forms-viralityForm-friendStartedPlay"),
                                                Quantity = user.Invitation.AcceptedInvitations.Count,
                                                TypeId = AchievementTypeId.FriendsRegistered
                                            });
            // The second block is driven by the FriendsReached15 achievement and by the number of
            // invitations that reached the level.
            SecondInfoBlock.Set(user, new ViralityInfoBlockContext.ViralityInfoParamters
            {
                Title = Localizer.Instance.Localize(_showFullTitles
                            ? "forms-viralityForm-playTogether"
                            : "controls-viralityControl-playTogether"),
                PromoText = Localizer.Instance.Localize("forms-viralityForm-friendsReachedTargetLevelReward", InvitedPlayerTargetLevel),
                TargetText = Localizer.Instance.Localize("forms-viralityForm-friendsReachedTargetLevel", InvitedPlayerTargetLevel),
                Quantity = user.Invitation.ReachedLevelInvitations.Count,
                TypeId = AchievementTypeId.FriendsReached15
            });
        }

        /// <summary>
        /// The new mode shows only after the next Refresh, because the titles are built there.
        /// </summary>
        public void SetBlockTitlesMode(bool showFullTitles)
        {
            _showFullTitles = showFullTitles;
        }
    }
}
