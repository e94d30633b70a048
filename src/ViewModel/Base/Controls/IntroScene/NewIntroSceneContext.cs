/*
 * A variant of the intro screen that shows welcome-screen lines, button labels and a gift
 * description, plus a gift type and count taken from the welcome-screen settings. Its OnEnabled
 * does not call the base version, so it reports the screen itself and sets no sound on enable. It
 * then uses SetLocale and SetState from the base class.
 */
using Assets.Model.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls.IntroScene
{
    public class NewIntroSceneContext : IntroSceneContext
    {
        public readonly StringProperty FirstString = new StringProperty();

        public readonly StringProperty SecondString = new StringProperty();

        public readonly StringProperty ThirdString = new StringProperty();

        public readonly StringProperty NewGameButtonText = new StringProperty();

        public readonly StringProperty FacebookButtonText = new StringProperty();

        public readonly StringProperty BraredexIdButtonText = new StringProperty();

        public readonly StringProperty Description = new StringProperty();

        public readonly IntProperty Type = new IntProperty();

        public readonly StringProperty Count = new StringProperty();

        protected override void OnEnabled()
        {
            var curre = AppModel.Settings.WelcomeScreenData;
          
            AppModel.Advertising.ReportIntroScreen();

            FirstString.SetLocalizedValue("introLoadingScene-mainText-firstLine");
            SecondString.SetLocalizedValue("introLoadingScene-mainText-secondLine");
            // The third line is formatted with the user count from the welcome-screen data.
            ThirdString.SetLocalizedValue("introLoadingScene-mainText-thirdLine", curre.UsersCount);
            NewGameButtonText.SetLocalizedValue("introLoadingScene-buttons-newGame");
            FacebookButtonText.SetLocalizedValue("introLoadingScene-buttons-facebook");
            BraredexIdButtonText.SetLocalizedValue("introLoadingScene-buttons-braredexId");
            Description.SetLocalizedValue("introLoadingScene-gift-description");

            Type.Set(curre.GiftType);
            Count.Set(curre.GiftCount);

            SetLocale();
            SetState();
        }

        /// <summary>
        /// Sets the track before hiding the controls and resuming login, and then puts the intro
        /// story text into IntroText.
        /// </summary>
        protected override void ContinueLoading()
        {
            SetSound("sfm_2_firstIntroText_asset");

            ShowLanguageChooser.Set(false);
            ShowLanguageButton.Set(false);

            AppViewModel.Login.ContinueLogin();
            ShowProgress.Set(true);

            IntroText.SetLocalizedValue("controls-firstIntroPopup-introStory");
        }
    }
}
