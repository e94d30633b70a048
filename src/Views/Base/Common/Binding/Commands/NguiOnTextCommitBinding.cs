/*
 * Invokes the bound command when text entry is committed, either through a UIInput submit event or
 * through a chosen button on an Android keyboard input. References left unassigned are looked up
 * on the same object in OnStart, and both subscriptions are made there.
 */
using Assets.Views.Base.Common.VirtualInput;
using Assets.Views.NGUI.Extensions.UI;
using UnityEngine;
using AndroidKeyboardInput = Assets.Views.NGUI.Extensions.UI.AndroidKeyboardInput;

namespace Assets.Views.Base.Common.Binding.Commands
{
    [AddComponentMenu("NGUI/NData/OnTextCommit Binding")]
    public class NguiOnTextCommitBinding : NguiCommandBinding
    {
        public UIInput Input;
        public AndroidKeyboardInput AndroidInput;
        public bool UiInputAutoSubscribing;
        public AndroidInputButton AndroidInputButton = AndroidInputButton.Ok;

        protected override void OnStart()
        {
            base.OnStart();
            if (!Input)
            {
                Input = GetComponent<UIInput>();
            }
            if (!AndroidInput)
            {
                AndroidInput = GetComponent<AndroidKeyboardInput>();
            }
            // The submit handler is added only when UiInputAutoSubscribing is set; otherwise
            // OnSubmit runs only when something else calls it.
            if (Input && UiInputAutoSubscribing)
            {
                Input.onSubmit.Add(new EventDelegate(OnSubmit));
            }
            if (AndroidInput)
            {
                AndroidInput.OnButtonClick += OnButtonClick;
            }
        }

        protected void OnButtonClick(AndroidInputButton button)
        {
            if (button == AndroidInputButton)
            {
                OnSubmit();
            }
        }

        public void OnSubmit()
        {
            InvokeCommand();
        }
    }
}
