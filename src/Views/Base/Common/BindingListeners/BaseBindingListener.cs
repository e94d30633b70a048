/*
 * Base for components that run OnChange whenever another component reports an update: a binding
 * finishing its value, a UILocalize localizing, a layout repositioning, or a widget changing size
 * or position. Start picks and subscribes the sources, then calls OnStart and OnChange once if an
 * enabled source exists. Widget events are added again on each enable and removed on disable.
 * Subclasses turn sources off through the Enable*Processing properties and implement OnChange.
 */
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Layouts;
using UnityEngine;

namespace Assets.Views.Base.Common.BindingListeners
{
    public abstract class BaseBindingListener : MonoBehaviour
    {
        public NguiBaseBinding Binding;
        public UILocalize Localizer;
        public BaseLayout Layout;
        public UIRect Widget;
        public bool RaiseOnEnable;

        /// <summary>
        /// False until Start has run, so the first OnEnable, which Unity calls before Start, does
        /// not add widget handlers twice.
        /// </summary>
        private bool _widgetSubscribed;

        protected virtual bool EnableBindingProcessing
        {
            get { return true; }
        }

		protected virtual bool EnableLocalizerProcessing
		{
			get { return true; }
		}

        protected virtual bool EnableLayoutProcessing
        {
            get { return true; }
        }

        protected virtual bool EnableWidgetProcessing
        {
            get { return true; }
        }

        protected void Start()
        {
            var isAnyAttachedAvailable = true;

            if (this.EnableBindingProcessing)
            {
                // Automatic lookup happens only when no source is assigned in the Inspector, and
                // stops at the first component found in the order binding, localizer, layout,
                // widget.
                if (!this.Binding && !this.Layout && !this.Localizer && !this.Widget)
                {
                    this.Binding = GetComponent<NguiBaseBinding>();
                }
                if (this.Binding)
                {
                    this.Binding.OnBindingValueProcessed += this.OnChange;
                    isAnyAttachedAvailable = false;
                }
            }

            if (this.EnableLocalizerProcessing)
            {
				if (!this.Binding && !this.Layout && !this.Localizer && !this.Widget && isAnyAttachedAvailable)
                {
					this.Localizer = GetComponent<UILocalize>();
                    // The flag is cleared only when a UILocalize is found, so layout and widget
                    // are still looked up otherwise.
                    isAnyAttachedAvailable = !this.Localizer;
                }
                if (this.Localizer)
                {
					this.Localizer.OnLocalized += this.OnChange;
                }
            }

            if (this.EnableLayoutProcessing)
            {
                if (!this.Binding && !this.Layout && !this.Localizer && !this.Widget && isAnyAttachedAvailable)
                {
                    this.Layout = GetComponent<BaseLayout>();
                    isAnyAttachedAvailable = !this.Layout;
                }
                if (this.Layout)
                {
                    this.Layout.OnRepostion += this.OnChange;
                }
            }

            if (this.EnableWidgetProcessing)
            {
                if (!this.Binding && !this.Layout && !this.Localizer && !this.Widget && isAnyAttachedAvailable)
                {
					this.Widget = GetComponent<UIWidget>();
                }

                this.SubscribeWidget();
            }

            this._widgetSubscribed = this.EnableWidgetProcessing;

		    // With binding processing on and a binding present, the first OnChange always runs;
		    // otherwise it runs only if an enabled localizer, layout or widget is assigned.
		    if(!this.EnableBindingProcessing || this.Binding == null)
		    {
		        if (this.EnableLocalizerProcessing && this.Localizer != null || this.EnableLayoutProcessing && this.Layout != null || this.EnableWidgetProcessing && this.Widget != null)
		        {
		            this.OnStart();
		            this.OnChange();		            
		        }
		    }
            else
		    {
		        this.OnStart();
		        this.OnChange();
		    }

		}

        protected void OnEnable()
        {
            if (this._widgetSubscribed)
            {
                this.SubscribeWidget();
            }

            // On the first enable this runs before Start, and so before OnStart.
            if (this.RaiseOnEnable)
            {
                this.OnChange();
            }
        }

		protected void OnDisable()
		{
		    this.OnDisabled();
		}

        /// <summary>
        /// Overrides should call this base so widget handlers are removed.
        /// </summary>
        protected virtual void OnDisabled()
        {
            this.UnsubscribeWidget();
        }

        protected virtual void SubscribeWidget()
        {
            if (!this.Widget)
            {
                return;
            }

            this.Widget.OnSizeChanged += this.OnChange;
            this.Widget.OnPositionChanged += this.OnChange;
        }

        /// <summary>
        /// Skips when widget processing was off at Start, matching when SubscribeWidget was called.
        /// </summary>
        protected virtual void UnsubscribeWidget()
        {
            if (!this.Widget || !this._widgetSubscribed)
            {
                return;
            }

            this.Widget.OnSizeChanged -= this.OnChange;
            this.Widget.OnPositionChanged -= this.OnChange;
        }

		protected virtual void OnStart() {}

        protected abstract void OnChange();

        /// <summary>
        /// Inspector context menu entry that runs OnChange by hand.
        /// </summary>
        [ContextMenu("Reset")]
        public void Do()
        {
            this.OnChange();
        }
	}

    public abstract class BaseBindingListener<T> : BaseBindingListener
        where T : Component
    {
        /// <summary>
        /// Component the subclass acts on in OnChange.
        /// </summary>
        public T TargetObject;
    }
}
