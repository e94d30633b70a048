/*
 * Binding for one list item. During the send-resources wizard, it attaches WizardActiveElement
 * components to the item's menu and send buttons and opens the wizard popup on the menu button at
 * once. This happens only for the item whose integer property at Path equals the current wizard's
 * ItemIndex. Unbind destroys both added components.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.Views.Base.Common.Binding.Commands;
using Assets.Views.Base.Common.Binding.Core;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard
{
	public class WizardListItemHelper : NguiBinding
	{
		public UIWidget              MenuButton;
		public UIWidget              SendResourcesButton;
		public NguiOnClickBinding    CommadMenuBinding;
		public NguiOnClickBinding    CommadSendBinding;

		private WizardActiveElement           _menuWizardActiveelement;
		private WizardActiveElement           _sendWizardActiveelement;
		private Property<int>                 _index;

		protected override void Bind()
		{
			if (ViewModel.Base.Controls.Wizard.WizardManager.Wizards.SendResourcesUnitActive) {
				_index = this.FindProperty<int>(Path);
				// A missing property or a different index returns early and leaves both element
				// fields unset.
				if (_index == null || (int)_index != ViewModel.Base.Controls.Wizard.WizardManager.Wizards.Current.ItemIndex)
					return;

				_menuWizardActiveelement = MenuButton.gameObject.AddComponent<WizardActiveElement>();
				_menuWizardActiveelement.Widget               = MenuButton;
				_menuWizardActiveelement.Step                 = ViewModel.Base.Controls.Wizard.WizardStep.AllianceMember;
				// Only the menu element is given a click binding. The send element's CommadBinding
				// is not assigned here, so its popup opens with no new callback.
				_menuWizardActiveelement.SetCallback(CommadMenuBinding);

				_sendWizardActiveelement = SendResourcesButton.gameObject.AddComponent<WizardActiveElement>();
				_sendWizardActiveelement.Widget               = SendResourcesButton;
				_sendWizardActiveelement.Step                 = ViewModel.Base.Controls.Wizard.WizardStep.AllianceMemberSend;

				// Opens the menu step's popup directly instead of waiting for a step-change event.
				_menuWizardActiveelement.SetWizardPopupState();
			}
		}

		protected override void Unbind()
		{
			Destroy(_menuWizardActiveelement);
			Destroy(_sendWizardActiveelement);
		}
	}
}
