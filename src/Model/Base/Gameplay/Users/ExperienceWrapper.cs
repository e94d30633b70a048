/*
 * Adds the writing side to the read-only experience wrapper, storing experience and level in the
 * user's account data. AddPoints raises experience, counts how many level thresholds from static
 * level data are now reached, and grants the prize for those levels through the shop, returning
 * the shop's undo state. RemovePoints reverses this: it lowers experience, counts levels whose
 * thresholds are no longer met, and passes the undo state from the earlier AddPoints back to the
 * shop to take the prize away. Both report the change to the global events, and level changes
 * raise OnLevelChanged.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;

namespace Assets.Model.Base.Gameplay.Users
{
	public class ExperienceWrapper : ExperienceWrapperReadOnly
	{
		public ExperienceWrapper(User user, UserWrapper wrapper)
			: base(user, wrapper)
		{
		}

		#region Property Uer Info

		public new int? OldLevel
		{
			get { return base.OldLevel; }
			set { base.OldLevel = value; }
		}

		public new long Experience
		{
			get { return AccountData.Experience; }
			set { AccountData.Experience = value; }
		}

		#endregion

		public void AddPointsForObject(SceneObject sceneObject)
		{
			int points = GetPoints(sceneObject, false);
			AddPoints(points, true);
		}

		/// <summary>
		/// Returns null when the amount is negative or no level is gained; otherwise it returns the
		/// undo state from granting the level prize.
		/// </summary>
		public RewardUndoState AddPoints(long amount, bool addToTournament = true)
		{
			if (amount < 0)
			{
				Log.WarnFormat("Negative experience points amount to add");
				return null;
			}
			Experience += amount;
			if (addToTournament)
			{
				User.GlobalEvents.ExperienceGained(amount);
			}
			int levelUp = 0;
			int levelsCount = StaticData.Current.UserLevelData.PointsForLevel.Length;
			// PointsForLevel[i - 1] is the threshold for level i, and the loop stops at the first
			// unmet one. Example: level 3, thresholds [0,100,250,500,900], experience 600: i=4
			// checks 500 (met, levelUp 1), i=5 checks 900 (not met), so the user goes to level 4.
			for (int i = Level + 1; i <= levelsCount; i++)
			{
				if (StaticData.Current.UserLevelData.PointsForLevel[i - 1] <= Experience)
					levelUp++;
				else break;
			}

			RewardUndoState undoState = null;

			if (levelUp > 0)
			{
				undoState = LevelUp(levelUp);
			}
			OnChanged.Enqueue();

			return undoState;
		}

		public void RemovePoints(RewardUndoState rewardState, long amount)
		{
			if (amount < 0)
			{
				Log.WarnFormat("Negative experience points amount to add");
				return;
			}
			Experience -= amount;
			User.GlobalEvents.ExperienceGained(-amount);

			int levelDown = 0;
			// Walks down from the current level while its threshold exceeds the new experience.
			// Example: level 4, thresholds [0,100,250,500], experience 450: i=4 checks 500 (lost,
			// levelDown 1), i=3 checks 250 (kept), so the user drops to level 3.
			for (int i = Level; i > 0; i--)
			{
				if (StaticData.Current.UserLevelData.PointsForLevel[i - 1] > Experience)
					levelDown++;
				else break;
			}

			if (levelDown > 0)
			{
				DownLevel(rewardState, levelDown);
			}
		}

		private RewardUndoState LevelUp(int numberOfLevels)
		{
			OldLevel = AccountData.Level;
			AccountData.Level += numberOfLevels;
			// The prize range covers only the newly reached levels, from one above the old level
			// up to the new one.
			var prize = StaticData.Current.UserLevelData.GetPrize(OldLevel.Value + 1, AccountData.Level);
			var undoState = User.Shop.GivePrize(prize);
			undoState.LevelUp = true;
			AppModel.UserNotes.UpdateLevel(AppModel.UserId, AccountData.Level);

			OnLevelChanged.Enqueue();
			return undoState;
		}

		private void DownLevel(RewardUndoState rewardState, int numberOfLevels)
		{
			int oldLevel = AccountData.Level;
			AccountData.Level -= numberOfLevels;
			OldLevel = null;
			// Mirrors the range used by LevelUp: the levels just lost, from one above the new
			// level up to the old one.
			var prize = StaticData.Current.UserLevelData.GetPrize(AccountData.Level + 1, oldLevel);
			if (rewardState != null)
			{
				User.Shop.UndoGivePrize(rewardState, prize);
			}
			else
			{
				Log.Error("ExperienceWrapper.DownLevel() can't UndoGivePrize rewardState is null");
			}

			AppModel.UserNotes.UpdateLevel(AppModel.UserId, AccountData.Level);
			OnLevelChanged.Enqueue();
		}
	}
}
