/*
 * Drives the scientific-adviser mail form, where a dropdown of filter keys chooses which report
 * type is listed. OnEnabled fills the dropdown, hooks MarkAsDirty to selection changes and
 * requests the newest scientific messages. Refresh then turns the dropdown index into
 * ScientificType, mirrors the index into DropDownIndex and reloads Reports through SetReports.
 */
using System;
using System.Collections.Generic;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Messages;
using Assets.Model.Base.Gameplay.Messages.Commands;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;

namespace Assets.ViewModel.Nords.Forms.Mail
{
    /// <summary>
    ///     Класс, отвечающий за сообщения разведцентра.
    /// </summary>
    public class NordsScientificMailContext : ScientificMailContext
    {
        #region Fields

        /// <summary>
        /// Filter keys built once by FetchFilters and then reused; their order fixes the dropdown
        /// indices that Refresh maps to report types.
        /// </summary>
        private List<string> _filters;

        #endregion
        #region Private Methods

        /// <summary>
        ///     Попытка получить список фильтров сообщений разведцентра
        /// </summary>
        /// <returns></returns>
        private SmartIEnumerable<string> FetchFilters()
        {
            // Returns the cached list, so the teleport feature flag is read only on the first
            // call.
            if (null != _filters)
                return _filters;

            _filters = new List<string>
                {
                    "forms-mailForm-militaryFilter-all",
                    "forms-mailForm-scientificFilter-technologies",
                    "forms-mailForm-scientificFilter-raidLocations",
                };

            // The teleport filter becomes index 3 only when sector teleportation is enabled;
            // otherwise the list has indices 0 to 2.
            if (AppModel.Settings.Features.SectorTeleportation.Enabled)
                _filters.Add("forms-mailForm-scientificFilter-teleports");

            return _filters;
        }

        /// <summary>
        ///     Метод, загружающий сообщения разведцентра.
        /// </summary>
        /// <param name="user">Объект, содержащий данные пользователя.</param>
        protected override void SetReports(Model.Base.Gameplay.UserReadContext user)
        {
            // Uses the current ScientificType, so Refresh sets it before calling this.
            Reports.Set(MailHelper.GetScientificMessagesList(user,
                                                             ScientificType,
                                                             Localizer.Instance.Localize("controls-textColorCode-timeColor")));
        }

        #endregion
        #region Public Methods

        /// <summary>
        ///     Конструктор без параметров.
        /// </summary>
        public NordsScientificMailContext()
        {

        }

        /// <summary>
        ///     Первоначальные установки формы.
        ///     Здесь используются закэшированные данные из <paramref name="user" />.
        /// </summary>
        /// <param name="user">Объект, содержащий данные пользователя.</param>
        protected override void Initialize(Model.Base.Gameplay.UserReadContext user)
        {
            DropDown.Set(FetchFilters(), 0,true);
        }

        /// <summary>
        ///     Вызывается, когда форма включается.
        /// </summary>
        protected override void OnEnabled()
        {
            // ScientificType cast to an integer is used as the selected index, so its numeric
            // values must follow the filter order used in Refresh.
            DropDown.Set(FetchFilters(), (Int32) ScientificType,true);
            DropDown.OnItemSelected += MarkAsDirty;

            // The form is marked dirty only if the command succeeds.
            new GetNewestMessagesCmd(AdviserTypeId.Scientific).IfOk(_ => MarkAsDirty()).Execute();
        }

        /// <summary>
        ///     Обработчик обновления формы.
        ///     Здесь используются закэшированные данные из <paramref name="user" />.
        /// </summary>
        /// <param name="user">Объект, содержащий данные пользователя.</param>
        protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
        {
            // An index outside 0 to 3 matches no case and leaves ScientificType unchanged.
            switch (DropDown.Index)
            {
                case 0:
                    ScientificType = MailHelper.ScientificReportsTypes.All;
                    break;
                case 1:
                    ScientificType = MailHelper.ScientificReportsTypes.Technologies;
                    break;
                case 2:
                    ScientificType = MailHelper.ScientificReportsTypes.RaidLocations;
                    break;
                case 3:
                    ScientificType = MailHelper.ScientificReportsTypes.Teleports;
                    break;
            }
            DropDownIndex.Set(DropDown.Index);

            SetReports(user);
        }
        #endregion
    }
}
