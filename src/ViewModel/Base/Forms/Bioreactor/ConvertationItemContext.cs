/*
 * Represents one timed conversion job row in the bioreactor list. Set fills in the job's fixed
 * data: its biochip output, its input cost and its duration. Refresh runs when the current
 * conversion job changes. It disables every row while any job is running and turns on per-tick
 * updates only for the row whose type is running. RefreshOnNormalized then shows that job's
 * remaining time and progress until no job remains. The donate button opens a purchase
 * confirmation that starts one job of this type.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.ResourcesConversion;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base;

namespace Assets.ViewModel.Base.Forms.Bioreactor
{
    public class ConvertationItemContext : RefreshableContext, ISettableContext<ResourcesConversionJobType>
    {
        private ResourcesConversionJobType _type;
        public readonly ResourcesContext RequiredResources = new ResourcesContext();
        protected Resources BiochipCost = new Resources(0, 0, 0, 0, 0, 0, 0);
        protected Resources CurrentBiochipCost = new Resources(10, 0, 0, 0, 0, 0, 0);
        public readonly DoubleProperty BiochipsDonateCounter = new DoubleProperty();
        public readonly StringProperty DonateTime = new StringProperty();
        public readonly BoolProperty ConvertationInProgressFlag = new BoolProperty();
        public readonly DoubleProperty ConvertationProgress = new DoubleProperty();
        public readonly StringProperty ConvertationTime = new StringProperty();
        public readonly BoolProperty DisableItem = new BoolProperty();

        /// <summary>
        /// The interface call is forwarded to the public Set, which also returns this instance so
        /// calls can be chained.
        /// </summary>
        void ISettableContext<ResourcesConversionJobType>.Set(ResourcesConversionJobType type)
        {
            Set(type);
        }

        public ConvertationItemContext Set(ResourcesConversionJobType type)
        {
            _type = type;
            BiochipsDonateCounter.Set(_type.OutResources.Biochips);
            RequiredResources.Set(_type.InResources);
            // A type with no duration leaves DonateTime with its earlier text.
            if (_type.DurationHours != null)
            {
                var time = TimeSpan.FromHours(_type.DurationHours.Value);
                DonateTime.Set(FormatHelper.GetDateTimeString(time, DateFormatModes.Short, false, true));
                
            }

            return this;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.ResourcesConversion.ResourcesConversionJobChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Any running job, whatever its type, disables the donate button on every row.
            DisableItem.Set(user.ResourcesConversion.CurrentJob != null);
            if (user.ResourcesConversion.CurrentJob == null)
            {
                // With no job running, tick updates stop and the in-progress flag clears.
                Subscriber.DisableOnNormalized();
                ConvertationInProgressFlag.Set(false);
                return;
            }
            // Only the row whose type matches the running job gets tick updates, and its flag
            // shows whether the job has a start time.
            if (user.ResourcesConversion.CurrentJob.TypeId == _type.Id)
            {
                ConvertationInProgressFlag.Set((user.ResourcesConversion.CurrentJob.ConversionStartTime != null));
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (user.ResourcesConversion.CurrentJob == null)
            {
                Subscriber.DisableOnNormalized();
                ConvertationInProgressFlag.Set(false);
                return;
            }
            // Total length is the finish time minus the start time. Remaining time is the finish
            // time minus the server's current UTC time.
            TimeSpan? timeResult = user.ResourcesConversion.CurrentJob.ConversionFinishTime - user.ResourcesConversion.CurrentJob.ConversionStartTime;
            TimeSpan? currentTime = user.ResourcesConversion.CurrentJob.ConversionFinishTime - AppModel.ServerTime.UtcNow;
            TimeSpan timeSpan = TimeSpan.FromMilliseconds((currentTime.Value.TotalMilliseconds));
            ConvertationTime.Set(FormatHelper.GetDateTimeString(timeSpan, DateFormatModes.Short, false, true));
            double progress = currentTime.Value.TotalMilliseconds/timeResult.Value.TotalMilliseconds;
            // Progress is the elapsed fraction. With a 4 hour job and 1 hour left it is 1 - 1/4 =
            // 0.75.
            ConvertationProgress.Set(1d - progress);
        }

        public void OnDonateClick()
        {
            // Clicks are ignored while any conversion job is running.
            if (DisableItem.Value)return;
            // On confirmation, a command starts one job of this row's type, charging the resources
            // shown in RequiredResources.
            AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakeMissingResources(RequiredResources.Resources, callback: new StartResourceConversionJobCmd(_type.Id, 1).Execute));
        }
    }
}
