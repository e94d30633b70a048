/*
 * Shows a purchase confirmation with a text and a single price, then runs the caller's action on
 * confirm. Set displays gold when there is any, otherwise black crystals, and maps the resource
 * type to the view's icon index through _resourceIndex.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
    public class ResourceSpecifiedPurchaseConfirmationContext : PopupContext<ResourceSpecifiedPurchaseConfirmationContext.State>
    {
        public readonly StringProperty Text = new StringProperty();
        public readonly IntProperty ResourceCount = new IntProperty();
        public readonly IntProperty ResourceTypeId = new IntProperty();

        /// <summary>
        /// Maps resource type ids to view icon indices: black crystals to 0, gold to 1.
        /// </summary>
        private readonly Dictionary<int, int> _resourceIndex =
            new Dictionary<int, int>() { { (int)Model.Base.Gameplay.Common.ResourceTypeId.BlackCrystals, 0 }, { (int)Model.Base.Gameplay.Common.ResourceTypeId.GoldMoney, 1 } };


        protected override void Set()
        {
            Text.Set(CurrentState.Text);

            // Gold wins when both are positive; when both are zero neither property is changed, so
            // earlier values stay.
            if (CurrentState.Resources.GoldMoney > 0)
            {
                ResourceCount.Set((int)CurrentState.Resources.GoldMoney);
                ResourceTypeId.Set(_resourceIndex[(int)Model.Base.Gameplay.Common.ResourceTypeId.GoldMoney]);
            }
            else if (CurrentState.Resources.BlackCrystals > 0)
            {
                ResourceCount.Set((int)CurrentState.Resources.BlackCrystals);
                ResourceTypeId.Set(_resourceIndex[(int)Model.Base.Gameplay.Common.ResourceTypeId.BlackCrystals]);
            }
        }

        public void OnClick()
        {
            // The caller's action runs before the popup closes.
            CurrentState.OnClick();
            ClosePopup();
        }

        public class State
        {
            public Resources Resources;
            public string Text;
            public Action OnClick;
        }
    }
}
