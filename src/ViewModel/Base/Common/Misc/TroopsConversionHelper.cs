using System;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class TroopsConversionHelper
    {
        #region Границы введенных значений
        /// <summary>
        /// Ограничение введенных значений.
        /// </summary>
        /// <param name="user">Требуется для расчетов.</param>
        /// <param name="troops">Список юнитов для изменения значений.</param>
        /// <param name="emitter">Требуется для расчетов.</param>
        /// <param name="selectedSot">Позиция в списке, с которой не будут меняться значения.</param>
        public static void RestrictrTroopsAmount(UserReadContext user, Collection<TroopItemContext> troops, Location emitter, int selectedSot)
        {
            double maxPower = emitter.GameData.TowerData.Antigen - TroopsParametersHelper.GetTroopsAntigen(user, troops);
            // Once the current troops use more than the tower limit, the remaining room is clamped
            // to zero, so the others can only be cut to nothing.
            var maxPowerValue = (maxPower >= 0) ? maxPower : 0;

            var unlimetedTroops = troops
                .Where(t => selectedSot < 0 || t.Id != selectedSot);

            foreach (var unit in unlimetedTroops)
            {
                unit.SendTroop.RestictMaxToopsAmount(user, maxPowerValue);
            }
        }
        #endregion

        #region Проверка валидности сконструированного набора войск
        /// <summary>
        /// Проверяет, можно ли запустить конвертацию по текущему набору войск.
        /// </summary>
        /// <param name="selectedTroops">Выбранный набор войск для конвертации.</param>
        /// <param name="isConversionInProgress">Вызов Converter-Proxy в данный момент не обработан.</param>
        public static bool CheckIsMutationAllowed(Troops selectedTroops, bool isConversionInProgress)
        {
            if (selectedTroops == null || isConversionInProgress)
            {
                return false;
            }

            if (!selectedTroops.IsEmpty)
            {
                return true;
            }

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitter-convertionTab-noTroopsWereSelected"), DialogResult.Ok);

            return false;
        }
        #endregion
    }
}
