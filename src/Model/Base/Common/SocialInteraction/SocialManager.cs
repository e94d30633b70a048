/*
 * Holds one manager per social platform and fans calls out to them. Init starts each platform,
 * ReportRaitings sends leaderboard scores to both Game Center and Google Play on the main thread,
 * and Clear resets per-user state. Scores are keyed by the int value of Boadrs, which is also the
 * key the platform managers use to find the leaderboard.
 */
#region using

using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.SocialInteraction.Facebook;
using Assets.Model.Base.Common.SocialInteraction.Viber;

#endregion

namespace Assets.Model.Base.Common.SocialInteraction
{
    public class SocialManager
    {
        /// <summary>
        /// The numeric values are the dictionary keys in score reports, so changing them changes
        /// which leaderboard receives a score.
        /// </summary>
        public enum Boadrs
        {
            Attack = 0,
            Defence = 1,
            Robbery = 2,
            RaidLocation = 3,
            Experience = 4,
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public readonly GameCenterManager GameCenter = new GameCenterManager();
        public readonly GooglePlayManager GooglePlay = new GooglePlayManager();
        public readonly FacebookManager Facebook = new FacebookManager();
        public readonly WeiboManager Weibo = new WeiboManager();
        public readonly ViberManager Viber = new ViberManager();

        public void Init()
        {
            GooglePlay.Init();
            Facebook.Init();
            Facebook.ActivateApp();
            Weibo.Init();
            Viber.Init();
        }

        public void ReportRaiting(Boadrs board, long score)
        {
            ReportRaitings(new Dictionary<int, long>
            {
                { (int) board, score }
            });
        }

        public void ReportRaitings(Dictionary<int, long> scores)
        {
            if (scores == null || scores.Count == 0)
                return;

            // The report is skipped only when every score is zero. A single non-zero entry sends
            // all of them: {Attack:0, Defence:5} reports both boards, with Attack at 0.
            bool hasZeroScores = true;
            foreach (var row in scores)
            {
                if (row.Value == 0)
                    continue;
                hasZeroScores = false;
                break;
            }
            if (hasZeroScores)
                return;

            AppModel.MainThread.DispatchOrEnqueue("SocialManager_ReportBoardsStatistic", () =>
            {
                foreach (var row in scores)
                    Log.InfoFormat("Report raiting: [Board={0}] [Score={1}]", row.Key.ToString(), row.Value);

                GameCenter.ReportScore(scores);
                GooglePlay.ReportScore(scores);
            });
        }

        public void Clear()
        {
            GameCenter.Clear();
            GooglePlay.Clear();
            Facebook.Clear();
            Viber.Clear();
        }
    }
}
