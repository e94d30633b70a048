/*
 * Adds a drag command to the press bindings, driven by the same handler when that handler is a
 * DragHandler. OnAwake subscribes DoDragAction to the handler's Draged event, and OnDestroyed
 * removes it. Bind resolves DragPath into DragCommand, and Unbind clears it. If the handler is not
 * a DragHandler, a warning is logged and the other commands still work.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.NGUI.Extensions.Buttons;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/On Drag Binding")]
    public class OnDragBinding : OnLongPressBinding
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public BindingPath DragPath;
        protected Delegate DragCommand;
        private DragHandler _dragHandler;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref DragPath);
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            // The cast uses as, so a plain PressHandler or a missing handler gives null here
            // instead of throwing.
            _dragHandler = LongPressHandler as DragHandler;

            if (_dragHandler == null)
            {
                Log.Warn("DragHandler not found");
                return;
            }
            _dragHandler.Draged += DoDragAction;
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            if (_dragHandler != null)
            {
                _dragHandler.Draged -= DoDragAction;
            }
        }

        protected override void Bind()
        {
            base.Bind();
            if (!DragPath.Empty)
            {
                DragCommand = FindCommand(DragPath);
            }
        }

        protected override void Unbind()
        {
            base.Unbind();
            DragCommand = null;
        }

        public void DoDragAction(Vector2 delta)
        {
            if (DragCommand != null)
            {
                // The drag delta is not passed on; the command is invoked with no arguments on
                // each drag event.
                DragCommand.DynamicInvoke();
            }
        }
    }
}
