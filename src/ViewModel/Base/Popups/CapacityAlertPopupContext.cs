/*
 * Warns that resources will be lost because storage is full and asks the user whether to go on.
 * Set copies the text, the button visibility flags and the resources at risk into the view
 * properties. Each button reports its choice through the optional SetChoice callback and then
 * closes the popup.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Popups
{
public class CapacityAlertPopupContext : PopupContext<CapacityAlertPopupContext.State>
{
    public readonly ResourcesContext RequiredResources = new ResourcesContext();
    public readonly BoolProperty ShowCancel = new BoolProperty();
    public readonly BoolProperty ShowOk = new BoolProperty();
    public readonly StringProperty Text = new StringProperty();

    protected override void Set()
    {
        Text.Set(Localizer.Instance.Localize("forms-buildingInfo-ResourceStorageIfFull"));
        ShowCancel.Set(CurrentState.ShowCancel);
        ShowOk.Set(CurrentState.ShowOk);
        // ResourcesWillLost is the amount shown as lost, supplied by whoever opens the popup.
        RequiredResources.Set(CurrentState.ResourcesWillLost);
    }

    public void OnOkClick()
    {
        // A missing SetChoice still closes the popup, just with no choice reported; Cancel below
        // behaves the same way with false.
        if (CurrentState.SetChoice != null)
        {
            CurrentState.SetChoice(true);
        }
        ClosePopup();
    }

    public void OnCancelClick()
    {
        if (CurrentState.SetChoice != null)
        {
            CurrentState.SetChoice(false);
        }
        ClosePopup();
    }

    public class State
    {
        public Action<bool> SetChoice;
        public bool ShowCancel;
        public bool ShowOk;
        public Resources ResourcesWillLost;
    }
}
}
