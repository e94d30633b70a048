/*
 * Fills one row of the emitter history from one of three record kinds: an antigen transfer wrapped
 * in State together with the viewed tower's id, a resource transfer, or an antigen mutation. Each
 * Set overload first calls SetParameters to switch the visibility flags. It then formats the date,
 * sets the acting user's note and rank image, and fills its own kind-specific values. Properties
 * that an overload does not touch keep their earlier values; the flags hide them.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Locations.Towers;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.Emitters
{
    public class EmitterHistoryItemContext : SimpleContext,
        ISettableContext<EmitterHistoryItemContext.State>,
        ISettableContext<ResourceTransfer>,
        ISettableContext<AntigenMutation>
    {
        /// <summary>
        /// Pairs a transfer with the tower whose history is shown. That tower's id is needed to
        /// decide the arrow direction and which tower's name to show.
        /// </summary>
        public class State
        {
            public long TowerId;
            public AntigenTransfer AntigenTransfer;
        }

        private enum States
        {
            ResourceTransfer,
            AntigenTransfer,
            AntigenMutation
        }

        public readonly StringProperty   EmitterName = new StringProperty();
        public readonly StringProperty   TransactionDateTime = new StringProperty();
        public readonly StringProperty   TransactionDate = new StringProperty();
        public readonly StringProperty   TransactionTime = new StringProperty();
        public readonly ResourcesContext Resources = new ResourcesContext();
        public readonly UserNoteContext  User = new UserNoteContext();
        public readonly IntProperty      AntigenAmount = new IntProperty();
        public readonly BoolProperty     FlipArrow = new BoolProperty();
        public readonly BoolProperty     ShowAntigenAmount = new BoolProperty();
        public readonly BoolProperty     ShowResources = new BoolProperty();
        public readonly BoolProperty     ShowAntigenShippingInfo = new BoolProperty();
        public readonly StringProperty   RankImage = new StringProperty();
        public readonly BoolProperty IsAntigenMutation = new BoolProperty();

        public void Set(State state)
        {
            // A State without a transfer leaves the row exactly as it was.
            if (state.AntigenTransfer == null)
                return;

            SetParameters(States.AntigenTransfer);
            SetDateAndTime(state.AntigenTransfer.Date);

            // The user note is looked up by the transfer's user id. Its rank id, turned into a
            // string, becomes the rank image key.
            var user = AppModel.UserNotes[state.AntigenTransfer.UserId];
            
            RankImage.Set(user.AllianceRankId.ToString());
            User.Set(user);

            AntigenAmount.Set((int)state.AntigenTransfer.AntigenSent);
            // The arrow is flipped when the viewed tower was the source of the transfer.
            FlipArrow.Set(state.AntigenTransfer.SourceTowerId == state.TowerId);

            // The name shown is always the other tower's. With TowerId 7, source 7 and target 9,
            // the arrow flips and tower 9 is named; with source 9 and target 7, tower 9 is named
            // as well.
            long id = !FlipArrow ? state.AntigenTransfer.SourceTowerId : state.AntigenTransfer.TargetTowerId;
            var locationNote = AppModel.LocationNotes[id];
            // Falls back to a localized "not loaded" text when no note exists for that tower.
            EmitterName.Set(locationNote == null ? Localizer.Instance.Localize("forms-emitterInfo-history-isNotLoaded") : locationNote.Name);
        }

        public void Set(ResourceTransfer transfer)
        {
            SetParameters(States.ResourceTransfer);
            SetDateAndTime(transfer.Date);

            var user = AppModel.UserNotes[transfer.UserId];

            RankImage.Set(user.AllianceRankId.ToString());
            User.Set(user);

            Resources.Set(transfer.Resources);
        }

        public void Set(AntigenMutation antigen)
        {
            SetParameters(States.AntigenMutation);
            SetDateAndTime(antigen.Date);

            var user = AppModel.UserNotes[antigen.UserId];

            RankImage.Set(user.AllianceRankId.ToString());
            User.Set(user);

            // The spent antigen is truncated to int for display.
            AntigenAmount.Set((int)antigen.AntigenSpent);
        }

        /// <summary>
        /// Every call resets all four flags. Antigen transfers turn on both the shipping info and
        /// the amount, resource transfers only the resources, and mutations only IsAntigenMutation.
        /// </summary>
        private void SetParameters(States state)
        { 
            ShowAntigenShippingInfo.Set(state == States.AntigenTransfer);
            ShowAntigenAmount.Set(state == States.AntigenTransfer);
            ShowResources.Set(state == States.ResourceTransfer);
            IsAntigenMutation.Set(state == States.AntigenMutation);
        }

        /// <summary>
        /// The same date is stored in three formats: combined, date only and time only.
        /// </summary>
        private void SetDateAndTime(DateTime date)
        {
            TransactionDateTime.Set(Localizer.GetLocalDateTimeString(date));
            TransactionDate.Set(Localizer.GetLocalDateString(date));
            TransactionTime.Set(Localizer.GetLocalTimeString(date));
        }
    }
}
