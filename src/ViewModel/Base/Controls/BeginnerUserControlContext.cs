/*
 * Keeps a flag and a countdown for a user under novice protection. Initialize sets the flag, and
 * Subscribe turns on normalization refreshes only for protected users. Each refresh recomputes the
 * time left. Once it runs out, the flag is cleared and the refreshes stop.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
    public class BeginnerUserControlContext : RefreshableContext
    {
        public readonly BoolProperty IsBeginnerUser = new BoolProperty();

        public readonly StringProperty TimeToDisableDome = new StringProperty();
        
        public BeginnerUserControlContext()
        {
        }

        protected override void Initialize(UserReadContext user)
        {
            var isBeginner = user.Experience.IsUserUnderNoviceProtection();
            IsBeginnerUser.Set(isBeginner);
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (IsBeginnerUser)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (IsBeginnerUser)
            {
                // Time left is registration time plus SkilledUserDays, minus the normalized
                // current time.
                var remainingTime = user.Experience.RegistratinTime.AddDays(StaticData.Current.SkilledUserDays) - user.Normalization.Time;
                if (remainingTime > TimeSpan.Zero)
                {
                    // Seconds are dropped, so the text shows days, hours and minutes only.
                    TimeToDisableDome.Set(FormatHelper.GetDateTimeString(new TimeSpan(remainingTime.Days, remainingTime.Hours, remainingTime.Minutes, 0), DateFormatModes.Full));
                    return;
                }

                // When the protection has ended, the flag is cleared here and the refreshes are
                // then switched off below.
                IsBeginnerUser.Set(false);
            }

            Subscriber.DisableOnNormalized();
        }

        public void OnClickCallback()
        {
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-beginnerUserControl-description"), DialogResult.Ok);
        }
    }
}
