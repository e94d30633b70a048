using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer.Dto;

namespace Assets.Model.Base.Network.GameServer.Managers
{
    public class AllianceRequestResponseManager
    {
        /// <summary>
        /// Sends the current alliance id and revision so the server can tell what the client
        /// already has.
        /// </summary>
        public void InitRequestDto(AllianceRequestDto dto)
        {
            using (UserReadContext user = AppModel.ReadUser())
            {
                dto.AllianceId = user.Alliance.Id;
                dto.KnownAllianceRevision = user.Alliance.Revision;
            }
        }

        /// <summary>
        /// Returns true when nothing needs redoing: inactive model, no dto, or the user not in an
        /// alliance. False only when in an alliance but no game data came back.
        /// </summary>
        public bool ProcessResponseDto(AllianceResponseDto dto)
        {
            if (!AppModel.IsActive || dto == null)
            {
                return true;
            }
            using (UserEditContext user = AppModel.EditUser())
            {
                if (!user.Alliance.UserInAlliance)
                {
                    return true;
                }
                if (dto.AllianceGameData == null)
                {
                    return false;
                }
                // A null name keeps the current one instead of clearing it.
                if (dto.Name != null)
                {
                    user.Alliance.Name = dto.Name;
                }
                user.UpdateOnFullAllianceRefresh(dto);
                user.Alliance.LoadNotes();
                UpdateMembersTroopsStats(user, dto);
                UpdateTowersTroopsStats(user, dto);
                return true;
            }
        }

        /// <summary>
        /// Only members present in the dicts are updated; others keep their previous stats.
        /// Last-week stats are optional.
        /// </summary>
        private void UpdateMembersTroopsStats(UserEditContext user, AllianceResponseDto dto)
        {
            if (dto.UserTroopsStats == null)
            {
                return;
            }
            foreach (AllianceMember member in user.Alliance.Membership.Members)
            {
                AllianceUserTroopsStats stats;
                if (dto.UserTroopsStats.TryGetValue(member.UserId, out stats))
                {
                    member.UserTroopsStats = stats;
                }
                if (dto.UserTroopsStatsLastWeek != null
                    && dto.UserTroopsStatsLastWeek.TryGetValue(member.UserId, out stats))
                {
                    member.UserTroopsStatsLastWeek = stats;
                }
            }
        }

        private void UpdateTowersTroopsStats(UserEditContext user, AllianceResponseDto dto)
        {
            if (dto.TowerUnitsStats == null)
            {
                return;
            }
            user.Alliance.Towers.TowerUserTroopsStats = dto.TowerUnitsStats;
        }
    }
}
