/*
 * Fills a popup shown after gem chests are opened, from a State holding the opened gems, a
 * black-market button flag and the chest count. Set picks single-chest or all-chests info text and
 * hides the gem list when more than one chest was opened. OpenGemsLab opens the gems form on its
 * activation tab and then closes this popup.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Gems;
using Assets.ViewModel.Base.Popups.ActivategemPopup;

namespace Assets.ViewModel.Base.Popups
{
    public class OpenGemChestPopupContext : PopupContext<OpenGemChestPopupContext.State>
    {
        public class State
        {
            public List<SceneObject> Gems;
            public bool ButtonGoToBlackMarket;
            public int ChestsCount;
        }

        public readonly StringProperty InfoText = new StringProperty();
        public readonly Collection<GemInfoContext> Gems = new Collection<GemInfoContext>();
        public readonly BoolProperty GoToBlackMarketShow = new BoolProperty(false);
        public readonly BoolProperty HideGems = new BoolProperty();

        public OpenGemChestPopupContext()
        {
        }

        protected override void Set()
        {
            GoToBlackMarketShow.Set(CurrentState.ButtonGoToBlackMarket);
            // A ChestsCount of 0 or 1 gives the single-chest text; a count of 3 gives the
            // all-chests text formatted with 3.
            InfoText.Set(CurrentState.ChestsCount <= 1 ?
                          Localizer.Instance.Localize("popups-gems-openedChestPopup-info"): Localizer.Instance.Localize("popups-gems-openedAllChestsPopup-info", CurrentState.ChestsCount));

            // Hidden only for several chests, which matches the all-chests text above.
            HideGems.Set(CurrentState.ChestsCount > 1);

            // With null Gems the collection keeps whatever an earlier Set put into it.
            if (CurrentState.Gems == null) return;
                
            CollectionUtils.Set(Gems, CurrentState.Gems);
        }

        public void OpenGemsLab()
        {
            // The form opens before the popup closes.
            AppViewModel.Forms.Open(FormType.GemsForm, new GemsFormContext.State { TabToOpen = GemsFormContext.Tab.Activation });
            ClosePopup();
        }

        public override void ClosePopup()
        {
            Close(true);
        }
    }
}
