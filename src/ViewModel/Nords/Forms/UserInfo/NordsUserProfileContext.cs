/*
 * Profile tab for the Nords user info form. It fills defence, rating and resource values from the
 * user read context and global ratings. It also opens the skin, avatar and rename screens.
 * Resource strings are set before the base dynamic data refresh.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.UserInfo;
using AppModel = Assets.Model.Base.AppModel;
using AppViewModel = Assets.ViewModel.Base.AppViewModel;
namespace Assets.ViewModel.Nords.Forms.UserInfo
{
	public class NordsUserProfileContext : UserProfileContext
	{
		public readonly StringProperty MoneyValue = new StringProperty();

		public readonly StringProperty TitaniteValue = new StringProperty();

		public readonly StringProperty UraniumValue = new StringProperty();

		protected override void SetTotalUnitsCount(long troopsCapacity)
		{
			TotalUnitsCount.Set(troopsCapacity);
		}

		protected override void SetSectorDefenceBonus(UserReadContext user)
		{
			// Passing null asks the sector for its defence value without a slot-kind filter.
			SectorDefenceBonus.Set(user.Sector.GetSectorDefence(null));
		}

		protected override int GetDecorDef(UserReadContext user)
		{
			return user.Sector.GetSectorDefence(SlotKindId.Robots);
		}

		protected override int GetRobotsDef(UserReadContext user)
		{
			return user.Sector.GetSectorDefence(SlotKindId.Decor);
		}

		/// <summary>
		/// Uses all-time ratings for the current user; when none exist, every rating shows 0.
		/// </summary>
		protected override void SetRatings()
		{
			UserRatings ratings = AppModel.Ratings[AppModel.UserId, RatingPeriod.AllTime];
			AttackRating.Set(ratings != null ? ratings.AttackerRating.Points : 0);
			DefenceRating.Set(ratings != null ? ratings.DefenderRating.Points : 0);
			RobberyRating.Set(ratings != null ? ratings.RobberRating.Points : 0);
			RaidRating.Set(ratings != null ? ratings.RaidsRating.Points : 0);
		}

		protected override void SetDynamicData(UserReadContext user)
		{
			// Raw resource amounts are cast to int before display.
			MoneyValue.Set((int)user.Resources.Raw.Money);
			TitaniteValue.Set((int)user.Resources.Raw.Titanite);
			UraniumValue.Set((int)user.Resources.Raw.Uranium);
			base.SetDynamicData(user);
		}

		public void OnChangeSkinClick()
		{
			// Skin changes are only offered when the app is active and the profile shown belongs
			// to the current user.
			if (AppModel.IsActive && UserNote.Id == AppModel.UserId)
			{
				AppViewModel.Forms.Open(FormType.ChooseCharacterForm, null);
			}
		}

		/// <summary>
		/// Falls back to the character form when static data has no avatar list.
		/// </summary>
		public override void OnSelectAvatar()
		{
			if (StaticData.Current.AvatarInfosData != null)
			{
				AppViewModel.Popups.Open(PopupType.SelectAvatarPopup, null);
			}
			else
			{
				AppViewModel.Forms.Open(FormType.ChooseCharacterForm, null);
			}
		}

		public void ChangeName()
		{
			AppViewModel.Popups.Open(PopupType.ChangeNamePopup, null);
		}
	}
}
