using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    /// <summary>
    /// The server picks the academy; there is no input.
    /// </summary>
    public class AllianceJoinRandomAcademyCmd : UserCmd
    {
        public AllianceJoinRandomAcademyCmd()
        {
            EventCategory = EventCategory.Alliance;
            Init("Alliance.JoinRandomAcademy");
        }
    }
}
