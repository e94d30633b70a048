/*
 * Base for loading-screen contexts that follow game loading progress. Enabling the context
 * subscribes HandleStatus to GlobalEventGameLoadingProgress synchronously, and disabling
 * unsubscribes it, so subclasses need only implement HandleStatus.
 */
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Data;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;

namespace Assets.ViewModel.Base.Common
{
	public abstract class BaseLoadingContext : SimpleContext
	{
		protected sealed override void OnEnabled()
		{
			StaticEvent.SubscribeSync<GlobalEventGameLoadingProgress>("GameLoadingStatusNotifier", HandleStatus);
		}

		protected sealed override void OnDisabled()
		{
			StaticEvent.Unsubscribe<GlobalEventGameLoadingProgress>(HandleStatus);
		}


		public virtual void Init() { }

		protected abstract void HandleStatus(GlobalEventGameLoadingProgress e);
	}
}
