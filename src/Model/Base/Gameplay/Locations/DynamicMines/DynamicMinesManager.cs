/*
 * Keeps the dynamic mines configuration and resource coefficients from the latest sign-in result.
 * Its getters return fallback values until Update supplies them.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Login;

namespace Assets.Model.Base.Gameplay.Locations.DynamicMines
{
    public class DynamicMinesManager
    {
        private DynamicMinesConfiguration _configuration;

        private Resources _dynamicMinesResourcesCoeffs;

        public DynamicMinesManager()
        {
        }

        public void Update(SignInResultDto dto)
        {
            // Both fields are replaced together. A null in the result puts the getters back on
            // their fallbacks.
            _configuration = dto.DynamicMinesConfiguration;
            _dynamicMinesResourcesCoeffs = dto.DynamicMineResourcesCoeff;
        }

        public double GetMiningDelayHours()
        {
            // Without configuration the delay is -1, while the limit and timeout getters below
            // return 0.
            if (_configuration == null)
                return -1;

            return _configuration.MiningDelayHours;
        }

        public Resources GetDynamicMinesResourcesCoeffs()
        {
            if (_dynamicMinesResourcesCoeffs == null)
                return null;

            // Returns the result of Clone rather than the stored instance.
            return _dynamicMinesResourcesCoeffs.Clone();
        }

        public int GetOccupiedMinesLimit()
        {
            if (_configuration == null)
                return 0;

            return _configuration.OccupiedMinesDefaultLimit;
        }

        public double GetFreeMineInactivityTimeoutHours()
        {
            if (_configuration == null)
                return 0;

            return _configuration.FreeMineInactivityTimeoutHours;
        }
    }
}
