/*
 * Exposes availability and sign-in flags for Game Center and forwards login and achievement
 * requests to the social model. Login does nothing unless IsAvailable is set, while
 * ShowAchievements is forwarded regardless.
 */
using Assets.Model.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls
{
    public class GameCenterServiceContext : SimpleContext
    {
        public readonly BoolProperty IsAvailable = new BoolProperty();

        public readonly BoolProperty IsAuthenticated = new BoolProperty();

        protected override void OnEnabled()
        {
        }

        public void Login()
        {
            if (IsAvailable)
            {
                AppModel.Social.GameCenter.Login();
            }
        }

        public void ShowAchievements()
        {
            AppModel.Social.GameCenter.ShowAchievements();
        }
    }
}
