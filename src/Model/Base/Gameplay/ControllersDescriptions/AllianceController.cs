/*
 * Describes the alliance infrastructure controller. It reports the Alliance upgrade chain and the
 * AllianceInfrastructure controller type, and it requires a single instance per system. It carries
 * extras data and auction settings.
 */
using System.Runtime.Serialization;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.ControllersDescriptions;
using Assets.Model.Base.Gameplay.ControllersDescriptions.Alliance;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.ControllersDescriptions
{
    [DataContract]
    public class AllianceController : ControllerDescription
    {
        /// <summary>
        /// AllianceGiftsCalculator passes this object to its base calculator, so gift results for
        /// an alliance come from here.
        /// </summary>
        public readonly AllianceControllerExtras Extras = new AllianceControllerExtras();

        /// <summary>
        /// Flagged with IgnoreDataMember, so serializers that honor that attribute leave it out.
        /// </summary>
        [IgnoreDataMember]
        public readonly AuctionSettings AuctionSettings = new AuctionSettings();

        public override UpgradeChainType ChainType
        {
            get { return UpgradeChainType.Alliance; }
        }

        public override ControllerType ControllerType
        {
            get { return ControllerType.AllianceInfrastructure; }
        }

        public override bool MustBeSinglePerSystem
        {
            get { return true; }
        }
    }
}
