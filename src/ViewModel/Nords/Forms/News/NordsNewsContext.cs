/*
 * Adjusts news actions for this faction. Opening a user profile always opens the current user's
 * info form and picks the tab from the argument. The go-to-building button gets its own label for
 * the incubator.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.News;
using Assets.ViewModel.Nords.Forms.UserInfo;

namespace Assets.ViewModel.Nords.Forms.News
{
    public class NordsNewsContext : NewsContext
    {
        #region Constructors

        public NordsNewsContext()
        {
        }

        

        #endregion

        #region Methods

        /// <summary>
        ///     Открыть форму с информацией о пользователе (профиль, чат...).
        /// </summary>
        /// <param name="argInt">Id игрока.</param>
        protected override void OpenUserProfileForm(Int32? argInt)
        {
            // Only a present value of 0 opens the Profile tab; null or any other id opens
            // Inventory, so 0 goes to Profile and 15 to Inventory.
            if
                (argInt.HasValue
                 && 0 == (Int32)argInt
                 && null != argInt)
                            AppViewModel.Forms.Open(FormType.CurrentUserInfoForm, new NordsUserInfoContext.State
                           {
                               TabToOpen = NordsUserInfoContext.Tab.Profile
                           });
            else
            {
                AppViewModel.Forms.Open(FormType.CurrentUserInfoForm, new NordsUserInfoContext.State
                {
                    TabToOpen = NordsUserInfoContext.Tab.Inventory
                });
            }
        }
        protected override void SetGotoButtonData_OpenBuilding(ClientAction action)
        {
            // The base sets up the button first; this override only changes its text.
            base.SetGotoButtonData_OpenBuilding(action);

            // Only for the incubator (the cloning chamber) with both arguments present; otherwise the
            // base button text is kept.
            if (action.ArgInt == BuildingTypeId.BuildingIdIncubator && action.ArgInt != null && action.ArgInt2 != null)
            {
                // The outer check already requires a non-null ArgInt2, so the label changes only
                // when it is 0, joining the training-open and battle-menu strings with a space.
                if (action.ArgInt2 == 0 || action.ArgInt2 == null)
                    ButtonText.Set(Localizer.Instance.Localize("controls-actionPanel-training-open") + " " +
                                             Localizer.Instance.Localize("forms-raradForm-battleMenu"));
            }
        }
        #endregion
    }
}
