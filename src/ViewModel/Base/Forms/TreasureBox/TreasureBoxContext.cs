/*
 * Drives a treasure box form with two modes: choosing one of three balls to open a treasure, or
 * showing a gift discount offer. Each ball's click comes back to OnBallChooseHandler, which sends
 * an OpenTreasureBoxCmd and uses _openingBoxesInProgress with UpdateBoxesState to disable every
 * ball while the command runs. Refresh closes the form once neither a treasure nor a gift discount
 * exists, and when a discount is present it fills the offer, the rounded percent and the attempts
 * text. Once DiscountShow is true, further ball choices are refused. RefreshOnNormalized keeps the
 * offer countdown text current.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Bank;

namespace Assets.ViewModel.Base.Forms.TreasureBox
{
	public class TreasureBoxContext : FormContext<TreasureBoxContext>
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public readonly Collection<MagicBallContext> MagicBalls = new Collection<MagicBallContext>();

		public readonly StringProperty DiscountPercent = new StringProperty();
		public readonly BoolProperty DiscountShow = new BoolProperty();
		public readonly BoolProperty JustPlayedTheGame = new BoolProperty();

		public readonly AggressivePackContext SpecialOffer = new AggressivePackContext();
		public readonly StringProperty SpecialOfferTime = new StringProperty();
		public readonly StringProperty DiscountAttempts = new StringProperty();
		public readonly BoolProperty DiscountAttemptsShow = new BoolProperty();
		public readonly StringProperty BallsTitle = new StringProperty(Localizer.Instance.Localize("forms-treasureBox-containerBoxTitleChooseChest"));

		/// <summary>
		/// Initialize adds one to each id, so the balls get BallID 2, 3 and 4.
		/// </summary>
		private static readonly int[] BallIds = new [] { 1, 2, 3 };
		private bool _openingBoxesInProgress;
		private double _discountValue;

		protected override void Initialize(UserReadContext user)
		{
			this.TitleText.SetLocalizedValue("forms-wheelOfFortune-headerTitle");
			// Every ball's callback points at OnBallChooseHandler; UpdateBoxesState must come
			// after this, since it only touches balls already in the collection.
			MagicBalls.Set(
				BallIds.Select(i => new MagicBallContext.Params
				{
					BallID = i + 1,
					Callback = this.OnBallChooseHandler
				}));
			this.UpdateBoxesState();
		}

		protected override void OnEnabled()
		{
			// Cleared on each enable, so it is true only after a successful open during the
			// current showing.
			JustPlayedTheGame.Set(false);
		}

		protected override void Subscribe(UserReadContext user)
		{
			this.Subscriber.EnableOnNormalized(user);
			this.Subscriber.Enable(user.Quests.StatesChanged);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			if (user.GlobalEvents.GiftDiscount == null)
			{
				return;
			}
			var treasureTimer = GlobalEventsHelper.GetTreasureBoxOrGiftDiscountTime(user);
			// A missing or non-positive remaining time gives an empty string.
			var time = treasureTimer != null && treasureTimer.Value.TotalSeconds > 0 ? FormatHelper.GetDateTimeString(treasureTimer.Value, DateFormatModes.ThreeValues, false, false, false, false) : string.Empty;
			this.SpecialOfferTime.Set(time);
		}

		public static bool IsTreasureExists(UserReadContext user)
		{
			return user.GlobalEvents.Treasure != null || user.GlobalEvents.GiftDiscount != null;
		}

		protected override void Refresh(UserReadContext user)
		{
			if (!IsTreasureExists(user))
			{
				// Closes the form when neither a treasure nor a gift discount is active.
				this.OnCloseClick();
				return;
			}
			if (user.GlobalEvents.GiftDiscount != null)
			{
				this.InitTreasureBoxDiscount(user);
			}
		}

		private void InitTreasureBoxDiscount(UserReadContext user)
		{
			var giftDiscountState = user.GlobalEvents.GiftDiscount;
			if (giftDiscountState == null)
			{
				return;
			}
			var package = AppModel.Payments.GetDiscountPackByOs(giftDiscountState.DiscountItems);
			if (package == null)
			{
				return;
			}
			int attempts = 0;
			if (user.Quests.DiscountData != null && user.Quests.DiscountData.DiscountsLeftByPrototypeId != null)
			{
				// When the prototype id is absent, TryGetValue sets attempts back to 0.
				user.Quests.DiscountData.DiscountsLeftByPrototypeId.TryGetValue(giftDiscountState.PrototypeId, out attempts);
			}
			SpecialOffer.Set(user, UserRef.Make(user, user.GlobalEvents.GiftDiscount), false, null, package, true, true);
			// Example: AmountOld 10 and AmountNew 6.3 give 37, then 37/5 = 7.4 rounds to 7, so the
			// shown discount is 35.
			double realDiscount = Math.Round((package.AmountOld - package.AmountNew)/(package.AmountOld)*100);
			_discountValue = Math.Round(realDiscount/5)*5;
			// The percent is passed negated, so 35 becomes -35.
			DiscountPercent.Set(-_discountValue);

			// The attempts text appears only when more than one discount remains; with one or
			// none, no count is shown.
			DiscountAttemptsShow.Set(attempts > 1);
			if (attempts > 1)
			{
				DiscountAttempts.Set(Localizer.Instance.Localize("form-wheelOfFortune-discountAttempts", attempts));
			}
			// From here on, OnBallChooseHandler refuses every ball click.
			DiscountShow.Set(true);
			BallsTitle.Set(Localizer.Instance.Localize("forms-treasureBox-containerBoxTitleSale"));
		}

		private void OnBallChooseHandler(int ballId)
		{
			if (DiscountShow.Value)
			{
				Log.Warn("TreasureBox: Discount is showing already");
				return;
			}
			// Blocks a second click while an earlier OpenTreasureBoxCmd is still running.
			if (this._openingBoxesInProgress)
			{
				Log.Warn("TreasureBox: Cannot open box: another one is opening already");
				return;
			}
			int treasurePrototypeId;
			// Only the prototype id is copied out, so the read user is disposed before the command
			// is built.
			using (var user = AppModel.ReadUser())
			{
				var treasure = user.GlobalEvents.Treasure;
				if (treasure == null)
				{
					Log.Error("TreasureBox: Failed to open box - user.GlobalEvents.Treasure is null");
					return;
				}
				treasurePrototypeId = treasure.PrototypeId;
			}
			var cmd = new OpenTreasureBoxCmd(ballId, treasurePrototypeId);
			cmd
				.IfStarting(cmd_ =>
				{
					// IfStarting sets the flag and disables all balls, IfFinished clears it and
					// re-enables them, and only IfOk marks JustPlayedTheGame.
					this._openingBoxesInProgress = true;
					this.UpdateBoxesState();
				})
				.IfOk(cmd_ => this.JustPlayedTheGame.Set(true))
				.IfFinished(cmd_ =>
				{
					this._openingBoxesInProgress = false;
					this.UpdateBoxesState();
				})
				.Execute();
		}

		private void UpdateBoxesState()
		{
			foreach (var magicBall in this.MagicBalls)
			{
				// Every ball reads the one shared flag, so either all balls are openable or none
				// are.
				magicBall.UpdateOpenableState(!this._openingBoxesInProgress);
			}
		}
	}
}
