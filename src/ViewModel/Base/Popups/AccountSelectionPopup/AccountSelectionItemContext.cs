/*
 * Shows one account row in the account selection popup. Set copies the option, chooses between a
 * new-account label and the existing user's note, and sets the linked-account flags. OnClick hands
 * the row back to its owner through OnSelection, and the owner drives highlighting through
 * SetIsSelected.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Popups.AccountSelectionPopup
{
    public class AccountSelectionItemContext : SimpleContext, ISettableContext<AccountSelectionItemContext.Params>
    {
        public class Params
        {
            public QuestionOption Option { get; set; }
            public UserNote Note { get; set; }
            public int ClusterId { get; set; }
        }

        public readonly BoolProperty IsSelected = new BoolProperty();

        public readonly BoolProperty IsUserExist = new BoolProperty();
        public readonly BoolProperty UserHasAlliance = new BoolProperty();
        public readonly UserNoteContext User = new UserNoteContext();

        public readonly StringProperty NewUserText = new StringProperty();

        public readonly BoolProperty UserHasFacebook = new BoolProperty();
        public readonly BoolProperty UserHasBraredexId = new BoolProperty();
        public readonly BoolProperty UserHasViber = new BoolProperty();

        /// <summary>
        /// Assigned by the owning list. OnClick does nothing while it is null.
        /// </summary>
        public Action<AccountSelectionItemContext> OnSelection;

        public QuestionOption Option { get; private set; }
        
        public void Set(Params value)
        {
            Option = value.Option;
            
            // A null option leaves every property as an earlier Set left it.
            if (Option == null)
            {
                return;
            }

            // SelectAccountData is read without a null check. The account popup only builds rows
            // from options whose SelectAccountData is set.
            if (Option.SelectAccountData.CreateNew)
            {
                // A new-account row shows the option's own text, falling back to the localized
                // label, and clears the user block.
                NewUserText.Set(Option.SelectAccountData.Text ?? Localizer.Instance.Localize("forms-accountSelectionItem-newUserAvaliable"));
                SetUser(null, 0);
            }
            else
            {
                NewUserText.Set(string.Empty);
                SetUser(value.Note, value.ClusterId);
            }
            
            UserHasFacebook.Set(Option.SelectAccountData.FacebookAccount);
            UserHasBraredexId.Set(Option.SelectAccountData.GlobalAccount);
            // When Viber is unavailable the flag is not written, so it keeps whatever value it
            // already had.
            if (AppViewModel.Viber.IsAvailable)
            {
                UserHasViber.Set(Option.SelectAccountData.ViberAccount);
            }
        }

        public void SetIsSelected(bool selected)
        {
            IsSelected.Set(selected);
        }

        public void OnClick()
        {
            if (OnSelection != null)
            {
                OnSelection(this);
            }
        }

        private void SetUser(UserNote note, int clusterId)
        {
            if (note != null)
            {
                IsUserExist.Set(true);
                User.SetStatic(note, clusterId);
                // The alliance flag follows whether the note carries an alliance id.
                UserHasAlliance.Set(note.AllianceId.HasValue);
            }
            else
            {
                IsUserExist.Set(false);
                User.Set(null);
                UserHasAlliance.Set(false);
            }
        }
    }
}
