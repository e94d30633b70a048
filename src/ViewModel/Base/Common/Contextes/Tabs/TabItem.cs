/*
 * Pairs a context with an optional callback for when it is enabled. The one-argument constructor
 * leaves the callback null.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes.Tabs
{
    public class TabItem
    {
        public IContext Context;
        public Action OnEnabled;

        public TabItem(IContext context) : this(context, null) { }

        public TabItem(IContext context, Action onEnabled)
        {
            Context = context;
            OnEnabled = onEnabled;
        }
    }
}
