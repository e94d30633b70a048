/*
 * Adds a drag command to the press bindings. It reuses the inherited LongPressHandler, which must
 * actually be a DragHandler, and subscribes to its Draged event. Each drag then invokes the
 * command that Bind resolved from DragPath.
 */
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Buttons;
using UnityEngine;
using Component = UnityEngine.Component;

namespace Assets.Views.Base.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Bindings/On Drag Binding")]
    public class OnDragBinding : OnLongPressBinding
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public BindingPath DragPath;
        protected System.Delegate DragCommand;
        private DragHandler _dragHandler;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref DragPath);
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            // base.OnAwake runs first, so the press events are already wired. If the handler is
            // not a DragHandler, only the press commands work and drags are ignored.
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
            // An empty DragPath leaves DragCommand null, so drags then do nothing.
            if (!DragPath.Empty)
                DragCommand = FindCommand(DragPath);
        }

        protected override void Unbind()
        {
            base.Unbind();
            DragCommand = null;
        }

        public void DoDragAction(Vector2 delta)
        {
            // The command is invoked with no arguments, so the bound command must take none; the
            // drag delta is not passed on.
            if (DragCommand != null)
                DragCommand.DynamicInvoke();
        }
    }
}
