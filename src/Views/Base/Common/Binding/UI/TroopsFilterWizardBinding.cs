/*
 * Connects an integer troops-filter property to the wizard system. When the property changes, the
 * filter kind decides whether a WizardActiveElement on Widget's GameObject is set up with Widget,
 * OnClickBinding and a wizard step, and then checked. Bind subscribes only when the found property
 * is an int property. OnAwake only warns about missing references.
 */
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.Views.Base.Common.Binding.Commands;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.Core.Helpers;
using Assets.Views.Base.Controls.Wizard;
using Assets.ViewModel.Base.Common.Contextes.Core;
using System.Reflection;
using WizardStep = Assets.ViewModel.Base.Controls.Wizard.WizardStep;

namespace Assets.Views.Base.Common.Binding.UI
{
	public class TroopsFilterWizardBinding : NguiBinding
	{
		private static readonly ILog Log = LogManager.GetLogger (MethodBase.GetCurrentMethod().DeclaringType);

		public bool MakePixelPerfect = true;
		public UIWidget Widget;
	
		public NguiOnClickBinding OnClickBinding;
		private Property<int> _intProperty;

		/// <summary>
		/// Missing references are only logged, and wake-up continues either way.
		/// </summary>
		protected override void OnAwake()
		{
			if(Widget == null)
			{
				Log.Warn("Widget is not found");
				return;
			}
			if(OnClickBinding == null)
			{
				Log.Warn("OnClickBinding is not found");
				return;
			}			
		}
		protected override void Unbind()
		{
			base.Unbind();
			// Base cleanup runs first, then the typed property is released.
			Unsubscribe(ref _intProperty);
		}
		protected override void Bind()
		{
			var property = FindProperty(Path);
			if (property == null)
				return ;

			if (!PropertiesHelper.TryGetProperty(property, out _intProperty))
			{
				Log.Warn("Property is not found");
				return;
			}
			
			// The subscription is on the untyped property, while values are read through the typed
			// _intProperty.
			property.OnChange += OnChange;
		}

		protected override void OnChange()
		{
			// With no int property bound, the filter id is 0, which is cast to TroopsKindId like
			// any other value.
			var intValue = 0;
			if (_intProperty != null) 
				intValue = _intProperty.Value;

			SetWizardStep(intValue);
			
			base.OnChange();
		}
			
		private void SetWizardStep(int filterKindId)
		{
			// Only All and Attacking register a wizard element; other kinds do nothing here.
			var kind = (TroopsKindId)filterKindId;
			switch (kind)
			{
			case TroopsKindId.All:
			case TroopsKindId.Attacking:
				// Qualifying changes reuse a single WizardActiveElement on the widget's object.
				var wizardObject = Widget.gameObject.GetComponent<WizardActiveElement>();
				if (wizardObject == null)
					wizardObject = Widget.gameObject.AddComponent<WizardActiveElement>();
				wizardObject.Widget = Widget;
				wizardObject.CommadBinding = OnClickBinding;
				// All sets the select-all-troops step; Attacking the select-troops step.
				switch (kind)
				{
				case TroopsKindId.All:
					wizardObject.Step = WizardStep.TroopsSendFormSelectAllTroops;
					break;
				case TroopsKindId.Attacking:
					wizardObject.Step = WizardStep.TroopsSendFormSelectTroops;
					break;
				}
				// DoChecking runs only after Step, Widget and CommadBinding are set, so it sees
				// the current configuration.
				wizardObject.DoChecking();
				break;
			}
		}
	}
}
