using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.Radar;

namespace Assets.ViewModel.Nords.Forms
{
    public class NordsRadarContext : RadarContext
    {
        /// <summary>
        ///     Конструктор без параметров.
        /// </summary>
        public NordsRadarContext()
        {
        }

        /// <summary>
        ///     Первоначальные установки формы.
        ///     Здесь используются закэшированные данные из <paramref name="user" />.
        /// </summary>
        /// <param name="user">Объект, содержащий данные пользователя.</param>
        protected override void Initialize(UserReadContext user)
        {
            base.Initialize(user);
            // Any starting tab other than the main one shows the battle menu title in place of the
            // base title.
            if (CurrentState != null && CurrentState.TabToOpen != Tab.BuildingInfo)
                TitleText.SetLocalizedValue("forms-raradForm-battleMenu");
        }

        /// <summary>
        /// Returns current tab for any user.
        /// </summary>
        /// <param name="user">Current user.</param>
        protected override int GetCurrentTab(UserReadContext user)
        {
            // The tab comes only from the state the form was opened with, whatever the user data
            // is, so CurrentState must be set before this is called.
            return (int)CurrentState.TabToOpen;
        }

    }
}
