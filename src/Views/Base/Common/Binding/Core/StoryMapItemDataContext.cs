/*
 * Binds one story-map marker to one entry of a mission list held by the view's context, and hides
 * the marker when its index has no entry. SetView stores the view and index, subscribes to the
 * context's Initialized event through OnEnable, writes the marker's number into its text meshes,
 * then fills the marker through SetContext. Later Initialized events refill the marker through the
 * same SetContext. The two subclasses only choose the list: side missions or level-up missions.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.Views.Base.Common.Buttons;
using Assets.Views.Base.Controls.SideMissions;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Core
{
    public abstract class StoryMapItemDataContext : NguiVariableDataContext
    {
        public int ItemIndex;
        public TextMesh[] TextMeshes;

        public DragHandler Handler;

        protected StoryMapView View;

        /// <summary>
        /// Fills TextMeshes and Handler from child objects only when they are empty or unassigned,
        /// so references set in the inspector are kept.
        /// </summary>
        public virtual void Reset()
        {
            if (TextMeshes.Length == 0)
            {
                TextMeshes = GetComponentsInChildren<TextMesh>();
            }
            if (!Handler)
            {
                Handler = GetComponentInChildren<DragHandler>();
            }
        }

        /// <summary>
        /// A null index hides the marker and returns before the index, the subscription or the text
        /// are touched.
        /// </summary>
        public virtual void SetView(StoryMapView storyMapView, int? itemIndex)
        {
            View = storyMapView;
            if (!itemIndex.HasValue)
            {
                gameObject.SetActive(false);
                return;
            }
            ItemIndex = itemIndex.Value;
            OnEnable();
            if (TextMeshes.Length > 0)
            {
                foreach (var textMesh in TextMeshes)
                {
                    // The label is one-based: ItemIndex 2 shows "3". The invariant culture keeps
                    // the digits the same under any locale.
                    textMesh.text = (ItemIndex + 1).ToString(CultureInfo.InvariantCulture);
                }
            }
            SetContext();
        }

        /// <summary>
        /// Re-fills the marker whenever the context is initialized again. SetView subscribes too,
        /// since the view is not yet set when the object is first enabled.
        /// </summary>
        public void OnEnable()
        {
            if (View == null || View.Context == null) return;
            // Removing before adding leaves exactly one subscription, although OnEnable runs both
            // from Unity and from SetView.
            View.Context.Initialized -= SetContext;
            View.Context.Initialized += SetContext;
        }

        private void OnDestroy()
        {
            if (View == null || View.Context == null) return;
            View.Context.Initialized -= SetContext;
        }

        /// <summary>
        /// Removes the handler when a parent is disabled; a marker that hides itself stays
        /// subscribed, so a longer mission list can show it again.
        /// </summary>
        protected void OnDisable()
        {
            if (View == null || View.Context == null || !gameObject.activeSelf) return;
            View.Context.Initialized -= SetContext;
        }

        protected void SetContext()
        {
            if (View == null || View.Context == null) return;
            var missions = GetContext(View.Context);
            // An index outside the list hides the marker: ItemIndex 4 with three missions, or any
            // negative index.
            if (ItemIndex >= missions.Count || ItemIndex < 0)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                // Passes the chosen entry to the inherited SetContext overload that takes a single
                // item.
                SetContext(missions[ItemIndex]);
            }
        }

        /// <summary>
        /// Returns the mission list that ItemIndex points into.
        /// </summary>
        protected abstract ReadOnlyCollection<StoryMapItemContext> GetContext(StoryMapContext parentContext);
    }

    public class StoryMapStoryItemDataContext : StoryMapItemDataContext
    {
        protected override ReadOnlyCollection<StoryMapItemContext> GetContext(StoryMapContext parentContext)
        {
            return parentContext.SideMissions;
        }
    }
    public class StoryMapLevelUpItemDataContext : StoryMapItemDataContext
    {
        protected override ReadOnlyCollection<StoryMapItemContext> GetContext(StoryMapContext parentContext)
        {
            return parentContext.LevelUpMissions;
        }
    }
}
