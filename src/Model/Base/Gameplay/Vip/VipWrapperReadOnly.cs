/*
 * Gives read access to the user's VIP data stored in the game data. Each getter returns 0 or null
 * when the user has no VIP data. Every bonus getter reads the static level info through
 * ActiveLevelInfo, so every bonus is zero while no VIP period is set. The two events are declared
 * here and are enqueued by the editing subclass.
 */
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Gameplay.Vip.Data;

namespace Assets.Model.Base.Gameplay.Vip
{
    /// <summary>
    /// The user's VIP level and period. The bonuses of the level count only while a VIP period is
    /// active.
    /// </summary>
    public abstract class VipWrapperReadOnly
    {
        public readonly UserEvent VipLevelChanged = new UserEvent("Vip.VipLevelChanged");
        public readonly UserEvent VipActiveStateChanged = new UserEvent("Vip.VipActiveStateChanged");

        protected readonly UserGameData GameData;

        protected VipWrapperReadOnly(User user)
        {
            // The game data reference is taken once here; Data reads VipData from it on every
            // call, so a VipData replaced later is still seen.
            GameData = user.GameData.MustBeUpdatable();
        }

        public UserVipData Data
        {
            get { return GameData.VipData; }
        }

        public bool HasData
        {
            get { return Data != null; }
        }

        /// <summary>
        /// Set on sign-in when the level rose while the user was away; cleared once shown.
        /// </summary>
        public bool LevelUpOnSignIn { get; set; }

        public int VipLevel
        {
            // A null stored level reads as 0, the same value as for a user with no VIP data.
            get { return HasData ? Data.VipLevel.GetValueOrDefault() : 0; }
        }

        public int VipPoints
        {
            get { return HasData ? Data.VipPoints : 0; }
        }

        public int VipPointsToAddNext
        {
            get { return HasData ? Data.VipPointsToAddNext : 0; }
        }

        public int DaysInSerie
        {
            get { return HasData ? Data.DaysInSerie : 0; }
        }

        public VipState ActiveState
        {
            get { return HasData ? Data.ActiveState : null; }
        }

        /// <summary>
        /// The static info of the current level while a period is active, else null.
        /// </summary>
        protected VipLevelInfo ActiveLevelInfo
        {
            get
            {
                // Only the presence of an active state is checked, not whether its EndTime has
                // passed.
                if (ActiveState == null || StaticData.Current.VipData == null) return null;
                return StaticData.Current.VipData.GetVipLevelInfo(VipLevel);
            }
        }

        /// <summary>
        /// Production bonus in percent per resource.
        /// </summary>
        public Resources GetResourcesMiningBonus()
        {
            var info = ActiveLevelInfo;
            // Without level info the bonus is an empty Resources. With it, the first slot stays 0
            // and the next three carry the credit, uranium and titanite percentages.
            return info == null
                ? new Resources()
                : new Resources(0, info.CreditsProductionAcceleration, info.UraniumProductionAcceleration, info.TitaniteProductionAcceleration);
        }

        public double GetSpeedBonus()
        {
            var info = ActiveLevelInfo;
            // Each bonus getter returns 0 when ActiveLevelInfo is null.
            return info == null ? 0 : info.SpeedBonus;
        }

        public double GetRaidSpeedBonus()
        {
            var info = ActiveLevelInfo;
            return info == null ? 0 : info.RaidSpeedBonus;
        }

        public double GetCapacityBonus()
        {
            var info = ActiveLevelInfo;
            return info == null ? 0 : info.CapacityBonus;
        }

        public double GetAttackBonus()
        {
            var info = ActiveLevelInfo;
            return info == null ? 0 : info.AttackBonus;
        }

        public double GetDeffenseBonus()
        {
            var info = ActiveLevelInfo;
            return info == null ? 0 : info.DefenseBonus;
        }

        public int GetCaravanCapacityBonus()
        {
            var info = ActiveLevelInfo;
            return info == null ? 0 : info.CaravanCapacityBonus;
        }

        public int GetRobberyCounterBonus()
        {
            var info = ActiveLevelInfo;
            return info == null ? 0 : info.RobberyCountBonus;
        }
    }
}
