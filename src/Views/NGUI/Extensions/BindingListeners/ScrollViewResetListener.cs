/*
 * Resets a ScrollView, found among parents when unassigned, whenever a watched source changes,
 * either at once or on the next frame. Layout events are followed only when ResetByLayout is set,
 * and SubscribeMode chooses which widget events trigger the reset.
 */
using UnityEngine;
using Assets.Views.NGUI.Extensions.UI;

namespace Assets.Views.NGUI.Extensions.BindingListeners
{
	public class ScrollViewResetListener : BaseBindingListener
	{
		[SerializeField] public ScrollView ScrollView;
		[SerializeField] public bool ResetByLayout = false;
		[SerializeField] public bool ResetInstantly = false;
		[SerializeField] public bool ResetOnceAfterOnEnable = false;
		[SerializeField] public WidgetReactions SubscribeMode = WidgetReactions.OnSizeChanged; //which widget events are subscribed

		private bool _resetDone = false;

		public enum WidgetReactions
		{
			OnPositionChanged,
			OnSizeChanged,
			Both
		}

		protected override void OnDisabled()
		{
			_resetDone = false;
			base.OnDisabled();
		}

		protected override void OnStart()
		{
			// OnStart is called only when Start found at least one enabled source; otherwise the
			// ScrollView stays unassigned and OnChange does nothing.
			if (!ScrollView)
				ScrollView = GetComponentInParent<ScrollView>();
		}

		protected override void OnChange()
		{
			// With ResetOnceAfterOnEnable only the first change after each enable resets;
			// OnDisabled clears _resetDone.
			if (ResetOnceAfterOnEnable && _resetDone)
				return;

			if (!ScrollView)
				return;

			if (ResetInstantly)
				ScrollView.ResetPosition();
			else
				ScrollView.ResetOnNextFrame();

			_resetDone = true;
		}

		protected override bool EnableLayoutProcessing {
			get {
				return ResetByLayout;
			}
		}

		protected override void SubscribeWidget()
		{
			if(!Widget)
				return;

			switch (SubscribeMode)
			{
				case WidgetReactions.OnPositionChanged:
					Widget.OnPositionChanged += OnChange;
					break;
				case WidgetReactions.OnSizeChanged:
					Widget.OnSizeChanged += OnChange;
					break;
				case WidgetReactions.Both:
					base.SubscribeWidget();
					break;
			}
		}

		protected override void UnsubscribeWidget()
		{
			if (!Widget)
				return;

			switch (SubscribeMode)
			{
				case WidgetReactions.OnPositionChanged:
					Widget.OnPositionChanged -= OnChange;
					break;
				case WidgetReactions.OnSizeChanged:
					Widget.OnSizeChanged -= OnChange;
					break;
				case WidgetReactions.Both:
					// Both defers to the base, which also skips removal until _widgetSubscribed
					// has been set in Start.
					base.UnsubscribeWidget();
					break;
			}
		}
	}
}
