namespace Assets.ViewModel.Base.Common.Misc
{
    using System;
    using System.Linq;

    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Gameplay.Map;
    using Assets.Model.Base.Gameplay.Map.Commands;
    using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
    using Assets.Model.Base.Gameplay.Users.Notes;
    using Assets.Model.Base.Network.GameServer;

    using Assets.ViewModel.Base.Popups;
    using Assets.Model.Base.Gameplay;


    /// <summary>
    /// Хэлпер для телепортации
    /// </summary>
    public static class TeleportHelper
    {
        /// <summary>
        /// These two fields are not read or written anywhere in this class.
        /// </summary>
        private static Action<IGameCmd> _mapRefreshAndShowResultInfoAction;
        private static Action<IGameCmd> _showResultInfoAction;

        /// <summary>
        /// Получение текста по-умолчанию для заголовка попап-окна( подтверждение телепортации)
        /// </summary>
        /// <param name="isDirectedTeleportType"> Тип телепортации: прямая или случайная</param>
        /// <returns>Строка с загловком окна</returns>
        public static string GetActionPopupCaption(bool isDirectedTeleportType)
        {
            return Localizer.Instance.Localize(isDirectedTeleportType ? "popups-teleportActionPopup-header-directedTeleport" : "popups-teleportActionPopup-header-randomTeleport");
        }

        /// <summary>
        /// Получение текста "Обычная информация о телепортации"
        /// </summary>
        /// <param name="isDirectedTeleportType"> Тип телепортации: прямая или случайная</param>
        /// <returns>Строка с информацией о телепортации</returns>
        public static string GetGeneralTeleportInfo(bool isDirectedTeleportType)
        {
            return Localizer.Instance.Localize(isDirectedTeleportType ? "popups-teleportActionPopup-directedTeleport-generalInfo" : "popups-teleportActionPopup-randomTeleport-generalInfo");
        }

        /// <summary>
        /// Получение текста "Важная информация о телепортации"
        /// </summary>
        /// <param name="isDirectedTeleportType"> Тип телепортации: прямая или случайная</param>
        /// <returns>Строка с информацией о телепортации</returns>
        public static string GetImportantTeleportInfo(bool isDirectedTeleportType)
        {
            return Localizer.Instance.Localize(isDirectedTeleportType ? "popups-teleportActionPopup-directedTeleport-importantInfo" : "popups-teleportActionPopup-randomTeleport-importantInfo");
        }

        /// <summary>
        /// Проверка наличия предмета телепортации
        /// </summary>
        /// <param name="user"> Информация о пользователе</param>
        /// <param name="isRandom"> Тип телепортации: произвольная или конкретного сектора </param>
        /// <returns> Есть предмет или его нет</returns>
        public static bool CheckTeleportItemExistance(UserReadContext user, bool isRandom)
        {
            var idToSearch = isRandom ? BlackMarketItemId.SectorTeleportRandom : BlackMarketItemId.SectorTeleport;
            // Only one bought item of the matching type needs to exist; how many are held is not
            // counted.
            return !(user.BlackMarket.BoughtItems.FirstOrDefault(bmi => bmi.TypeId == idToSearch) == null);
        }

        /// <summary>
        /// Возвращает название сектора
        /// </summary>
        /// <param name="note">пометка</param>
        /// <returns>Название сектора</returns>
        public static string GetSectorName(UserNote note)
        {
            if (note == null)
            {
                return string.Empty;
            }

            // Inactive sectors, locked or free, are shown under the generic portal name rather
            // than the name stored on the note.
            switch (note.MapStateId)
            {
                case MapStateId.InactiveLocked:
                case MapStateId.InactiveFree:
                    return Localizer.Instance.Localize("popups-globalMapTeleport-portalName");
                default:
                    return note.SectorName;
            }                
        }

