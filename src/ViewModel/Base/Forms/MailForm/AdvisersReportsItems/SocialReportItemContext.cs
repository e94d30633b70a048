/*
 * Fills a social adviser report row for alliance and resource messages and sends a tap to the
 * matching form. Set keeps the message's alliance id and, for location notes, the map position.
 * ShowDetails later weighs the alliance id against the current user's alliance state to choose the
 * embassy alliance list, the embassy alliance info tab or the alliance description.
 * OnLocationImageClick uses the stored map position for resource reports.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.AllianceDescription;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Forms.Embassy.EmbassyItems;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
    public class SocialReportItemContext : BaseReportContext
    {
        public enum Type
        {
            ResourcesArrived = 0,
            AllianceAccepted = 1,
            AllianceDeclined = 2,
            AllianceAchievementCompleted = 3,
            AllianceRemoved = 4,
            AllianceRankChanged = 5
        }

        /// <summary>
        /// Null until a location note fills it. Set never clears it.
        /// </summary>
        private MapPos _locationMapPos;
        /// <summary>
        /// Copied from every message body and may be null. ShowDetails branches on whether it has a
        /// value.
        /// </summary>
        private long? _allianceId;

        public readonly AchieveItemContext AllianceAchievement = new AchieveItemContext();

        public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();

        public readonly ResourcesContext Resources = new ResourcesContext();

        public override void Set(Parameters value)
        {
            base.Set(value);
            if (value == null)
            {
                return;
            }

            _allianceId = value.Message.Body.AllianceId;

            switch (value.Message.Body.TypeId)
            {
                // Several message types share one code. Invites, accepted requests and added
                // members all map to AllianceAccepted, and the pairs below work the same way.
                // Unlisted types leave ReportType unchanged.
                case MessageTypeId.AllianceInvited:
                case MessageTypeId.AllianceRequestAccepted:
                case MessageTypeId.AllianceMemberAdded:
                    ReportType.Set((int) Type.AllianceAccepted);
                    break;
                case MessageTypeId.AllianceRequestDeclined:
                    ReportType.Set((int) Type.AllianceDeclined);
                    break;
                case MessageTypeId.AllianceAchievementCompleted:
                    ReportType.Set((int) Type.AllianceAchievementCompleted);
                    // The achievement is filled only when its type id exists. The level and
                    // alliance id are passed on as they are.
                    if (value.Message.Body.AllianceAchievementTypeId.HasValue)
                    {
                        AllianceAchievement.Set(value.Message.Body.AllianceAchievementTypeId.Value,
                                                value.Message.Body.AllianceAchievementLevel,
                                                _allianceId);
                    }
                    break;
                case MessageTypeId.AllianceRemoved:
                case MessageTypeId.AllianceMemberDeleted:
                    ReportType.Set((int) Type.AllianceRemoved);
                    break;
                case MessageTypeId.AllianceRankChanged:
                case MessageTypeId.AllianceMemberRankChanged:
                    ReportType.Set((int) Type.AllianceRankChanged);
                    break;
                case MessageTypeId.ResourcesArrived:
                    ReportType.Set((int) Type.ResourcesArrived);
                    Resources.Set(value.Message.Body.Resources, string.Empty);
                    break;
            }


            AdvisersReportHelper.Notes notes = AdvisersReportHelper.GetNotes(value.Message);

            // Avatars are chosen by priority: user note, location note, then raid location. Only
            // the location branch records a map position.
            if (notes.UserNote != null)
            {
                AvatarContext.Set(notes.UserNote);
            }
            else if (notes.LocationNote != null)
            {
                _locationMapPos = notes.LocationNote.MapPos;
                AvatarContext.Set(notes.LocationNote);
            }
            else if (notes.RaidLocation != null)
            {
                AvatarContext.Set(notes.RaidLocation);
            }
        }

        public override void ShowDetails()
        {
            base.ShowDetails();

            // Resource reports without an alliance id do nothing beyond the read mark. Any other
            // report without an alliance id leaves both flags false and so opens the embassy
            // alliance list.
            if (ReportType.Value == (int) Type.ResourcesArrived && !_allianceId.HasValue)
            {
                return;
            }

            bool isInAlliance = false;
            bool allianceIsDeleted = false;
            if (_allianceId.HasValue)
            {
                using (UserReadContext user = AppModel.ReadUser())
                {
                    isInAlliance = user.Alliance.HasAlliance;
                    // True when the user's alliance is the report's alliance, or when the cached
                    // note for the report's alliance has a deletion time. Example: a user in
                    // alliance 5 reading a report about 5 gets the embassy info tab. A user in 7
                    // reading about 5, with no deletion time, gets the description of 5.
                    allianceIsDeleted = user.Alliance.HasAlliance &&
                                        user.Alliance.Id == _allianceId.Value;
                    if (!allianceIsDeleted)
                    {
                        var allianceNote = AppModel.AllianceNotes[_allianceId.Value];
                        if (allianceNote != null && allianceNote.DeletionTime != null)
                        {
                            allianceIsDeleted = true;
                        }
                    }
                }
            }

            // Not being in any alliance is checked first and wins over the other two cases.
            if (!isInAlliance)
            {
                AppViewModel.Forms.Open(
                    FormType.EmbassyForm,
                    new EmbassyContext.State
                        {
                            TabToOpen = EmbassyContext.Tab.Alliances
                        });
            }
            else if (allianceIsDeleted)
            {
                AppViewModel.Forms.Open(
                    FormType.EmbassyForm,
                    new EmbassyContext.State
                        {
                            TabToOpen = EmbassyContext.Tab.AllianceInfo
                        });
            }
            else
            {
                AppViewModel.Forms.Open(
                    FormType.AllianceDescriptionForm,
                    new AllianceDescriptionContex.State
                        {
                            AllianceId = _allianceId.Value
                        });
            }
        }

        /// <summary>
        /// Only resource reports with a known location move the map. The form is then closed so the
        /// map is visible.
        /// </summary>
        public void OnLocationImageClick()
        {
            if (ReportType.Value != (int) Type.ResourcesArrived || _locationMapPos == null)
            {
                return;
            }

            AppViewModel.MainScene.OpenMap(_locationMapPos, GlobalMapContext.GlobalMapStates.Normal);
            AppViewModel.Forms.Close();
        }
    }
}
