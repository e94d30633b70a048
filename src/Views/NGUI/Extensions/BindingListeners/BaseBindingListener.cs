/*
 * Base class for MonoBehaviours that call the abstract OnChange whenever a watched source reports
 * a change. The sources are a BaseBinding finishing a value, a UILocalize localizing, a BaseLayout
 * repositioning, or a UIRect moving or resizing. Start wires the sources, auto-detecting one on
 * this GameObject only when none is assigned in the inspector, then calls OnStart and OnChange
 * once if any enabled source exists. Subclasses switch sources off through the Enable*Processing
 * properties and may replace widget subscription. Widget handlers are removed in OnDisable and
 * re-added in OnEnable once Start has run.
 */
using UnityEngine;


using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.NGUI.Extensions.Layouts;

namespace Assets.Views.NGUI.Extensions.BindingListeners
{
	public abstract class BaseBindingListener : MonoBehaviour
	{
		[SerializeField] public BaseBinding Binding;
		[SerializeField] public UILocalize Localizer;
		[SerializeField] public BaseLayout Layout;
		[SerializeField] public UIRect Widget;
		[SerializeField] public bool RaiseOnEnable;

		private bool _widgetSubscribed = false;

		#region Overridable properties
		protected virtual bool EnableBindingProcessing { get { return true; } }
		protected virtual bool EnableLocalizerProcessing { get { return true; } }
		protected virtual bool EnableLayoutProcessing { get { return true; } }
		protected virtual bool EnableWidgetProcessing { get { return true; } }
		#endregion

		#region Monobehaviour methods

		protected void Start ()
		{
			// Auto-detection tries Binding, Localizer, Layout, then UIWidget, and stops at the
			// first one found, so at most one source is picked up this way.
			bool shouldFindComponents = true; 

			if (EnableBindingProcessing) 
			{
				//find binding only if there are no other components
				if (!Binding && !Layout && !Localizer && !Widget)
					Binding = GetComponent<BaseBinding>();

				if (Binding)
				{
					Binding.OnBindingValueProcessed += OnChange;
					shouldFindComponents = false;
				}
			}

			if (EnableLocalizerProcessing) 
			{
				if (!Binding && !Layout && !Localizer && !Widget) //find localizer only if there are no other components
				if (shouldFindComponents)
				{
					Localizer = GetComponent<UILocalize>();
					shouldFindComponents = !Localizer;
				}

				if (Localizer)
					Localizer.OnLocalized += OnChange;
			}

			if (EnableLayoutProcessing) 
			{
				if (!Binding && !Layout && !Localizer && !Widget)//find layout only if there are no other components
				if (shouldFindComponents)
				{
					Layout = GetComponent<BaseLayout>();
					shouldFindComponents = !Layout;
				}

				if (Layout)
					Layout.OnRepostion += OnChange;
			}

			if (EnableWidgetProcessing)
			{
				if (!Binding && !Layout && !Localizer && !Widget) //find widget only if there are no other components
				if (shouldFindComponents)
				{
					Widget = GetComponent<UIWidget>();
				}

				SubscribeWidget();
			}
			// OnEnable checks this flag; the first OnEnable runs before Start and skips
			// re-subscribing, leaving the first subscription to Start.
			_widgetSubscribed = EnableWidgetProcessing;

			if ((EnableBindingProcessing && Binding) || (EnableLocalizerProcessing && Localizer) || (EnableLayoutProcessing && Layout) || (EnableWidgetProcessing && Widget)) 
			{
				OnStart();
				OnChange();
			}
		}

		protected void OnEnable()
		{
			if (_widgetSubscribed)
				SubscribeWidget();

			// On the first enable this runs before Start, so before OnStart and before any
			// auto-detected source is assigned.
			if (RaiseOnEnable)
				OnChange ();
		}

		protected void OnDisable()
		{
			OnDisabled();
		}
		#endregion


		protected abstract void OnChange();

		#region Overridable methods

		protected virtual void OnDisabled()
		{
			UnsubscribeWidget();
		}

		protected virtual void SubscribeWidget()
		{
			if(!Widget)
				return;

			Widget.OnSizeChanged += OnChange;
			Widget.OnPositionChanged += OnChange;
		}

		protected virtual void UnsubscribeWidget()
		{
			if (!Widget || !_widgetSubscribed)
				return;

			Widget.OnSizeChanged -= OnChange;
			Widget.OnPositionChanged -= OnChange;
		}

		protected virtual void OnStart()	{}
		#endregion

		#region Inspector methods
		[ContextMenu("Reset")]
		public void Do()
		{
			OnChange();
		}
		#endregion
	}
}

namespace Assets.Views.NGUI.Extensions.BindingListeners
{
	public abstract class BaseBindingListener<T> : BaseBindingListener
		where T : Component
	{
		[SerializeField] public T TargetObject;
	}
}
