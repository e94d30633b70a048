namespace Assets.Model.Base.Gameplay.ControllersDescriptions.Alliance
{
    /// <summary>
    /// Describes a kind of controller: the upgrade chain it belongs to and its type.
    /// </summary>
    public abstract class ControllerDescription
    {
        public abstract UpgradeChainType ChainType { get; }

        public abstract ControllerType ControllerType { get; }

        /// <summary>
        /// Whether a system may hold only one controller of this kind.
        /// </summary>
        public virtual bool MustBeSinglePerSystem
        {
            get { return false; }
        }
    }

    public enum UpgradeChainType
    {
        Alliance
    }

    public enum ControllerType
    {
        AllianceInfrastructure
    }

    /// <summary>
    /// Settings of an alliance controller beyond its description.
    /// </summary>
    public class AllianceControllerExtras
    {
    }

    public class AuctionSettings
    {
    }

    /// <summary>
    /// Base of the gift calculators: the extras of the controller and the gift percent.
    /// </summary>
    public abstract class AbstractGiftsCalculator
    {
        protected readonly AllianceControllerExtras Extras;
        protected readonly int Percent;

        protected AbstractGiftsCalculator(AllianceControllerExtras extras, int percent)
        {
            Extras = extras;
            Percent = percent;
        }
    }
}
