/*
 * Drives the session chest icon on the main scene. OnEnabled and OnDisabled attach and detach
 * MarkAsDirty on the scene's SectorActive change, so toggling the sector marks this context dirty.
 * Chest changes from the model are tracked through Subscribe. Refresh marks the icon available,
 * then either sets State to None while the sector is inactive, or computes the wait against
 * normalized time and picks Waiting or RewardAvailable.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector
{
    public class SessionChestLoyaltyIconContext : RefreshableContext
    {
        #region Fields

        public readonly BoolProperty IsAvaliable = new BoolProperty();
        public readonly BoolProperty TimerVisible = new BoolProperty();
        public readonly StringProperty TimerValue = new StringProperty();

        public readonly Property<SessionChestState> State = new Property<SessionChestState>();

        #endregion

        #region RefreshableContext

        /// <summary>
        /// TryGetContext may return null, so the handler is attached only when a main scene context
        /// exists. OnDisabled mirrors this so the handler does not stay attached.
        /// </summary>
        protected override void OnEnabled()
        {
            var mainScene = AppViewModel.MainScene.TryGetContext();
            if (mainScene != null)
                mainScene.SectorActive.OnChange += MarkAsDirty;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.SessionChest.ChestChanged);
        }

        protected override void OnDisabled()
        {
            var mainScene = AppViewModel.MainScene.TryGetContext();
            if (mainScene != null)
                mainScene.SectorActive.OnChange -= MarkAsDirty;
        }

        protected override void Refresh(UserReadContext user)
        {
            // With the feature off or no chest data, the method returns before touching any
            // property, so earlier values stay as they were.
            if (!AppModel.Settings.Features.SessionChestEnabled  || !user.SessionChest.HasData)
                return;

            IsAvaliable.Set(true);

            if (!AppModel.Settings.Features.SessionChestEnabled ||
                    !AppViewModel.MainScene.Context.SectorActive)
            {
                Subscriber.DisableOnNormalized();
                State.Set(SessionChestState.None);
                return;
            }

            // Normalization updates are enabled only on the path that shows a countdown; the
            // inactive branch above disables them.
            Subscriber.EnableOnNormalized(user);
         
            // Example: a finish time five minutes ahead of normalized time gives 300 seconds,
            // which is busy, so the state is Waiting with a visible timer. A finish time at or
            // before normalized time gives RewardAvailable with an empty, hidden timer.
            var timeleft = user.SessionChest.NextChestFinishTime - user.Normalization.Time;
            var busy = timeleft.TotalSeconds > 0;
            TimerValue.Set(busy ? timeleft.GetDateTimeString() : string.Empty);
            TimerVisible.Set(busy);

            State.Set(busy ? SessionChestState.Waiting : SessionChestState.RewardAvailable);
        }

        #endregion

        #region Nested

        /// <summary>
        /// None is -1, so Waiting and RewardAvailable take the values 0 and 1.
        /// </summary>
        public enum SessionChestState { None = -1, Waiting, RewardAvailable }

        #endregion

        #region Events

        public void OnClick()
        {
            AppViewModel.Popups.Open(PopupType.SessionChestLoyaltyPopup);
        }

        #endregion
    }
}
