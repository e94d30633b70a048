/*
 * A tabs context that keeps every tab enabled instead of only the selected one, and leaves them
 * enabled when it is disabled.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes.Tabs
{
    internal class AlwaysEnableTabsContext : TabsContext
    {
        public AlwaysEnableTabsContext(params IContext[] tabItems) 
            : base(tabItems)
        {
        }

        protected override void SetActivity()
        {
            // Null tabs are skipped. Only the tab at Index gets SetTabState.
            for (var i = 0; i < Count; i++)
            {
                var tabCx = this[i];
                if (tabCx == null) continue;

                tabCx.Enable();

                if (i == Index) SetTabState(tabCx);
            }
        }

        protected override void EnableChildren()
        {
            SetActivity();
        }

        /// <summary>
        /// Deliberately empty, so the tabs are not disabled along with this context.
        /// </summary>
        protected override void DisableChildren()
        {
        }
    }
}
