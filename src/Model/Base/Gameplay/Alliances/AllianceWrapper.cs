using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Gameplay.Alliances.Notes;

namespace Assets.Model.Base.Gameplay.Alliances
{
    /// <summary>
    /// Editable view of the user's alliance state; only one init or refresh command runs at a time,
    /// tracked by _cmd.
    /// </summary>
    public class AllianceWrapper : AllianceWrapperReadOnly
    {
        /// <summary>
        /// Milliseconds of Environment.TickCount within which a repeated init or refresh is
        /// skipped.
        /// </summary>
        public const int AllianceRefreshTimeOut = 30000;
        /// <summary>
        /// Starts at int.MaxValue so the first timeout check fails (TickCount is never at or past
        /// it) and the first request goes out.
        /// </summary>
        private volatile int _allianceRefreshTimeMs = int.MaxValue;
        private volatile int _allianceInitTimeMs = int.MaxValue;
        private volatile IGameCmd _cmd;

        public AllianceWrapper(Users.User user, UserWrapper wrapper)
            : base(user, wrapper)
        {
        }

        /// <summary>
        /// Does nothing until an alliance has been loaded; a response that arrives earlier is
        /// dropped.
        /// </summary>
        public void Update(UserEditContext user, AllianceResponseDto dto)
        {
            if (Alliance == null) return;

            Alliance.GameData.Update(user, dto.AllianceGameData);
            UpdateKnownAllianceData(user, dto.KnownAllianceData);
            // Room ids depend on the alliance data just updated, so this must come after the two
            // updates.
            AppModel.Chat.UpdateAllianceRoomIds();
        }

        private void UpdateKnownAllianceData(UserEditContext user, KnownAllianceData data)
        {
            if (data == null) return;

	        // Only members who can make diplomatic decisions see pending requests and non-active
	        // alliance states.
	        bool isMemberWithRights = user.Alliance.CurrentMember != null &&
	                                  user.Alliance.CurrentMember.CanMakeDiplomaticDecision;

	        // The first set of known data is stored whole without filtering; later updates are
	        // filtered by rights.
	        if (Alliance.GameData.KnownAllianceData == null)
	        {
		        user.Alliance.SetKnownAllianceData(data);
	        }
			else
			{
				Alliance.GameData.KnownAllianceData.KnownAllianceRequests = isMemberWithRights
					? data.KnownAllianceRequests
					: new List<KnownAllianceRequest>();

				Alliance.GameData.KnownAllianceData.Proposal = data.Proposal;

				if (isMemberWithRights)
				{
					Alliance.GameData.KnownAllianceData.KnownAlliances = data.KnownAlliances;
				}
				else
				{
					var alliances = new List<KnownAlliance>();
					// Alliances with no ActiveState are dropped, and the initiating and
					// terminating states are cleared on the kept ones. These are the same objects
					// from the response, not copies.
					foreach (KnownAlliance knownAlliance in data.KnownAlliances)
					{
						if (knownAlliance.ActiveState == null)
							continue;

						knownAlliance.InitiatingState = null;
						knownAlliance.TerminatingState = null;
						alliances.Add(knownAlliance);
					}
					Alliance.GameData.KnownAllianceData.KnownAlliances = alliances;
				}
			}
        }

        #region Structures

        /// <summary>
        /// The base class stores the editable wrappers, so these casts only hide the read-only
        /// types.
        /// </summary>
        public new MembershipWrapper Membership
        {
            get
            {
                return (MembershipWrapper)base.Membership;
            }
        }

        public new AlliancePermissionWrapper Permissions
        {
            get
            {
                return (AlliancePermissionWrapper)base.Permissions;
            }
        }

        public new AllianceTowerWrapper Towers
        {
            get
            {
                return (AllianceTowerWrapper)base.Towers;
            }
        }

        public new AllianceMissionWrapper Missions
        {
            get
            {
                return (AllianceMissionWrapper)base.Missions;
            }
        }

        public new AllianceChatWrapper Chat
        {
            get
            {
                return (AllianceChatWrapper) base.Chat;
            }
        }
        #endregion

        #region Base properties

        public long? UserAllianceId
        {
            get { return UserAllianceData.AllianceId; }
            set { UserAllianceData.AllianceId = value; }
        }

