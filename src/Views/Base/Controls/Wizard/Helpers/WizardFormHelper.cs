/*
 * On click, opens the wizard popup with the localized text of the key at Path, plus optional
 * localized extra text from ExtraPath. The popup uses a fixed state: UI locked, full shade, close
 * button and big assistant.
 */
using Assets.ViewModel.Base;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Nords.Controls.Wizard;
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
	public class WizardFormHelper : Binding
	{
		public BindingPath ExtraPath;
		public bool ShowExtraText;

		private Property<string> _key;
		private Property<string> _extraKey;

		protected override void RegisterPaths()
		{
			base.RegisterPaths();
			RegisterPath(ref ExtraPath);
		}

		protected override void Bind()
		{
			_key = this.FindProperty<string>(Path);
			_extraKey = this.FindProperty<string>(ExtraPath);
		}

		protected override void Unbind()
		{
			_key = null;
			_extraKey = null;
		}

		protected void OnClick()
		{
			// Both properties must resolve; if either path was not found, the click does nothing.
			if (_key == null || _extraKey == null)
				return;

			// An empty extra key gives empty extra text, so an empty key is never passed to the
			// localizer.
			var extra = !string.IsNullOrEmpty(_extraKey.Value)
				? Localizer.Instance.Localize(_extraKey.Value)
				: string.Empty;

			var manager = SingletonBehavior<WizardManager>.Instance.Popup;

			var state = new WizardStepUIState
			{
				Text = Localizer.Instance.Localize(_key.Value),
				LockUi = true,
				ShowFullShade = true,
				ShowCloseButton = true,
				ShowBigAssistant = true,
				ShowExtraText = ShowExtraText,
				ExtraText = extra
			};

			manager.Open(state);
		}
	}
}
