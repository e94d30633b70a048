using System;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Network.GameServer.Managers
{
    public class RequestResponseManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long KnownUserNotesRefreshTimeoutMs;
        public DateTime KnownUserNotesLastUpdateTime;
        public DateTime SessionStartTime;

        private volatile bool _fullRefresh;
        public void SetFullRefresh()
        {
            _fullRefresh = true;
        }

        /// <summary>
        /// Purge calls take pending local changes out of the user state; if the request fails,
        /// UndoRequestDto must put them back or they are lost.
        /// </summary>
        public void InitRequestDto(RequestDto dto)
        {
            using (UserEditContext userContext = AppModel.EditUser())
            {
                //server time and revision manager
                DateTime utcNow = AppModel.ServerTime.UtcNow;
                dto.KnownUserRevision = userContext.Revision;
                dto.KnownServerTime = utcNow;

                // The timestamp is set when the request is built, not when the answer arrives, so
                // the same request is not repeated by every call in between.
                if (IsRefreshKnownUserNotesNeeded(utcNow))
                {
                    KnownUserNotesLastUpdateTime = utcNow;
                    dto.RefreshRequests = new RequestDto.RefreshRequestsDto
                    {
                        RefreshKnownUserNotes = true
                    };
                }

                // In-game time since session start, e.g. start 10:00:00, now 10:05:30 gives 330000
                // ms.
                long nowTimeMs = (long) (utcNow - SessionStartTime).TotalMilliseconds;
                dto.CurrentUserSessionStartTime = SessionStartTime;
                dto.CurrentUserSessionInGameTimeMs = nowTimeMs;

                //messages request
                dto.MessagesMarkAsReadIds = userContext.Messages.PurgeReadMessages();
                dto.MessagesRemoveIds = userContext.Messages.PurgeRemovedMessages();
                dto.GlobalMessagesMarkAsReadIds = userContext.Messages.PurgeReadGlobalMessages();

                //resources 
                dto.ClickedResourceBuildingIds = userContext.Sector.PurgeClickedBuildings();

                //quests
                dto.KnownQuestIds = userContext.Quests.GetKnownQuestsIds();

                //messages
                dto.LastKnownMessageId = userContext.Messages.Repository.LastKnownMessageId;

                //users
                dto.FavoriteUsers = userContext.KnownUsers.GetChangedFavoriteUsers();

                //settings
                dto.UpdatedSettings = userContext.GameSettings.GetIfDirty();

                //chat
                dto.UpdatedChatSettings = userContext.ChatSettings.GetIfDirty();

                //force full User refresh
                dto.IsForceRefresh = _fullRefresh;
            }
        }

        /// <summary>
        /// Returns false only after a partial refresh with normalization; true otherwise, including
        /// when the known revision is already current.
        /// </summary>
        public bool ProcessResponseDto(ResponseDto dto)
        {
            if (!AppModel.IsActive || dto == null)
            {
                return true;
            }

            //server time and revision manager
            AppModel.ServerTime.UtcNow = dto.ServerTime;

            //server settings
            AppModel.Settings.GameServer.UserRefreshTimeoutSec = (int) (dto.RefreshTimeoutMs/1000L);

            //notes
            KnownUserNotesRefreshTimeoutMs = dto.RefreshUserNoteTimeoutMs;
            if (dto.RefreshResults != null
                && dto.RefreshResults.UserNotes != null)
            {
                AppModel.UserNotes.Update(dto.RefreshResults.UserNotes);
                KnownUserNotesLastUpdateTime = dto.ServerTime;
            }

            using (UserEditContext userContext = AppModel.EditUser())
            {
                //quests
                if (dto.Quests != null)
                {
                    userContext.Quests.Update(dto.Quests);
                }

                //messages
                if (dto.Messages != null || dto.MessagesCountByGroup != null)
                {
                    userContext.Messages.Repository.Update(dto.MessagesCountByGroup, dto.Messages);
                }

                //check full User refresh
                bool fullRefresh = _fullRefresh && dto.UserGameData != null;

                //check revision
                if (dto.UserRevision == 0 || userContext.Revision >= dto.UserRevision)
                {
                    if (!fullRefresh)
                    {
                        return true;
                    }
                }

                //partial refresh with normalization
                if (dto.UserGameData == null
                    && userContext.RawGameData.UpdateOnPartialUserRefresh(dto.UserRevision, dto.UserNormalizationTime))
                {
                    Normalizer.Normalize(userContext);
                    return false;
                }

                //full refresh
                if (dto.UserGameData != null)
                {
                    // Cleared only once full data has actually arrived, so a reply without it
                    // keeps the request pending.
                    _fullRefresh = false;
                    userContext.UpdateOnFullUserRefresh(dto.UserGameData);
                    // The full data replaces local state, so pending local changes are applied
                    // again on top of it.
                    ApplyRequestChanges(userContext);
                    AppModel.UserNotes.Update(userContext, dto.UserGameData);
                }

                //normalization
                Normalizer.Normalize(userContext);

                //load notes
                LoadNotes(userContext);

                //debug
                Log.Warn("Full User Refresh");

                return true;
            }
        }

        /// <summary>
        /// Applies pending local changes back on top of freshly loaded user data.
        /// </summary>
        public void ApplyRequestChanges(UserEditContext user)
        {
            user.Messages.ApplyReadMessages();
            user.Messages.ApplyDeletedMessages();
            user.Messages.ApplyReadGlobalMessages();
            user.KnownUsers.ApplyFavoriteUsers();
            user.Sector.ApplyClickedBuildings();
            user.GameSettings.ApplySettings();
        }

        /// <summary>
        /// Returns purged changes after a failed request so the next request sends them again.
        /// Settings and chat settings are not restored here.
        /// </summary>
        public void UndoRequestDto(RequestDto dto)
        {
            if (!AppModel.IsActive || dto == null)
            {
                return;
            }
            using (UserEditContext user = AppModel.EditUser())
            {
                //messages request
                if (dto.MessagesMarkAsReadIds != null)
                {
                    user.Messages.UndoPurgeReadMessages(dto.MessagesMarkAsReadIds);
                }
                if (dto.MessagesRemoveIds != null)
                {
                    user.Messages.UndoPurgeRemovedMessages(dto.MessagesRemoveIds);
                }

                //resources
                if (dto.ClickedResourceBuildingIds != null)
                {
                    user.Sector.UndoPurgeClickedBuildings(dto.ClickedResourceBuildingIds);
                }

                //global messages
                if (dto.GlobalMessagesMarkAsReadIds != null)
                {
                    user.Messages.UndoPurgeReadGlobalMessages(dto.GlobalMessagesMarkAsReadIds);
                }

                //users
                if (dto.FavoriteUsers != null)
                {
                    user.KnownUsers.UndoPurgeModifiedUsers(dto.FavoriteUsers);
                }
            }
        }

        /// <summary>
        /// Requests notes only for known users, alliances and locations not cached yet; no command
        /// is sent when all are cached.
        /// </summary>
        private void LoadNotes(UserEditContext user)
        {
            var usersToLoad = user.KnownUsers.GetKnownUserIds().Where(userId => !AppModel.UserNotes.Contains(userId))
                .ToList();
            var alliancesToLoad = user.KnownUsers.GetKnownAllianceIds()
                .Where(allianceId => !AppModel.AllianceNotes.Contains(allianceId)).ToList();
            var towersToLoad = user.KnownUsers.GetKnownLocationIds()
                .Where(towerId => !AppModel.LocationNotes.Contains(towerId)).ToList();
            if (usersToLoad.Count > 0 || alliancesToLoad.Count > 0 || towersToLoad.Count > 0)
            {
                new GetNotesCmd(usersToLoad, alliancesToLoad, towersToLoad, withOccupatns: true,
                    withAllianceOwners: true, withAllMatchingAlliances: true)
                    .Execute();
            }
        }

        /// <summary>
        /// A clock that moved back before the last update always forces a refresh.
        /// </summary>
        private bool IsRefreshKnownUserNotesNeeded(DateTime now)
        {
            if (now < KnownUserNotesLastUpdateTime)
            {
                return true;
            }
            var diff = new TimeSpan(now.Ticks - KnownUserNotesLastUpdateTime.Ticks);
            return diff.TotalMilliseconds >= KnownUserNotesRefreshTimeoutMs;
        }
    }
}
