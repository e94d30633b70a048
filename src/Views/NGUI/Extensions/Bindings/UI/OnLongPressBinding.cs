/*
 * Turns events from an assigned PressHandler into view-model commands for click, long press, press
 * and release. OnAwake subscribes to the handler's events, and OnDestroyed unsubscribes. Bind
 * looks up a command for each non-empty path, and Unbind sets all four back to null. Each handler
 * method invokes its command only if one was found.
 */
using System;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.NGUI.Extensions.Buttons;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/On Long Press Binding")]
    public class OnLongPressBinding : BaseBinding
    {
        /// <summary>
        /// Assigned in the inspector. If it is left empty, OnAwake subscribes to nothing and no
        /// command ever fires.
        /// </summary>
        public PressHandler LongPressHandler;
        public BindingPath ClickPath;
        public BindingPath LongPressPath;
        public BindingPath PressPath;
        public BindingPath ReleasePath;

        protected Delegate LongPressCommand;
        protected Delegate ClickCommand;
        protected Delegate PressCommand;
        protected Delegate ReleaseCommand;

        /// <summary>
        /// Subclasses that add paths call this base first, as OnDragBinding does.
        /// </summary>
        protected override void RegisterPaths()
        {
            RegisterPath(ref ClickPath);
            RegisterPath(ref LongPressPath);

            RegisterPath(ref PressPath);
            RegisterPath(ref ReleasePath);
        }

        protected override void OnAwake()
        {
            if (!LongPressHandler)
            {
                return;
            }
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

        protected override void Bind()
        {
            // An empty path leaves its command as it was, which is null at start and after Unbind.
            if (!ClickPath.Empty)
            {
                ClickCommand = FindCommand(ClickPath);
            }

            if (!LongPressPath.Empty)
            {
                LongPressCommand = FindCommand(LongPressPath);
            }

            if (!PressPath.Empty)
            {
                PressCommand = FindCommand(PressPath);
            }

            if (!ReleasePath.Empty)
            {
                ReleaseCommand = FindCommand(ReleasePath);
            }

        }

        protected override void Unbind()
        {
            ClickCommand = null;
            LongPressCommand = null;
            PressCommand = null;
            ReleaseCommand = null;
        }

        public void DoLongPressAction()
        {
            if (LongPressCommand != null)
            {
                // DynamicInvoke passes no arguments, so the bound command must take none.
                LongPressCommand.DynamicInvoke();
            }
        }

        public void DoClickAction()
        {
            if (ClickCommand != null)
            {
                ClickCommand.DynamicInvoke();
            }
        }

        /// <summary>
        /// A single Pressed event carries both edges: true runs the press command and false runs
        /// the release command.
        /// </summary>
        private void DoPressAction(bool pressed)
        {
            if (pressed && PressCommand != null)
            {
                PressCommand.DynamicInvoke();
            }
            if (!pressed && ReleaseCommand != null)
            {
                ReleaseCommand.DynamicInvoke();
            }
        }
    }
}