        public AllianceMemberRankId? UserRankId
        {
            get { return UserAllianceData.RankId; }
            set { UserAllianceData.RankId = value; }
        }

        public int TowerUpdatesToday
        {
            get { return UserAllianceData.TowerUpdatesToday; }
            set { UserAllianceData.TowerUpdatesToday = value; }
        }

        public string Name
	    {
		    get{ return Alliance.Name; }
		    set{ Alliance.Name = value; }
	    }

        public bool DeletionInProgress
	    {
		    get { return Alliance.GameData.DeletionInProgress; }
		    set { Alliance.GameData.DeletionInProgress = value; }
	    }

        public DateTime? DeletionTime
	    {
		    get { return Alliance.GameData.DeletionTime; }
		    set { Alliance.GameData.DeletionTime = value; }
	    }
        #endregion

        #region Functions
        public void AddUserInvitation(UserAllianceInvitation invitation)
        {
            UserAllianceData.Invitations.Add(invitation);
        }

        public void RemoveUserInvitation(long allianceId)
        {
            UserAllianceData.Invitations.RemoveAll(i => i.AllianceId == allianceId);
        }

        public void AddUserRequest(UserAllianceRequest request)
        {
            UserAllianceData.Requests.Add(request);
        }

        public void RemoveUserRequest(long allianceId)
        {
            UserAllianceData.Requests.RemoveAll(r => r.AllianceId == allianceId);
        }

        public void SetKnownAllianceData(KnownAllianceData data)
        {
            Alliance.GameData.KnownAllianceData = data;
        }

        public void SetAcademyData(AllianceAcademyData data)
        {
            Alliance.GameData.AcademyData = data;
        }

        public AllianceMessageData Message
        {
            get
            {
                return Alliance.GameData.MessageData;
            }
            set
            {
                Alliance.GameData.MessageData = value;
            }
        }
        #endregion

        #region Refreshing

        /// <summary>
        /// Skipped while a command is in flight. With no alliance and an id it loads; with an
        /// alliance and no id it clears; with a different id it reloads; otherwise it refreshes.
        /// </summary>
        public void RefreshAlliance()
        {
            if(_cmd != null)
                return;

            if (Alliance == null)
            {
                if (UserAllianceData.AllianceId != null)
                {
                    InitAlliance(UserAllianceData.AllianceId.Value);
                }
            }
            else
            {
                // The user has left: drop the loaded alliance and tell listeners.
                if(UserAllianceData.AllianceId == null)
                {
                    Alliance = null;
                    OnChanged.Enqueue();
                }
                else if(Alliance.Id != UserAllianceData.AllianceId.GetValueOrDefault() || !UserAllianceData.AllianceId.HasValue)
                {
                    // The id changed, so the old alliance is cleared before the new one loads.
                    Alliance = null;
                    InitAlliance(UserAllianceData.AllianceId.Value);
                }
                else
                {
                    UpdateAlliance();
                }
            }
        }

        private bool CheckUpdateTimeout()
        {
            int refreshTimeMs = _allianceRefreshTimeMs;
            return CheckTimeout(refreshTimeMs);
        }

        private bool CheckInitTimeout()
        {
            int refreshTimeMs = _allianceInitTimeMs;
            return CheckTimeout(refreshTimeMs);
        }

        /// <summary>
        /// True while fewer than AllianceRefreshTimeOut ms have passed since the given tick. For
        /// example, a stamp of 1000 with TickCount now 20000 gives true, and with TickCount at
        /// 31000 gives false. If TickCount has wrapped below the stamp, it returns false and the
        /// request is allowed.
        /// </summary>
        private bool CheckTimeout(int refreshTimeMs)
        {
            if (refreshTimeMs != int.MinValue)
            {
                int msNow = Environment.TickCount;
                if (msNow >= refreshTimeMs && msNow - refreshTimeMs < AllianceRefreshTimeOut)
                    return true;
            }
            return false;
        }

        private void UpdateAlliance()
        {
            if (CheckUpdateTimeout())
                return;

            // IfFinished clears _cmd on any outcome, so a failed refresh does not block later
            // ones.
            var cmd = new AllianceRefreshCmd().IfFinished(finishedCmd => _cmd = null);
            _cmd = cmd;
            // The stamp is set before Execute, so a call made during execution sees the timeout.
            _allianceRefreshTimeMs = Environment.TickCount;
            cmd.Execute();
        }

