/*
 * Debug popup whose context builds its button list by reflection: on enable, each public method
 * marked with UIMethod becomes a button state carrying the method name and this context. The same
 * enable step fills a server drop-down from the build's auth settings and subscribes to its
 * selection, and disable unsubscribes, so the two must stay paired. Choosing a different server
 * asks for confirmation before the auth server is changed. The marked methods pause debug
 * commands, inject logic errors, open alerts and test popups, raise a test notification, and throw
 * managed or Java exceptions.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Popups;
using UnityEngine;

namespace Assets.Views.Base.Popups
{
    public class DevelopmentPopup : Common.Popup<DevelopmentPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.DevelopmentPopup; }
        }
    }

    /// <summary>
    /// Marker attribute with no data; OnEnabled turns exactly the public methods that carry it into
    /// buttons.
    /// </summary>
    public class UIMethod : Attribute
    {
        public UIMethod()
        {
        }
    }

    public class DevelopmentPopupContext : PopupContext
    {
        /// <summary>
        /// Java class whose static methods CallMethod invokes through the Android bridge.
        /// </summary>
        private const string AndroidJavaClass = "com.crittercism.unity.Tests";

        /// <summary>
        /// Logger keyed by the declaring type, which is found through reflection during static
        /// initialisation.
        /// </summary>
        private static readonly Dependencies.Logging.ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public readonly DropDownContext ServerDropDown = new DropDownContext();

        public readonly ContextList<DevelopmentButtonContext> Buttons = new ContextList<DevelopmentButtonContext>();

        /// <summary>
        /// Wraps the Java class, calls the named static method with the given arguments, and
        /// disposes the wrapper when the using block ends.
        /// </summary>
        private static void CallMethod(string method, params object[] args)
        {
            using (var javaClass = new AndroidJavaClass(AndroidJavaClass))
            {
                javaClass.CallStatic(method, args);
            }
        }

        protected override void OnEnabled()
        {
            // GetMethods returns public instance and static methods, inherited ones included, so a
            // marked public method on a base type would also become a button.
            var methods = GetType().GetMethods();

            var uiMethods = methods.Where(method =>
                Attribute.IsDefined(method, typeof(UIMethod))
            );

            // Each button state holds the method name plus this context as its target; Set runs
            // again on every enable.
            Buttons.Set(uiMethods.Select(m => new DevelopmentButtonContext.State
            {
                Name = m.Name,
                Obj = this
            }));

            var serverNames = BuildSettings.AuthSettings.ServerNames;
            ServerDropDown.Set(serverNames, BuildSettings.AuthSettings.CurrentIndex, false);
            // Subscribing here and unsubscribing in OnDisabled keeps one handler per enabled
            // period; without the removal, each re-enable would add another.
            ServerDropDown.OnItemSelected += OnItemSelected;
        }

        protected override void OnDisabled()
        {
            ServerDropDown.OnItemSelected -= OnItemSelected;
        }

        private void OnItemSelected()
        {
            // Picking the server that is already active does nothing, so no restart prompt
            // appears.
            if (BuildSettings.AuthSettings.CurrentIndex == ServerDropDown.Index)
            {
                return;
            }

            AppViewModel.Dialogs.OpenMessageBox(
                "Apply changes and restart game?",
                DialogResult.Yes | DialogResult.No,
                true,
                result =>
                {
                    if (result == DialogResult.Yes)
                    {
                        // The index is read when the user answers, not when the item was picked;
                        // answering No leaves the settings unchanged.
                        AppViewModel.Config.ChangeAuthServer(ServerDropDown.Index);
                        return;
                    }
                });
        }

        #region Debug

        /// <summary>
        /// The three debug methods in this region forward straight to AppModel.Debug;
        /// ToggleAllCommandPause calls ToggleAllCommandsPause.
        /// </summary>
        [UIMethod]
        public void SetPauseForNextCommand()
        {
            AppModel.Debug.SetPauseForNextCommand();
        }

        [UIMethod]
        public void SetPauseAndErrorForNextCommand()
        {
            AppModel.Debug.SetPauseAndErrorForNextCommand();
        }

        [UIMethod]
        public void ToggleAllCommandPause()
        {
            AppModel.Debug.ToggleAllCommandsPause();
        }

        #endregion

        #region LogicError

        /// <summary>
        /// The text must parse as an Int32 and match a defined ErrorCode before it reaches
        /// SetNextLogicException; "abc" fails the parse and a number with no enum member fails the
        /// second check, and each failure shows a message box and returns.
        /// </summary>
        [UIMethod]
        public void ClientLogicCode(string text)
        {
            var errorCode = 0;

            if (!Int32.TryParse(text, out errorCode))
            {
                AppViewModel.Dialogs.OpenMessageBox("Введите цифру!", DialogResult.Ok, true);
                return;
            }
            if (!Enum.IsDefined(typeof(ErrorCode), errorCode))
            {
                AppViewModel.Dialogs.OpenMessageBox("Введите правильный код ошибки!", DialogResult.Ok, true);
                return;
            }
            var err = (ErrorCode)errorCode;
            AppModel.Debug.SetNextLogicException(err);
        }

        #endregion

        [UIMethod]
        public void ForceLogin()
        {
            // Closes this popup first, then opens the force-login popup through
            // AppViewModel.Alerts rather than Popups.
            Close(true);
            AppViewModel.Alerts.Open(PopupType.ForceLoginPopup, null);
        }

        [UIMethod]
        public void RateUs()
        {
            // Same order as ForceLogin: close this popup, then open the rating popup through the
            // alerts.
            Close(true);
            AppViewModel.Alerts.Open(PopupType.AppRatePopup, null);
        }

        [UIMethod]
        public void CallAllianceAchievementBonusReceived()
        {
            // The profile is edited inside a using block, so it is disposed once the notification
            // is raised; with no alliance achievements, BandOfBrothers is used as the type.
            using (var profile = AppModel.EditUserOrUseCurrent())
            {
                var lastAchivement = profile.Stats.AllianceAchievements.LastOrDefault();

                profile.Notifications.AllianceAchievementBonusReceived(lastAchivement == null
                    ? AllianceAchievementTypeId.BandOfBrothers
                    : lastAchivement.TypeId);
            }
        }

        [UIMethod]
        public void ShowConfirmationPopup()
        {
            // Opens the item confirmation popup with a fixed item id and a "Test" header, then
            // closes this popup.
            AppViewModel.Popups.Open(
                PopupType.UseItemConfirmationPopup,
                new UseItemConfirmationContext.State
                {
                    BlackMarketItemId = 10000,
                    Header = "Test"
                });
            Close(true);
        }

        [UIMethod]
        public void MakeUnityException()
        {
            // Writing index 10 of a one-element array throws IndexOutOfRangeException, which is
            // caught and passed to Log.Error.
            try
            {
                int[] a = { 1 };
                a[10] = 1;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        [UIMethod]
        public void MakeUnityUnhandledException()
        {
            // The same out-of-range write with no catch, so the exception leaves the method
            // unhandled.
            int[] a = { 1 };
            a[10] = 1;
        }

        [UIMethod]
        public void MakeUnityNullRefException()
        {
            // Calling ToUpper on a null string throws NullReferenceException.
            string a = null;
            a.ToUpper();
        }

        [UIMethod]
        public void MakeJavaException()
        {
            // Each of the three Java methods passes its own name to CallMethod with no arguments.
            CallMethod("MakeJavaException");
        }

        [UIMethod]
        public void MakeJavaNullRef()
        {
            CallMethod("MakeJavaNullRef");
        }

        [UIMethod]
        public void MakeJavaCrash()
        {
            CallMethod("MakeJavaCrash");
        }
    }
}
