/*
 * Fills a scientific adviser report row and decides what opening it does. Set runs the base fill,
 * then maps the message type to a Type code, keeping the technology id or raid location id needed
 * later. ShowDetails first lets the base mark the report read. It then opens the technology info
 * form for technology and drawing reports, or moves the map to a raid location that is still open.
 * Teleport reports get codes but have no detail action here.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.AbTests;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
    public class ScientificReportItemContext : BaseReportContext
    {
        /// <summary>
        /// The explicit values are what gets stored in the inherited ReportType.
        /// </summary>
        public enum Type
        {
            TechnologyResearched = 0,
            DrawingPartResearched = 1,
            RaidLocationAdded = 2,
            TeleportSuccess = 3,
            TeleportFailed = 4,
        }

        /// <summary>
        /// Set only for RaidLocationAdded messages that carry an id. ShowDetails looks the location
        /// up again by this id, so it sees the current state.
        /// </summary>
        private long _locationId;

        public readonly BoolProperty WizardTarget = new BoolProperty();
        public readonly BoolProperty IsSimple = new BoolProperty();
        public readonly IntProperty TechId = new IntProperty();
        public readonly LocationAvatarContext RaidLocationAvatarContext = new LocationAvatarContext();

        public override void Set(Parameters value)
        {
            base.Set(value);
            if (value == null)
            {
                return;
            }

            MessageBody body = value.Message.Body;
            // IsSimple is false only for RaidLocationAdded, and ShowDetails requires it to be
            // false before taking the map path.
            IsSimple.Set(
                !(body.TypeId ==
                  MessageTypeId.RaidLocationAdded));
            switch (body.TypeId)
            {
                
                case MessageTypeId.TechnologyResearched:
                    ReportType.Set((int) Type.TechnologyResearched);
                    // Without a technology id, TechId keeps its earlier value.
                    if (body.TechnologyId.HasValue)
                    {
                        TechId.Set(body.TechnologyId.Value);
                    }
                    break;
                case MessageTypeId.DrawingPartResearched:
                    // WizardTarget is true only for drawing part type 1176. The technology id is
                    // taken from static data for that drawing type.
                    WizardTarget.Set(body.DrawingPart.TypeId ==
                                     1176);
                    ReportType.Set((int) Type.DrawingPartResearched);
                    TechId.Set(StaticData.GetTechnologyForDrawing(body.DrawingPart.TypeId).Id);
                    break;
                case MessageTypeId.RaidLocationAdded:
                    ReportType.Set((int) Type.RaidLocationAdded);
                    if (body.RaidLocationId.HasValue)
                    {
                        _locationId = body.RaidLocationId.Value;
                        RaidLocation location;
                        // FirstOrDefault gives null when no location has this id, and that null is
                        // passed on to the avatar.
                        using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
                        {
                            location = user.Raids.Locations
                                           .FirstOrDefault(
                                               loc =>
                                               loc.Id == _locationId);
                        }
                        RaidLocationAvatarContext.Set(location);
                    }
                    break;
                case MessageTypeId.TeleportationSucceeded:
                    ReportType.Set((int) Type.TeleportSuccess);
                    break;
                // Three different failure message types share the TeleportFailed code.
                case MessageTypeId.TeleportationFailed:
                case MessageTypeId.TeleportationTargetHasMoved:
                case MessageTypeId.TeleportationTargetIsInactive:
                    ReportType.Set((int) Type.TeleportFailed);
                    break;
            }
        }

        public override void ShowDetails()
        {
            base.ShowDetails();
            // Technology and drawing reports share the TechId path: the OpenAdviser client quest
            // completion is attempted, then the tech info form opens.
            if (ReportType.Value == (int) Type.TechnologyResearched ||
                ReportType.Value == (int) Type.DrawingPartResearched)
            {
              
                using (UserReadContext user = AppModel.ReadUser())
                {
                    QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAdviser, 4);
                }
                AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(TechId.Value));
            }
            else if (!IsSimple && ReportType.Value == (int) Type.RaidLocationAdded)
            {
                RaidLocation location;
                using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
                {
                    location = user.Raids.Locations
                                   .FirstOrDefault(loc =>
                                                   loc.Id == _locationId);
                }

                // Only an existing, unclosed location moves the map and closes the current form. A
                // missing or closed location shows an alert instead.
                if (location != null && !location.Closed)
                {
                    AppViewModel.MainScene.OpenMap(location.MapPos, GlobalMapContext.GlobalMapStates.Normal);
                    AppViewModel.Forms.Close();
                }
                else
                {
                    AppViewModel.Dialogs.OpenMessageBox(
                        Localizer.Instance.Localize("controls-reportItem-raidLocationIsClosedAlert"),
                        DialogResult.Ok,
                        true);
                }
            }
        }
    }
}
