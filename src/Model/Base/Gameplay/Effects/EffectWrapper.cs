/*
 * Mutating view over a user's EffectData that adds, merges, expires and prunes effects on top of
 * the read queries it inherits. Every method except AddOrMergeEffect returns early when the user
 * has no EffectData; AddOrMergeEffect creates the data first.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;

namespace Assets.Model.Base.Gameplay.Effects
{
    public class EffectWrapper : EffectWrapperReadonly
	{
		public EffectWrapper (Users.User user) : base(user) {
		}

		/// <summary>
		/// The predicate clears FinishedState on every item as RemoveAll visits it. It then removes
		/// the items with neither an active nor a next state, so no remaining item keeps a finished
		/// state.
		/// </summary>
		public void RemoveOutdatedStates() {
            if (!HasData) return;

            EffectData.EffectItems.RemoveAll((x) => {
				x.FinishedState = null;
                return x.ActiveState == null && x.NextState == null;
            });
		}

		/// <summary>
		/// Removes only items whose three states are all null, so finished effects stay in the
		/// list.
		/// </summary>
		public void RemoveEmptyEffects ()
		{
			if (!HasData) return;

			EffectData.EffectItems.RemoveAll((x) =>
				x.ActiveState == null &&
				x.NextState == null &&
				x.FinishedState == null
			);
	    }

        /// <summary>
        /// Matching uses type, owner and target. On a match, the incoming next and active states
        /// replace the old ones and the finished state is cleared, so a re-activated effect is no
        /// longer reported as expired.
        /// </summary>
        public void AddOrMergeEffect(EffectItem effect)
		{
            InitIfNeeded();
            EffectItem existingEffect = FindEffect(effect.TypeId, effect.OwnerUserId, effect.TargetUserId);
            if (existingEffect == null)
            {
                EffectData.EffectItems.Add(effect);
            }
            else
            {
                existingEffect.FinishedState = null;
                existingEffect.NextState = effect.NextState;
                existingEffect.ActiveState = effect.ActiveState;
            }
        }

        /// <summary>
        /// Makes the next GetAdditionalEffects call rebuild the boost-derived items.
        /// </summary>
        public void MarkAsDirtyAdditionalEffects()
        {
            AdditionalEffectsIsDirty = true;
            OnEffectsChanged.Enqueue();
        }

        /// <summary>
        /// Handles each effect whose active state ended at or before currentTime. If the current
        /// user owns it, the state moves to FinishedState and an expiration record is returned. An
        /// expired effect owned by anyone else is removed. For example, Until 10:00 with
        /// currentTime 10:00 counts as ended. Returns null without data, otherwise a possibly empty
        /// list.
        /// </summary>
        public List<ItemExpirationData> RemoveOrDeactivateOutdatedStates(DateTime currentTime)
        {
            if (!HasData) return null;

            var finishedItems = new List<ItemExpirationData>();
            EffectData.EffectItems.RemoveAll((x) => {
                if (x.ActiveState != null &&
                    x.ActiveState.Until <= currentTime)
                {
                    if (AppModel.UserId == x.OwnerUserId)
                    {
                        x.FinishedState = x.ActiveState;
                        x.ActiveState = null;
                        finishedItems.Add(new ItemExpirationData
                        {
                            TypeId = x.FinishedState.BlackMarketItemTypeId,
                            EffectTypeId = (int)x.TypeId
                        });
                        return false;
                    }
                    return true;
                }
                return false;
            });
            return finishedItems;
        }
        /// <summary>
        /// Creates an empty EffectData with NextObjectId 0 only when the user has none yet.
        /// </summary>
        void InitIfNeeded()
	    {
	        if (HasData) return;
	        EffectData = new EffectData
	        {
	            EffectItems = new List<EffectItem>(),
                NextObjectId = 0
            };
	    }
	}

    public class ItemExpirationData
    {
        public int EffectTypeId;
        public BlackMarketItemId TypeId;
    }
}
