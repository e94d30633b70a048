/*
 * Forwards the sector context's move-to-slot requests to the sector view's moving logic.
 * Subscribing needs the context, so if it is missing at Awake the component waits for the view's
 * ContextSet event. The two flags keep the ContextSet handler and the request handler from being
 * attached twice across Awake and OnEnable.
 */
using System;
using Assets.Views.Nords.Controls.MainScene.Sector;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Clients
{
	public class SectorMoveSimpleClient : MonoBehaviour
	{
		public NordsSectorView SectorView;

		private bool _contextSet = false;
		private bool _subscribed = false;

		protected void Awake()
		{
			if (SectorView == null) {
				throw new System.InvalidOperationException("WizardStepSectorMoveClient. SectorView required!");
			}

			if (SectorView.Context == null) {
				SectorView.ContextSet += this.Subscribe;
			} else {
				Subscribe();
			}
		}

		protected void OnEnable()
		{
			Subscribe();
		}

		protected void OnDisable()
		{
			Unsubscribe();
		}

		private void Subscribe()
		{
			if (SectorView.Context == null) {
				return;
			}

			if (!this._contextSet) {
				this._contextSet = true;
				SectorView.ContextSet -= Subscribe;
			}

			if (!_subscribed) {
				_subscribed = true;
				SectorView.Context.MoveToSlotRequested += this.HandleMovingFromContext;
			}
		}

		private void Unsubscribe()
		{
			// The flag is reset even when the context is null, so the next Subscribe attaches the
			// handler again.
			this._subscribed = false;

			if (SectorView.Context == null) {
				return;
			}
			SectorView.Context.MoveToSlotRequested -= this.HandleMovingFromContext;
		}

		private void HandleMovingFromContext(int slotId)
		{
			SectorView.InitMovingToTarget(slotId);
		}
	}
}
