/*
 * Shows the Bluelight reward popup on the main scene when a Bluelight state holds obtained
 * bonuses, and watches that state until it ends. Refresh picks the first rewarded state, keeps a
 * reference to it and enables the normalized refresh. _readyToShowNext keeps one popup open at a
 * time; it is re-armed by the popup's close callback or, after an accepted popup, once the forms
 * chain closes.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Bluelight.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
	public class MainSceneBluelightContext : RefreshableContext
	{
		private UserRef<BluelightState> _bluelightStateRef;

		/// <summary>
		/// Gate for opening the popup: false while a popup is open or while its follow-up forms
		/// chain is still open.
		/// </summary>
		private bool _readyToShowNext = true;

		public MainSceneBluelightContext()
			: base()
		{
		}

		protected override void Subscribe(UserReadContext user)
		{
			base.Subscriber.Enable(user.BlackMarket.ItemsChanged);
			base.Subscriber.Enable(user.Effect.OnEffectsChanged);
			base.Subscriber.Enable(user.Bluelight.OnChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			BluelightState bluelightStateWithReward = this.GetBluelightStateWithReward(user);
			if (bluelightStateWithReward == null)
			{
				return;
			}
			this.Subscriber.EnableOnNormalized(user);
			this._bluelightStateRef = UserRef.Make<BluelightState>(user, bluelightStateWithReward);
			if (!this._readyToShowNext)
			{
				return;
			}
			this._readyToShowNext = false;
			AppViewModel.Popups.Open(PopupType.BlueLightPopup, new BlueLightPopupContext.State
			{
				CloseCallback = delegate(bool result)
				{
					// A declined popup re-arms the gate at once and marks the context dirty, so a
					// later Refresh that still finds a rewarded state can show it again. An
					// accepted popup instead waits for the forms chain through
					// ResetBluelightInternalState.
					if (!result)
					{
						this._readyToShowNext = true;
						this.MarkAsDirty();
					}
					else
					{
						AppViewModel.Forms.FormsChainOpened.OnChange += this.ResetBluelightInternalState;
					}
				}
			});
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			if (this._bluelightStateRef.IsNull)
			{
				return;
			}
			BluelightState bluelightState = this._bluelightStateRef.Get(user);
			// The reference is dropped and the normalized refresh stopped once the end time is not
			// after the normalization time, or the state is Closed.
			if ((bluelightState.EndTime - user.Normalization.Time).TotalSeconds <= 0.0 || bluelightState.StateId == BluelightStateId.Closed)
			{
				this._bluelightStateRef.Reset();
				this.Subscriber.DisableOnNormalized();
			}
		}

		private BluelightState GetBluelightStateWithReward(UserReadContext user)
		{
			return (from s in user.Bluelight.States
				where s.ObtainedBonusIds != null && s.ObtainedBonusIds.Count > 0
				select s).FirstOrDefault<BluelightState>();
		}

		private void ResetBluelightInternalState()
		{
			// Runs on every FormsChainOpened change but acts only once the chain is closed, then
			// unsubscribes itself so it re-arms once per accepted popup.
			if (AppViewModel.Forms.FormsChainOpened)
			{
				return;
			}
			this._readyToShowNext = true;
			AppViewModel.Forms.FormsChainOpened.OnChange -= this.ResetBluelightInternalState;
			this.MarkAsDirty();
		}
	}
}
