/*
 * Forwards the sector context's MoveToSlotRequested slot ids to SectorView.InitMovingToTarget
 * while this component is enabled. If the sector view has no context in Awake, subscribing waits
 * for ContextSet. The _contextSet flag removes that ContextSet handler once, and _subscribed keeps
 * OnEnable from adding the move handler twice.
 */
using System;

using Assets.ViewModel.Nords.Controls.MainScene.Sector;
using Assets.Views.Nords.Controls.MainScene.Sector;

namespace Assets.Views.Nords.Controls.Wizard
{
	public class NordsSectorMoveSimpleClient : UnityEngine.MonoBehaviour
	{
		public NordsSectorView SectorView;

		private bool _contextSet;
		private bool _subscribed;

		protected void Awake()
		{
			if (SectorView == null)
				throw new InvalidOperationException("WizardStepSectorMoveClient. SectorView required!");

			if (SectorView.Context == null)
				SectorView.ContextSet += Subscribe;
			else
				Subscribe();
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
			if (SectorView.Context == null)
				return;

			if (!_contextSet)
			{
				_contextSet = true;
				SectorView.ContextSet -= Subscribe;
			}

			if (!_subscribed)
			{
				_subscribed = true;
				NordsSectorContext context = ((NordsSectorContext)SectorView.Context);

				context.MoveToSlotRequested += HandleMovingFromContext;
			}
		}

		private void Unsubscribe()
		{
			// Cleared even without a context, so the next Subscribe adds the handler again.
			_subscribed = false;
			if (SectorView.Context == null) return;
			NordsSectorContext context = ((NordsSectorContext)SectorView.Context);

			context.MoveToSlotRequested -= HandleMovingFromContext;
		}

		private void HandleMovingFromContext(int slotId)
		{
			SectorView.InitMovingToTarget(slotId);
		}
	}
}
