/*
 * Base for the gift-list tabs: it holds the selectable gift items and keeps HasSelectedItems and
 * AllSelected in step with them. Enabling and disabling pass through to Items. Refresh, triggered
 * by gift, recipient and note changes, calls the OnRefreshed hook for subclasses to fill the list.
 */
namespace Assets.ViewModel.Base.Forms.Virality
{
    using System.Linq;
    using Assets.Model.Base;
    using Assets.Model.Base.Gameplay;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Contextes;

    public class ViralityGiftsBase : RefreshableContext
    {
        public readonly BoolProperty HasItems = new BoolProperty();
        public readonly BoolProperty HasSelectedItems = new BoolProperty();
        public readonly BoolProperty AllSelected = new BoolProperty(true);
        public readonly Collection<FreeFBGiftItem> Items = new Collection<FreeFBGiftItem>();

        public ViralityGiftsBase()
        {
        }

        protected override void EnableChildren()
        {
            IContext items = this.Items;
            if (items != null)
            {
                items.Enable();
            }
        }

        protected override void DisableChildren()
        {
            IContext items = this.Items;
            if (items != null)
            {
                items.Disable();
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            this.Subscriber.Enable(user.Stats.OnFreeGiftsChanged);
            this.Subscriber.Enable(user.Stats.OnFreeGiftRecipientsChanged);
            this.Subscriber.Enable(AppModel.UserNotes.NotesChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            this.OnRefreshed(user);
        }

        protected virtual void OnRefreshed(UserReadContext user)
        {
        }

        public void CheckSelection()
        {
            int count = this.Items.Count(g => g.Selected);
            this.HasSelectedItems.Set(count > 0);
            // Dummy items cannot be selected, so they are left out. Example: five items, one dummy
            // and four selected gives true.
            this.AllSelected.Set(count == this.Items.Count - this.Items.Count(i => i.IsDummy));
        }

        public void SelectAll()
        {
            // Toggles first and applies the new value to every item; CheckSelection then
            // recomputes both flags from the items' actual state.
            this.AllSelected.Set(!this.AllSelected.Value);
            foreach (var item in this.Items)
            {
                item.SetItemSelection(this.AllSelected.Value);
            }

            this.CheckSelection();
        }
    }
}
