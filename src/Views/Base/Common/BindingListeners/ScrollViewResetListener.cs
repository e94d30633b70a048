/*
 * Resets a ScrollView, assigned or found in the parents at Start, whenever a watched source
 * changes, either at once or on the next frame. Layout changes are watched only with
 * ResetByLayout, and widget events follow SubscribeMode. With ResetOnceAfterOnEnable it resets
 * only once until the component is disabled again.
 */
using Assets.Views.Base.Common.UI;
using UnityEngine;

namespace Assets.Views.Base.Common.BindingListeners
{
	public class ScrollViewResetListener : BaseBindingListener
	{
		public ScrollView ScrollView;
		public bool ResetByLayout;
        public bool ResetInstantly;
        public bool ResetOnceAfterOnEnable;

        /// <summary>
        /// Chooses which widget events trigger a reset.
        /// </summary>
        public WidgetReactions SubscribeMode = WidgetReactions.OnSizeChanged;

        private bool _resetDone;

        public enum WidgetReactions
        {
            OnPositionChanged,
            OnSizeChanged,
            Both,
        }

        protected override void OnDisabled()
        {
            // Clearing the flag lets the next enable reset again.
            this._resetDone = false;
            base.OnDisabled();
        }

        protected override void OnStart()
		{
			if (!this.ScrollView)
			{
				this.ScrollView = GetComponentInParent<ScrollView>();
			}
		}

		protected override void OnChange()
		{
            // After the first reset since enable, later changes are ignored in this mode.
            if (this.ResetOnceAfterOnEnable && this._resetDone)
            {
                return;
            }

            if (!this.ScrollView)
			{
				return;
			}

		    if (this.ResetInstantly)
		    {
		        this.ScrollView.UpdatePosition();
		    }
		    else
		    {
		        this.ScrollView.ResetOnNextFrame();
		    }
            this._resetDone = true;
		}

        protected override bool EnableLayoutProcessing
        {
            get { return this.ResetByLayout; }
        }

        /// <summary>
        /// Adds only the events chosen by SubscribeMode; Both defers to the base, which adds both.
        /// </summary>
        protected override void SubscribeWidget()
        {
            if (!this.Widget)
            {
                return;
            }

            switch (this.SubscribeMode)
            {
                case WidgetReactions.Both:
                    base.SubscribeWidget();
                    break;
                case WidgetReactions.OnPositionChanged:
                    this.Widget.OnPositionChanged += this.OnChange;
                    break;
                case WidgetReactions.OnSizeChanged:
                    this.Widget.OnSizeChanged += this.OnChange;
                    break;
            }
        }

        /// <summary>
        /// Mirrors SubscribeWidget so the same handlers are removed.
        /// </summary>
        protected override void UnsubscribeWidget()
        {
            if (!this.Widget)
            {
                return;
            }

            switch (this.SubscribeMode)
            {
                case WidgetReactions.Both:
                    base.UnsubscribeWidget();
                    break;
                case WidgetReactions.OnPositionChanged:
                    this.Widget.OnPositionChanged -= this.OnChange;
                    break;
                case WidgetReactions.OnSizeChanged:
                    this.Widget.OnSizeChanged -= this.OnChange;
                    break;
            }
        }
	}
}
