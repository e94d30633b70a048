using Assets.Model.Base.Gameplay.Alliances.Data;

namespace Assets.Model.Base.Gameplay.Alliances
{
    /// <summary>
    ///  most of Alliance model parts are immutable and implement this interface
    /// </summary>
    public interface IAllianceWrapper
    {
        /// <summary>
        /// This binds the wrapper to its owning Alliance.
        /// </summary>
        void InitImpl(Alliance alliance);
    }
}
