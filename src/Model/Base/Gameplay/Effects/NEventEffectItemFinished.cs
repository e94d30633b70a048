/*
 * Normalization event that fires when an effect expires. Its post-processing expires due active
 * states as of fromTime and always signals a change. It sends expiration notices only when some of
 * the user's own effects finished.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Normalization;

namespace Assets.Model.Base.Gameplay.Effects
{
	public class NEventEffectItemFinished : NEvent
	{
		public NEventEffectItemFinished(DateTime time)
			: base(time)
		{
		}

		protected override void PostProcess(UserEditContext user, DateTime fromTime)
		{
            List<ItemExpirationData> expiredItems = user.Effect.RemoveOrDeactivateOutdatedStates(fromTime);
            user.Effect.OnEffectsChanged.Enqueue();
		    if (expiredItems != null && expiredItems.Count > 0)
		    {
                user.Notifications.EffectsExpired(expiredItems);
            }
		}
	}
}
