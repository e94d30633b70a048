/*
 * Alliance request and reply bodies. The request names the alliance and the revision the client
 * knows. The reply carries refresh timeouts, the name, game data, known-alliance data and troop
 * statistics for the current and last week plus per-tower stats. The generic forms add a typed
 * payload under "o".
 */
using Assets.Model.Base.Gameplay.Alliances;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Gameplay.Users.Notes;
using Json;

namespace Assets.Model.Base.Network.GameServer.Dto
{
    public class AllianceRequestDto
    {
        [Json("i")] public long AllianceId; // AllianceId
        [Json("r")] public long KnownAllianceRevision;
    }

    public class AllianceRequestDto<T> : AllianceRequestDto
    {
        [Json("o")] public T Value;
    }

    public class AllianceResponseDto
    {
        /// <summary>
        /// Same JSON keys and names as the refresh timeouts in ResponseDto.
        /// </summary>
        [Json("e")] public long RefreshTimeoutMs;
        [Json("f")] public long RefreshUserNoteTimeoutMs;

        [Json("n")] public string Name;
        [Json("d")] public AllianceGameData AllianceGameData;
        [Json("w")] public KnownAllianceData KnownAllianceData;
        [Json("m")] public System.Collections.Generic.Dictionary<long, AllianceUserTroopsStats> UserTroopsStats;
        [Json("b")] public System.Collections.Generic.Dictionary<long, AllianceUserTroopsStats> UserTroopsStatsLastWeek;
        /// <summary>
        /// Nested map: each outer long key holds its own long-keyed map of troop stats.
        /// </summary>
        [Json("z")] public System.Collections.Generic.Dictionary<long, System.Collections.Generic.Dictionary<long, AllianceUserTroopsStats>> TowerUnitsStats;
    }

    public class AllianceResponseDto<T> : AllianceResponseDto
    {
        [Json("o")] public T Value;
    }
}
