/*
 * Sends ViberOnActiveUserCmd to report Viber activity, at most once per 600 seconds. The request
 * time is static, so every instance shares the same period. Refresh turns on normalized refreshes
 * only while Viber is connected, and RefreshOnNormalized sends the command once the period has
 * passed.
 */
using System;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common.SocialInteraction.Viber.Commands;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;

namespace Assets.ViewModel.Base.Controls
{
    public class ViberActiveUserContext : RefreshableContext
    {

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private const int RequestPeriodInSeconds = 600;

        private static DateTime? _lastRequestTime;

        protected override void Initialize(UserReadContext user)
        {
            // Backdated by one full period, so the first normalized refresh sends the request at
            // once.
            if (!_lastRequestTime.HasValue)
                _lastRequestTime = DateTime.UtcNow.AddSeconds(-RequestPeriodInSeconds);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(AppViewModel.Viber.LoggedInEvent);
        }

		protected override void Refresh(UserReadContext user)
		{
            // While Viber is unavailable, the normalized-refresh setting stays as it was.
            if (!AppViewModel.Viber.IsAvailable)
                return;

			if (AppViewModel.Viber.IsConnected)
				Subscriber.EnableOnNormalized();
			else
				Subscriber.DisableOnNormalized();
		}

        protected override void RefreshOnNormalized(UserReadContext user)
		{
		    // For example, if the last request was at 12:00:00 and it is now 12:04:00, the
		    // remaining time is 360 s and nothing is sent.
		    var time = _lastRequestTime.Value.AddSeconds(RequestPeriodInSeconds) - DateTime.UtcNow;
		    var sectorTimeout = time.TotalSeconds;
            
            if (sectorTimeout <= 0)
            {
                var cmd = new ViberOnActiveUserCmd();
                cmd.IfOk((_) =>
                    {
                        Log.Info("ViberOnActiveUserCmd.Succesfull");
                    })
                    .IfError((_) =>
                    {
                        Log.WarnFormat("ViberOnActiveUserCmd.Request with UserId {0} failed",
                            AppModel.Social.Viber.ViberUserId);
                    })
                    .Execute();

                // Set right after Execute is called, separate from the result callbacks, so a
                // failed request also waits a full period.
                _lastRequestTime = DateTime.UtcNow;
            }
        }
    }
}
