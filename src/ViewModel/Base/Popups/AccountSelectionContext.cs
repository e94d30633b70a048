/*
 * Drives a popup that lets the player pick one of several accounts on a cluster, or take an
 * alternative option. Set validates the question parameters and fills the title, description,
 * incognito switch and cluster info. It then sends a UserGetNotesCmd for the account options, and
 * the rows are built only when that command succeeds. Rows report clicks back through OnSelection,
 * which records the chosen option and refreshes highlighting. The main, additional and cancel
 * actions and the error path share _resultSelected, so whichever finishes first invokes its
 * callback and closes the popup, and later ones invoke no callback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Settings;
using Assets.ViewModel.Base.Popups.AccountSelectionPopup;

namespace Assets.ViewModel.Base.Popups
{
    public class AccountSelectionContext : PopupContext<AccountSelectionContext.State>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The option of the row last clicked. It is null until a row is clicked, and OnMainAction
        /// refuses to proceed while it is null.
        /// </summary>
        private QuestionOption _selectedOption;
        /// <summary>
        /// The first option without SelectAccountData, or null if every option has one. It is what
        /// OnAdditionalAction and OnCancel report.
        /// </summary>
        private QuestionOption _additionalOption;
        /// <summary>
        /// Set by the first of the main, additional, cancel or error paths to run, so the state's
        /// callbacks fire at most once per popup.
        /// </summary>
        private bool _resultSelected;

        #region Context properties

        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty MainActionText = new StringProperty();
        public readonly StringProperty AdditionalActionText = new StringProperty();

        public readonly BoolProperty HasServerInfo = new BoolProperty();

        public readonly BoolProperty IncognitoIsSupported = new BoolProperty();
        
        public readonly ServerInfoContext ServerInfo = new ServerInfoContext();
        public readonly SwitchButtonContext IncognitoOn = new SwitchButtonContext();

        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly ContextList<AccountSelectionItemContext> Accounts = new ContextList<AccountSelectionItemContext>();

        #endregion
        
        protected override void Set()
        {
            // Each failed check logs and returns before any property is set, and no notes request
            // is sent.
            if (CurrentState.QuestionParams == null)
            {
                Log.Error("QuestionParams is null!");
                return;
            }
            if (CurrentState.QuestionParams.SelectAccountData == null)
            {
                Log.Error("SelectAccountData is null!");
                return;
            }

            if (CurrentState.QuestionParams.Options == null || CurrentState.QuestionParams.Options.Count == 0)
            {
                Log.Error("List of servers in state is null or empty!");
                return;
            }

            Title.Set(CurrentState.QuestionParams.SelectAccountData.Title);
            Description.Set(CurrentState.QuestionParams.SelectAccountData.Description);

            IncognitoIsSupported.Set(CurrentState.ShowIncognitoMode);
            IncognitoOn.Set(CurrentState.IncognitoModeEnabled);

            GameCluster cluster = AppModel.Auth.GetCluster(CurrentState.ClusterId);
            // When GetCluster returns null, the server info block is hidden instead of filled.
            if (cluster != null)
            {
                HasServerInfo.Set(true);
                ServerInfo.Set(cluster, null);
            }
            else
            {
                HasServerInfo.Set(false);
            }
            
            FillCollection(CurrentState.QuestionParams.Options);

            MainActionText.SetLocalizedValue("global-app_ok");
            // Options without SelectAccountData are not account rows. The first such option
            // becomes the secondary button, and its text replaces the default cancel label when
            // present.
            _additionalOption = CurrentState.QuestionParams.Options.FirstOrDefault(option => option.SelectAccountData == null);
            if (_additionalOption != null && _additionalOption.TextData != null)
            {
                AdditionalActionText.Set(_additionalOption.TextData.Text);
            }
            else
            {
                AdditionalActionText.SetLocalizedValue("global-app_cancel");
            }
        }

        private void FillCollection(IEnumerable<QuestionOption> options)
        {
            IsLoading.Set(true);
            // ToList fixes the account options once, so the ids sent and the options later matched
            // against the returned notes come from the same list.
            var userOptions = options.Where(o => o.SelectAccountData != null).ToList();
            var ids = userOptions.Select(o => AuthManager.CreateSocialId(o.SelectAccountData.UserId));
            
            var cmd = new UserGetNotesCmd(ids);
            // The request goes to the popup's cluster with its error popup disabled. Failures are
            // handled by OnCmdError instead.
            cmd.SetCluster(CurrentState.ClusterId)
                .IgnoreSession()
                .DisableErrorPopup()
                .IfOk(cmd1 =>
                {
                    var notesCmd = (UserGetNotesCmd) cmd1;

                    var response = notesCmd.Response.Dto;

                    IsLoading.Set(false);
                    // A missing response body is passed on as null notes, which still builds every
                    // row, just with no user details.
                    SetAccounts(userOptions, response != null ? response.Notes : null, CurrentState.ClusterId);
                })
                .IfError(OnCmdError)
                .Execute();
        }

        private void SetAccounts(List<QuestionOption> options, List<UserNote> notes, int clusterId)
        {
            var items = options.Select(o =>
            {
                var item = new AccountSelectionItemContext.Params();
                item.Option = o;
                // Notes are matched to options by the social id built from the option's user id.
                // With no matching note, the row shows no existing user.
                item.Note = notes != null ? notes.Find(n => n.SocialId == AuthManager.CreateSocialId(o.SelectAccountData.UserId)) : null;
                item.ClusterId = clusterId;
                return item;
            });
            
            // Rows created through this factory get OnItemChangeSelection attached, which is how a
            // row click reaches this popup.
            Accounts.GetSetter(items)
                .Set<AccountSelectionItemContext>(() =>
                {
                    var item = new AccountSelectionItemContext();
                    item.OnSelection += OnItemChangeSelection;
                    return item;
                });
        }

        private void OnItemChangeSelection(AccountSelectionItemContext selectedAccount)
        {
            _selectedOption = selectedAccount.Option;
            UpdateSelection();
        }

        private void UpdateSelection()
        {
            foreach (var item in Accounts)
            {
                // Compares by reference, so exactly the rows holding the selected option are
                // highlighted and all others are cleared.
                item.SetIsSelected(item.Option == _selectedOption);
            }
        }

        private void OnCmdError()
        {
            // Runs only when no result was taken yet. The error callback runs before the popup
            // closes.
            if (_resultSelected)
            {
                return;
            }
            _resultSelected = true;

            if (CurrentState.OnErrorCallback != null)
            {
                CurrentState.OnErrorCallback();
            }
            ClosePopup();
        }

        public void OnMainAction()
        {
            // The empty-selection check comes first, so pressing OK with no row chosen shows the
            // message box and leaves the popup open.
            if (_selectedOption == null)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-accountSelection-serverSelectionError"), DialogResult.Ok, true);
                return;
            }
            if (_resultSelected)
            {
                return;
            }
            _resultSelected = true;

            if (CurrentState.OnOptionSelected != null)
            {
                // The bool passed is the inverse of the incognito switch: true when incognito is
                // off.
                CurrentState.OnOptionSelected(_selectedOption, !IncognitoOn.IsOn);
            }
            ClosePopup();
        }

        public void OnAdditionalAction()
        {
            if (_resultSelected)
            {
                return;
            }
            _resultSelected = true;

            if (CurrentState.OnOptionSelected != null)
            {
                // _additionalOption may be null when every option had SelectAccountData, and it is
                // passed through as is.
                CurrentState.OnOptionSelected(_additionalOption, !IncognitoOn.IsOn);
            }
            ClosePopup();
        }

        public void OnCancel()
        {
            // Cancelling is treated exactly as the additional action, so it reports
            // _additionalOption and the incognito flag too.
            OnAdditionalAction();
        }

        /// <summary>
        /// Input from whoever opens the popup. OnOptionSelected receives the chosen option and the
        /// inverted incognito flag, and OnErrorCallback runs when the notes request fails.
        /// </summary>
        public class State
        {
            public int ClusterId;

            public AskQuestionParams QuestionParams;
            
            public System.Action<QuestionOption, bool> OnOptionSelected;
            public System.Action OnErrorCallback;

            public bool ShowIncognitoMode;
            public bool IncognitoModeEnabled;
        }
    }
}