        private void InitAlliance(long allianceId)
        {
            if(CheckInitTimeout())
                return;

            // Without a cached note the segment is unknown and nothing is sent; a later call
            // retries once the note exists.
            AllianceNote note = AppModel.AllianceNotes[allianceId];
            if(note == null)
                return;

            var cmd = new GetAllianceCmd(note).IfOk(getAllianceCmd =>
                                     {
                                         var response = ((GetAllianceCmd)getAllianceCmd).Response;
                                         var dto = response.Dto;
                                         if (dto == null)
                                         {
                                             Log.Error("GetAllianceCmd: output is null");
                                             return;
                                         }

                                         var newAlliance = new Alliance
                                                               {
                                                                   Id = dto.AllianceId,
                                                                   Name = dto.Name,
                                                                   RatingValue = dto.RatingValue,
                                                                   RatingLevelPos = dto.RatingLevelPos,
                                                                   SegmentId = ((GetAllianceCmd)getAllianceCmd).Note.SegmentId,
                                                                   GameData = dto.AllianceData,
                                                               };

                                         // Known data and troop stats come in separate DTO fields
                                         // and are attached to GameData before the alliance is
                                         // published.
                                         if (newAlliance.GameData != null)
                                         {
                                             if (dto.KnownAllianceData != null)
                                             {
                                                 newAlliance.GameData.KnownAllianceData = dto.KnownAllianceData;
                                             }
                                             if (newAlliance.GameData.TowerData != null)
                                             {
                                                 newAlliance.GameData.TowerData.TowerUserTroopsStats = dto.TowerUnitsStats;
                                             }
                                             if (dto.UserTroopsStats != null && newAlliance.GameData.MembershipData != null && newAlliance.GameData.MembershipData.Members != null)
                                             {
                                                 foreach (AllianceMember member in newAlliance.GameData.MembershipData.Members)
                                                 {
                                                     if (member == null) continue;
                                                     AllianceUserTroopsStats ts;
                                                     // Members with no entry in the stats map keep
                                                     // whatever stats they already have.
                                                     if (dto.UserTroopsStats.TryGetValue(member.UserId, out ts))
                                                         member.UserTroopsStats = ts;
                                                     if (dto.UserTroopsStatsLastWeek != null && dto.UserTroopsStatsLastWeek.TryGetValue(member.UserId, out ts))
                                                         member.UserTroopsStatsLastWeek = ts;
                                                 }
                                             }
                                         }
                                         // Notes load inside the edit scope, after InitImpl has
                                         // set up the wrappers that LoadNotes reads.
                                         using (var user = AppModel.EditUser())
                                         {
                                             UpdatableUtils.Update(user, ref Alliance, newAlliance);
                                             ((IAllianceWrapper)this).InitImpl(newAlliance);
                                             LoadNotes();
                                         }
                                         AppModel.Chat.UpdateAllianceRoomIds();
                                     }).IfFinished(finishedCmd => _cmd = null);
            // As with refresh, the init stamp and _cmd are set before Execute.
            _allianceInitTimeMs = Environment.TickCount;
            _cmd = cmd;
            cmd.Execute();
        }

        public void LoadNotes()
        {
            // Only ids with no cached note are fetched, so repeated calls send nothing once all
            // notes are present.
            List<long> userIds = GetKnownUserIds().Where(userId => !AppModel.UserNotes.Contains(userId)).ToList();
            List<long> allianceIds = GetKnownAllianceIds().Where(allianceId => !AppModel.AllianceNotes.Contains(allianceId)).ToList();
            var occupiedTowerIds = Towers.OccupiedTowerIds;
            // Null means no towers need fetching.
            var towerIds = occupiedTowerIds == null || occupiedTowerIds.Count == 0
                               ? null
                               : occupiedTowerIds.Where(towerId => !AppModel.LocationNotes.Contains(towerId)).ToList();

            // Nothing is sent when every note is already cached.
            if (userIds.Count > 0 || allianceIds.Count > 0 || (towerIds != null && towerIds.Count > 0))
            {
                new GetNotesCmd(userIds, allianceIds, towerIds, true, true, true).Execute();
            }
        }
        #endregion
    }
}
