/*
 * Routes click, long press, press and release events from a PressHandler to commands looked up by
 * binding path. RegisterPaths declares the four paths, and Bind resolves each non-empty one to a
 * delegate, which Unbind clears. The handler's events, subscribed in OnAwake and removed in
 * OnDestroyed, invoke whichever delegates are currently set. Press and release share the handler's
 * Pressed event and are told apart by its flag.
 */
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Buttons;
using UnityEngine;
using Component = UnityEngine.Component;

namespace Assets.Views.Base.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Bindings/On Long Press Binding")]
    public class OnLongPressBinding : NguiBaseBinding
    {
        /// <summary>
        /// Assigned in the inspector. If it is left empty, no events are wired and none of the
        /// commands ever run.
        /// </summary>
        public PressHandler LongPressHandler;

        public BindingPath ClickPath;
        public BindingPath LongPressPath;
        public BindingPath PressPath;
        public BindingPath ReleasePath;

        protected System.Delegate LongPressCommand;
        protected System.Delegate ClickCommand;
        protected System.Delegate PressCommand;
        protected System.Delegate ReleaseCommand;

        protected override void RegisterPaths()
        {
            RegisterPath(ref ClickPath);
            RegisterPath(ref LongPressPath);
            RegisterPath(ref PressPath);
            RegisterPath(ref ReleasePath);
        }

        protected override void OnAwake()
        {
            // Unity's bool conversion also treats a destroyed handler as missing.
            if (!LongPressHandler) return;
            LongPressHandler.LongPressed += DoLongPressAction;
            LongPressHandler.Clicked += DoClickAction;
            LongPressHandler.Pressed += DoPressAction;
        }

        protected override void OnDestroyed()
        {
            if (LongPressHandler != null)
            {
                LongPressHandler.LongPressed -= DoLongPressAction;
                LongPressHandler.Clicked -= DoClickAction;
                LongPressHandler.Pressed -= DoPressAction;
            }
        }

        /// <summary>
        /// A path left empty does not assign its field, so that command stays null as it was
        /// initially or after Unbind.
        /// </summary>
        protected override void Bind()
        {
            if (!ClickPath.Empty)
                ClickCommand = FindCommand(ClickPath);

            if (!LongPressPath.Empty)
                LongPressCommand = FindCommand(LongPressPath);

            if (!PressPath.Empty)
                PressCommand = FindCommand(PressPath);

            if (!ReleasePath.Empty)
                ReleaseCommand = FindCommand(ReleasePath);
        }

        protected override void Unbind()
        {
            ClickCommand = null;
            LongPressCommand = null;
            PressCommand = null;
            ReleaseCommand = null;
        }

        /// <summary>
        /// The delegate is invoked with no arguments, so the bound command must take none.
        /// </summary>
        public void DoLongPressAction()
        {
            if (LongPressCommand != null)
                LongPressCommand.DynamicInvoke();
        }

        public void DoClickAction()
        {
            if (ClickCommand != null)
                ClickCommand.DynamicInvoke();
        }

        /// <summary>
        /// Pressed(true) runs the press command and Pressed(false) runs the release command. Either
        /// one is skipped when its path was empty or unbound.
        /// </summary>
        private void DoPressAction(bool pressed)
        {
            if (pressed && PressCommand != null)
                PressCommand.DynamicInvoke();

            if (!pressed && ReleaseCommand != null)
                ReleaseCommand.DynamicInvoke();
        }
    }
}