        /// <summary>
        /// Получает текст для попапа действий для наличия или отсуствия предмета телепортации
        /// </summary>
        /// <param name="type">Тип попапа</param>
        /// <returns>Возвращает локализованную строку</returns>
        public static string GetTeleportItemPopupInfoText(TeleportInfoType type)
        {
            switch (type)
            {
                case TeleportInfoType.ItemInfo:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-information");
                case TeleportInfoType.RandomTeleportResultInfo:
                case TeleportInfoType.DirectTeleportResultInfo:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-teleportationInProgressInfo");
                case TeleportInfoType.RandomTeleportTimeLimit:
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-teleportationUnavailableMessage-timeLimit");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Получает текст кнопки для закрытия попапа
        /// </summary>
        /// <param name="type">Тип попапа</param>
        /// <returns>Возвращает локализованную строку</returns>
        public static string GetTeleportItemPopupButtonText(TeleportInfoType type)
        {
            // The item info popup offers a cancel button, while the result and time-limit popups
            // only confirm with OK.
            switch (type)
            {
                case TeleportInfoType.ItemInfo:
                    return Localizer.Instance.Localize("global-app_cancel");
                case TeleportInfoType.RandomTeleportResultInfo:
                case TeleportInfoType.DirectTeleportResultInfo:
                case TeleportInfoType.RandomTeleportTimeLimit:
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    return Localizer.Instance.Localize("global-app_ok");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Получает текст для заголовка попапа действий для наличия или отсуствия предмета телепортации
        /// </summary>
        /// <param name="type">Тип попапа</param>
        /// <returns>Возвращает локализованную строку</returns>
        public static string GetTeleportItemPopupCaptionText(TeleportInfoType type)
        {
            switch (type)
            {
                // The missing-item case and both cooldown cases share the "unavailable" caption;
                // only the two result types say it is in progress.
                case TeleportInfoType.ItemInfo:
                case TeleportInfoType.RandomTeleportTimeLimit:
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-caption-teleportationIsUnavailable");
                case TeleportInfoType.RandomTeleportResultInfo:
                case TeleportInfoType.DirectTeleportResultInfo:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-caption-teleportationInProgress");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Проверяет доступность возможности телепортации
        /// </summary>
        /// <param name="user">информация о текущем пользователе</param>
        /// <returns>Доступна телепортация или нет</returns>
        public static bool CheckTeleportationAvailability(UserReadContext user)
        {
            // Teleporting is allowed only while the map is in the Normal state; in any other state
            // the user sees a message that the sector is moving, and the check fails.
            if (user.Map.StateId == MapStateId.Active)
            {
                return true;
            }
            
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-teleportAction-newTeleportationUnavailable-currentSectorIsMoving"), DialogResult.Ok, true, null, null, null);
            return false;
        }

        /// <summary>
        /// Проверяет, истекло ли время телепортации
        /// </summary>
        /// <param name="user">Запись о текущем пользователе</param>
        /// <param name="isDirectedTeleportType">тип телепортации</param>
        /// <returns>Истекло ли время телепортации</returns>
        public static bool CheckTeleportTimeLimitAvailability(UserReadContext user, bool isDirectedTeleportType)
        {
            bool isTimeLimitExpired;

            if (isDirectedTeleportType)
            {
                var timeToDT = user.Map.TimeToNextDirectTeleportation;
                // A missing cooldown counts as expired, as does a remaining time of zero or below.
                isTimeLimitExpired = timeToDT == null || timeToDT.Value.TotalSeconds <= 0;
            }
            else
            {
                var timeToRT = user.Map.TimeToNextRandomleportation;
                isTimeLimitExpired = timeToRT == null || timeToRT.Value.TotalSeconds <= 0;
            }

            if (isTimeLimitExpired)
            {
                return true;
            }

            // When the cooldown is still running, the unavailable popup opens with the matching
            // time-limit type so it can show the remaining time.
            var infoType = isDirectedTeleportType ? TeleportInfoType.DirectedTeleportTimeLimit : TeleportInfoType.RandomTeleportTimeLimit;
            AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup, new TeleportationUnavailablePopupContext.State { InfoType = infoType });

            return false;
        }

        /// <summary>
        /// Получает время до следующей телепортации
        /// </summary>
        /// <param name="user">информация о текущем пользователе</param>
        /// <param name="teleportInfoType">тип телепортации</param>
        /// <returns>Время до телепортации</returns>
        public static System.TimeSpan? GetTimeToNextTeleportation(UserReadContext user, TeleportInfoType teleportInfoType)
        {
            // Only the two time-limit types have a cooldown; any other popup type gets null.
            switch (teleportInfoType)
            {
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    return user.Map.TimeToNextDirectTeleportation;
                case TeleportInfoType.RandomTeleportTimeLimit:
                    return user.Map.TimeToNextRandomleportation;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Изменяет координаты центра сектора
        /// </summary>
        /// <param name="targetNote">пометка</param>
        /// <param name="isDirectedTeleportType">тип телепортации</param>
        public static void ChangeMapPosition(UserNote targetNote, bool isDirectedTeleportType)
        {
            if (isDirectedTeleportType)
            {
                // A directed teleport without a target note or position sends no command and gives
                // no feedback.
                if (targetNote != null && targetNote.MapPos != null)
                {
                    new TeleportCmd(targetNote.Id, targetNote.MapPos)
                        .IfOk(cmd =>
                            {
                                // The map is refreshed before the result popup opens, so the
                                // sector appears at its new place behind it; this refresh happens
                                // only after a successful command.
                                AppViewModel.MainScene.Context.GlobalMap.RefreshMap();
                                AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup, new TeleportationUnavailablePopupContext.State { InfoType = TeleportInfoType.DirectTeleportResultInfo });
                            })
                        .Execute();
                }
            }
            else
            {
                // A random teleport sends no target; the map is not refreshed here, and only the
                // result popup opens.
                new TeleportCmd(true)
                    .IfOk(cmd =>
                        {
                            AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup, new TeleportationUnavailablePopupContext.State { InfoType = TeleportInfoType.RandomTeleportResultInfo });
                        })
                    .Execute();
            }
        }

        /// <summary>
        /// Локализованный длинный текст для описания предмета телепортации
        /// </summary>
        /// <param name="isDirectedTeleportType">тип телепортации</param>
        /// <returns>текст</returns>
        public static string GetTeleportItemDescriptionText(bool isDirectedTeleportType)
        {
            string text = Localizer.Instance.Localize("forms-blackMarket-items-teleports-allowedUsageFrequency");
            // The delay comes from day counts, e.g. a setting of 7 gives a TimeSpan of seven days,
            // formatted in full form.
            TimeSpan ts = TimeSpan.FromDays(isDirectedTeleportType ? Assets.Model.Base.AppModel.Settings.Features.SectorTeleportation.RegularTeleportationDelayDays : Assets.Model.Base.AppModel.Settings.Features.SectorTeleportation.RandomTeleportationDelayDays);
            // A missing localization returns empty, so string.Format is skipped and never runs on
            // an empty format.
            string localizedText = string.IsNullOrEmpty(text) ? string.Empty : string.Format(text, FormatHelper.GetDateTimeString(ts, DateFormatModes.Full, false, false, true, false));
            return localizedText;
        }
    }
}
