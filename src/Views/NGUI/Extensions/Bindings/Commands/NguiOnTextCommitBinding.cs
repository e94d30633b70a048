/*
 * Invokes the bound command when text entry is committed. A commit is either the UIInput submit
 * event, subscribed only when UiInputAutoSubscribing is set, or a click of the chosen
 * AndroidKeyboardInput button. Input components left unassigned are looked up on the same object.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Initialization;
using Assets.Views.Base.Common.VirtualInput;
using Assets.Views.NGUI.Extensions.UI;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.Commands
{
	[AddComponentMenu("NGUI/NData/OnTextCommit Binding")]
	public class NguiOnTextCommitBinding : CommandBinding
	{
		public UIInput Input;
		public AndroidKeyboardInput AndroidInput;
		public AndroidInputButton AndroidInputButton = AndroidInputButton.Ok;
		public bool UiInputAutoSubscribing;

		protected override void OnStart()
		{
			base.OnStart();

			if (!Input) Input = GetComponent<UIInput>();
			if (!AndroidInput) AndroidInput = GetComponent<AndroidKeyboardInput>();

			if (Input && UiInputAutoSubscribing) Input.onSubmit.Add(new EventDelegate(OnSubmit));
			if (AndroidInput) AndroidInput.OnButtonClick += OnButtonClick;
		}

		protected void OnButtonClick(AndroidInputButton button)
		{
			// Clicks on any button other than the configured one, which is Ok by default, are
			// ignored.
			if (button == AndroidInputButton) OnSubmit();
		}

		/// <summary>
		/// OnSubmit is public, so it can also be wired to other events directly.
		/// </summary>
		public void OnSubmit()
		{
			InvokeCommand();
		}
	}
}
