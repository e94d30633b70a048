/*
 * Keeps a user's gem data in GameData.GemData and lets callers change it, on top of the read-only
 * base class. Every public method and setter here calls InitializeIfNeeded first, because GemData
 * and its lists can be null until then. Getters pass through to the base class, and setters write
 * straight into GemData. Add, UpdateGems, Activate and Deactivate enqueue OnChanged. Activate and
 * Deactivate also enqueue OnStateChanged with the gem. Add and IncrementNextObjectId keep
 * NextObjectId ahead of the gem ids already handed out.
 */
using System.Collections.Generic;

using Assets.Dependencies.Utility;
using Assets.Model.Base.Common.Collections;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Gems.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Gems
{
    public class GemWrapper: GemWrapperReadOnly
    {
        #region Constructor

        public GemWrapper(User user)
            : base(user)
        {

        }

        #endregion

        #region properties

        /// <summary>
        /// Hides the base property with `new` only to add a setter, which creates GemData first if
        /// it is missing.
        /// </summary>
        public new int? ActiveGemsCount
        {
            get { return base.ActiveGemsCount; }
            set
            {
                InitializeIfNeeded();
                GameData.GemData.ActiveGemsCount = value;
            }
        }

        public new List<int> ActivatedSlots
        {
            get
            {
                return base.ActivatedSlots;
            }
            set
            {
                InitializeIfNeeded();
                GameData.GemData.ActivatedSlots = value;
            }
        }
        #endregion

        #region logic

        /// <summary>
        /// Post-increment returns the stored id and then advances it: if NextObjectId is 5, the
        /// call returns 5 and leaves 6.
        /// </summary>
        public long IncrementNextObjectId()
        {
            InitializeIfNeeded();
            return GameData.GemData.NextObjectId++;
        }

        /// <summary>
        /// Assign the given collection to this GemWrapper.
        /// </summary>
        /// <param name="gems">New collection.</param>
        public void UpdateGems(CachedList<SceneObject, long> gems)
        {
            InitializeIfNeeded();
            // The stored list is passed by ref, so UpdatableUtils.UpdateAll can change or replace
            // it in place using the current edit context.
            UpdatableUtils.UpdateAll(UserEditContext.Current, ref GameData.GemData.Gems, gems, null, null);
            OnChanged.Enqueue();
        }

        /// <summary>
        /// Adds the given gems to the user collection.
        /// </summary>
        /// <param name="gems">An enumerable collection of gems to be added to the user's collection.</param>
        public void Add(List<SceneObject> gems)
        {
            InitializeIfNeeded();

            // Starts at NextObjectId - 1, so NextObjectId only moves when a gem has a larger Id.
            // With NextObjectId 10 and gem Ids 4 and 15, it becomes 16. An empty list leaves it at
            // 10.
            long lastObjectId = GameData.GemData.NextObjectId - 1;
            foreach (var gem in gems)
            {
                if (lastObjectId < gem.Id)
                    lastObjectId = gem.Id;
            } 
            GameData.GemData.NextObjectId = lastObjectId + 1;

            GameData.GemData.Gems.AddRange(gems);

            OnChanged.Enqueue();
        }

        /// <summary>
        /// Activates the given gem.
        /// </summary>
        /// <param name="gem">A gem to be activated.</param>
        public void Activate(SceneObject gem)
        {
            InitializeIfNeeded();
            // The result of Remove is not checked, so the gem is added to ActiveGems even if it
            // was not in Gems.
            Gems.Remove(gem);
            ActiveGems.Add(gem);
            OnChanged.Enqueue();
            // OnChanged reports that the collections changed, and OnStateChanged carries the
            // specific gem that switched state.
            OnStateChanged.Enqueue(gem);
        }

        /// <summary>
        /// Deactivates the given gem.
        /// </summary>
        /// <param name="gem">A gem to be deactivated.</param>
        public void Deactivate(SceneObject gem)
        {
            InitializeIfNeeded();
            Gems.Add(gem);
            ActiveGems.Remove(gem);
            OnChanged.Enqueue();
            OnStateChanged.Enqueue(gem);
        }

        /// <summary>
        /// Adds the given slot.
        /// </summary>
        /// <param name="slotId">A slot to be added.</param>
        public void AddSlot(int slotId)
        {
            InitializeIfNeeded();
            // ActiveGemsCount goes up only when it already has a value; a null count stays null.
            // The ++ reads through the base getter and writes through the setter above.
            ActivatedSlots.Add(slotId);
            if (ActiveGemsCount != null)
                ActiveGemsCount++;
        }

        #endregion

        #region service functions

        /// <summary>
        /// Each missing part is filled in separately, so data that was only partly loaded gets
        /// completed. Existing values are never overwritten. A fresh GemData takes its count from
        /// InitialGemCount, and the slot list is built from InitialGemSlots.
        /// </summary>
        public void InitializeIfNeeded()
        {
            if (GameData.GemData == null)
            {
                GameData.GemData = new UserGemData()
                    {
                        ActiveGemsCount = AppModel.Settings.Features.Unit.InitialGemCount,
                    };
            }
            if (GameData.GemData.ActivatedSlots == null)
                GameData.GemData.ActivatedSlots = new List<int>(AppModel.Settings.Features.Unit.InitialGemSlots);
            if (GameData.GemData.Gems == null)
                GameData.GemData.Gems = new CachedList<SceneObject, long>();
            if (GameData.GemData.ActiveGems == null)
                GameData.GemData.ActiveGems = new List<SceneObject>();
        }
        #endregion
    }
}
