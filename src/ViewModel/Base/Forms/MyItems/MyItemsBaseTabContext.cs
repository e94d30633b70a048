/*
 * Base for each owned-items tab. Subscribe listens to the user's black-market item changes and
 * collects the subclass's public ContextList fields. Each Refresh runs the subclass's FillData and
 * then totals the Amount of every item across those lists into ItemsCount. If no such list exists,
 * the normalized refresh is switched off instead.
 */
namespace Assets.ViewModel.Base.Forms.MyItems
{
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Contextes.Tabs;
    using Assets.ViewModel.Base.Forms.BlackMarket;
    using Assets.Model.Base.Gameplay;
    using System.Collections.Generic;
    using System.Reflection;

    public abstract class MyItemsBaseTabContext : MultiTabContext<Categories>
    {
        public readonly IntProperty ItemsCount = new IntProperty();
        /// <summary>
        /// Stays null until Subscribe runs; it is then filled once and reused.
        /// </summary>
        private List<ContextList<BlackMarketItemBaseContext>> _lists;

        protected MyItemsBaseTabContext(params GroupLink[] links) : base(links)
        {
        }

        protected abstract void FillData(UserReadContext user);
        protected override sealed void Refresh(UserReadContext user)
        {
            this.FillData(user);
            this.RefreshOnNormalized(user);
        }

        /// <summary>
        /// Until Subscribe has collected the lists, this only disables the normalized refresh and
        /// leaves ItemsCount unchanged. For example, one list with amounts 1 and 3 and another with
        /// amount 2 give ItemsCount 6.
        /// </summary>
        protected override sealed void RefreshOnNormalized(UserReadContext user)
        {
            if ((this._lists == null) || (this._lists.Count == 0))
            {
                base.Subscriber.DisableOnNormalized();
            }
            else
            {
                int itemsCount = 0;
                for (int i = 0; i < this._lists.Count; i++)
                {
                    ContextList<BlackMarketItemBaseContext> list = this._lists[i];
                    foreach (BlackMarketItemBaseContext context in list)
                    {
                        itemsCount += context.Amount.Value;
                    }
                }
                this.ItemsCount.Set(itemsCount);
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            base.Subscriber.Enable(user.BlackMarket.ItemsChanged);
            this.UpdateContextLists();
            // The normalized refresh is enabled only when there are lists to count.
            if ((this._lists != null) && (this._lists.Count > 0))
            {
                base.Subscriber.EnableOnNormalized(user);
            }
        }

        private void UpdateContextLists()
        {
            if (this._lists == null)
            {
                this._lists = new List<ContextList<BlackMarketItemBaseContext>>();
                // GetType gives the runtime subclass, so its fields are included, and GetFields
                // with no flags returns public fields only. Fields holding null or a value of
                // another type are skipped.
                FieldInfo[] fields = base.GetType().GetFields();
                foreach (FieldInfo info in fields)
                {
                    ContextList<BlackMarketItemBaseContext> item = info.GetValue(this) as ContextList<BlackMarketItemBaseContext>;
                    if (item != null)
                    {
                        this._lists.Add(item);
                    }
                }
            }
        }
    }
}
