/*
 * Watches the user's VIP level and opens the VIP level-up popup when the level changes or a
 * sign-in level-up flag is set. Initialize reads whether the feature is enabled and the starting
 * level; with the feature off, nothing is subscribed and Refresh returns at once.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Vip;
using Assets.Model.Base.Gameplay.Vip.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls.MainScene
{
    public class MainSceneVipContext : RefreshableContext
    {
        private int _currentLevel;
        private bool _openedVipLevelPopupAfterSignIn;
        private bool _enabled;

        protected override void Initialize(Model.Base.Gameplay.UserReadContext user)
        {
            _enabled = VipWrapper.VipFeatureEnabled(user);
            _currentLevel = user.Vip.VipLevel;
        }

        protected override void Subscribe(Model.Base.Gameplay.UserReadContext user)
        {
            if (_enabled)
            {
                Subscriber.Enable(user.Vip.VipLevelChanged);
            }
        }

        protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
        {
            if (!_enabled)
            {
                return;
            }

            // The stored level updates before the CanShowVipLevelUp check, so a change suppressed
            // there is not shown later.
            var oldLevel = _currentLevel;
            _currentLevel = user.Vip.VipLevel;

            if (!CanShowVipLevelUp(user))
            {
                return;
            }

            if ((!user.Vip.LevelUpOnSignIn) && (oldLevel == _currentLevel))
            {
                return;
            }

            // Clearing the sign-in flag makes that popup open only once.
            if (user.Vip.LevelUpOnSignIn)
            {
                user.Vip.LevelUpOnSignIn = false;
            }

            AppViewModel.Alerts.OpenSync(PopupType.VipLevelUpPopup, Model.Base.Gameplay.Static.StaticData.Current.VipData.GetVipLevelInfo(user.Vip.VipLevel));
        }

        /// <summary>
        /// Hook for subclasses; this base version always allows the popup.
        /// </summary>
        protected virtual bool CanShowVipLevelUp(UserReadContext user)
        {
            return true;
        }
    }
}
