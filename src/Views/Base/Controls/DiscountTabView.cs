/*
 * Tab view that writes its configured discount type into the bound StaticDiscountContext each time
 * it is enabled.
 */
using Assets.ViewModel.Base.Controls;
using Assets.Views.Base.Common;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Quests;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class DiscountTabView : BaseView<StaticDiscountContext>
    {
        public StaticDiscountTypeId DiscountType;

        protected override void OnEnabled()
        {
            base.OnEnabled();

            if (Context != null)
            {
                // Sent as an int, and skipped while no context is bound.
                Context.DiscountType.Set((int)DiscountType);
            }
        }
    }
}
