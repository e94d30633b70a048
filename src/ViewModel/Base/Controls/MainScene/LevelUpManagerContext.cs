/*
 * Reacts to the user's level changes and to scene loads while a main scene is active. It reports
 * the level for advertising and logs level ups to tracking. On a level up it shows the level-up
 * popup, whose callback may open the first-deposit pack at level 10 or a Google Play sign-in alert
 * at level 3. It also enables and logs in to Game Center from level 3 upward.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.AggressivePackItems;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.MainScene
{
	public class LevelUpManagerContext : RefreshableContext
	{
		private const int AggressivePackAppearanceLevel = 10;
		private const int GooglePlayAppearanceLevel = 3;

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Experience.OnLevelChanged);
			// Scene loads mark the context dirty, so a level reached outside a main scene is
			// processed once a main scene loads.
			AppViewModel.OnSceneLoaded += OnLoad;
		}

		protected override void OnDisabled()
		{
			base.OnDisabled();
			AppViewModel.OnSceneLoaded -= OnLoad;
		}

		private void OnLoad()
		{
			MarkAsDirty();
		}

		protected override void Refresh(UserReadContext user)
		{
			if (AppViewModel.CurrentScene != SceneId.Main && AppViewModel.CurrentScene != SceneId.MainSync)
				return;
			AppModel.Advertising.TryReportReachesLevel(user.Experience.Level);
			// Level ups are logged here before TryShowLevelUpPopup copies the level into OldLevel.
			if ((user.Experience.OldLevel != null) && (user.Experience.Level > user.Experience.OldLevel))
			{
				AppModel.Social.Facebook.TrackingManager.LogLevelAchieved(user.Experience.Level, user.RawSocialData.SocialId);
			}
			TryShowLevelUpPopup(user);
			TryLoginToGameCenter(user);
		}

		private void TryLoginToGameCenter(UserReadContext user)
		{
			// Game Center is gated by the same level constant as the Google Play alert.
			if (user.Experience.Level < GooglePlayAppearanceLevel)
				return;
			AppModel.Social.GameCenter.IsAvaliable = true;
			if (!AppModel.Social.GameCenter.IsAuthenticated)
				AppModel.Social.GameCenter.Login();
		}

		private static void TryShowLevelUpPopup(UserReadContext user)
		{
			var oldLevel = user.Experience.OldLevel;
			var newLevel = user.Experience.Level;
			// Nothing happens when the old level is unknown or the level did not rise.
			if (oldLevel == null || !(newLevel > oldLevel.Value))
				return;

			// PointsForLevel is indexed by level minus one. For a new level of 5, the popup shows
			// PointsForLevel[4] - PointsForLevel[3]. For level 1, the lower bound is 0.
			var newLevelPoints = StaticData.Current.UserLevelData.PointsForLevel[newLevel - 1];
			var oldLevelPoints = newLevel <= 1 ? 0 : StaticData.Current.UserLevelData.PointsForLevel[newLevel - 2];
			AppViewModel.Alerts.Open(PopupType.LevelUpPopup, new LevelUpContext.State
			{
				OldLevel = oldLevel.Value,
				NewLevel = newLevel,
				Experience = newLevelPoints - oldLevelPoints,
				Callback = () =>
				{
					// The pack form takes priority; the Google Play alert is only tried when the
					// pack is not opened.
					if (TryOpenAggressivePackForm())
						return;
					TryShowGooglePlusAlert();
				},
			});
			using (var editUser = AppModel.EditUser())
				editUser.Experience.OldLevel = user.Experience.Level;
		}

		private static bool TryOpenAggressivePackForm()
		{
			if (!AppModel.Settings.Features.AggressivePacks.Enabled)
			{
				return false;
			}
			using (var user = AppModel.ReadUser())
			{
				// Only the exact level 10 qualifies, so the pack is offered on reaching that level
				// and not at later level ups.
				if (user.Experience.Level != AggressivePackAppearanceLevel)
				{
					return false;
				}
				var firstDepositState = user.Quests.GetFirstDepositState();
				if (firstDepositState == null)
				{
					return false;
				}
			}
			AppViewModel.Forms.Open(FormType.AggressivePackItemsForm, new AggressivePackFormContext.State());
			return true;
		}

		private static bool TryShowGooglePlusAlert()
		{
			if (!AppModel.Social.GooglePlay.IsSupported || AppModel.Social.GooglePlay.IsAuthenticated)
				return false;

			using (var user = AppModel.ReadUser())
			{
				// Only the exact level 3 qualifies, and only when Google Play is supported and not
				// yet signed in.
				if (user.Experience.Level != GooglePlayAppearanceLevel)
					return false;
			}
            
			AppViewModel.Alerts.Open(PopupType.GooglePlayPopup, null);
			return true;
		}
	}
}
