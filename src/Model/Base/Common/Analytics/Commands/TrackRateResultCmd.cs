/*
 * Server command that sends a rating choice to TrackApplicationRate. It captures AppModel.UserId
 * when it is constructed, and OnOk does nothing with the reply.
 */
using Assets.Model.Base.Common.Analytics.Data;
using Assets.Model.Base.Gameplay;
using Json;
using Assets.Model.Base.Network;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Common.Analytics.Commands
{
    public class TrackRateResultCmd : GameCmdNoResult<TrackRateResultCmd.Input>
    {
        public TrackRateResultCmd(RateType type, int mark, bool isGood)
        {
            const string cmd = "TrackApplicationRate";
            var input = new Input
            {
                Action = type,
                Mark = mark,
                UserId = AppModel.UserId,
                IsGood = isGood
            };

            Init(cmd, input);
        }

        protected override void OnOk()
        {
        }

		/// <summary>
		/// Fields are serialized under the one-letter keys given by JsonAttribute.
		/// </summary>
		public class Input {
			[JsonAttribute("i")] public long UserId;
			[JsonAttribute("g")] public bool IsGood;
			[JsonAttribute("a")] public RateType Action;
			[JsonAttribute("m")] public int Mark;
		}
    }
}
