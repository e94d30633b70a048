/*
 * Decides whether a battle report opens automatically as an animated battle, returning true when
 * the report counts as handled. The opponent id is taken from whichever side of the result the
 * user is not on. Only opponents 2 and 3, with a result that BattleResultHelper says can be shown,
 * open the battle. The battle's callback marks the report read.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.AbTests;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.MainScene;

namespace Assets.ViewModel.Nords.Controls.MainScene
{
	public class NordsAutoReportOpeningContext : AutoReportOpeningContext
	{
		private const int MaxLocationIdForABTest = 5;

		protected override bool TryShowBattle(UserReadContext user, Message report)
		{
			var result = report.Body.BattleResult;
			var attackerIsUser = result.AttackerUserId == user.Id;
			var opponentId = attackerIsUser ? result.DefenderUserId : result.AttackerUserId;

			var isCommandCenter = opponentId == 2;
			var isBunker = opponentId == 3;

			// For users in the ShowAnimatedBattleAlways group, an opponent id outside 0..5 returns
			// true without opening any battle.
			if (AppModel.AbTest.IsUserInGroup(AbTestGroupId.ShowAnimatedBattleAlways))
				if (opponentId > MaxLocationIdForABTest || opponentId < 0)
					return true;

			if ((!isCommandCenter && !isBunker) || !BattleResultHelper.BattleCanBeShown(result))
				return false;

			AppViewModel.MainScene.OpenBattle(report.Header.Id,
				() =>
				{
					// The edit session is disposed by the using block after the message is marked
					// read.
					using (var editUser = AppModel.EditUser())
						editUser.Messages.MarkMessageAsRead(report.Header.Id);
				});
			return true;
		}
	}
}
