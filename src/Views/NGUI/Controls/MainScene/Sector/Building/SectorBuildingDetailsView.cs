/*
 * Sector building view that picks and instantiates a details prefab matching its building context.
 * On a context change, the context must be a SectorBuildingContext or an ArgumentException is
 * thrown. The view then re-subscribes to that context's inner variable context and updates its
 * details, and each later change of that variable repeats the update. Details are replaced only
 * when the context type changes. The old object is destroyed, the template at the type's index in
 * the parent's list is added as a child, and the parent's drag camera is passed to it. Subclasses
 * hook removal and addition.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Sector.Building
{
    public class SectorBuildingDetailsView : SectorBuildingDataContext
    {
        public bool IgnoreViewUpdating;
        public SectorBuildingDetailsComponent Details;

        public SectorBuildingContext BaseContext { get; private set; }

        /// <summary>
        /// Hides the base Context with the current value of the building's inner variable context,
        /// or null when there is no building context.
        /// </summary>
        protected SectorBuildingInfoContext Context
        {
            get
            {
                return BaseContext != null ? BaseContext.Context.Value : null; 
            }
        }

        private SectorBuildingContext.SectorBuildingContextType? _contextType;

        private VariableContext _prevContext;

        /// <summary>
        /// True when Details was assigned before Awake. The first UpdateView then reports it once
        /// through OnDetailsAdded.
        /// </summary>
        private bool _detailsIsStatic;

        protected virtual void Awake()
        {
            _detailsIsStatic = Details != null;
        }

        protected virtual void OnDestroy()
        {
            // BaseContext is cleared first so ResubscribeVariableContext only unsubscribes.
            BaseContext = null;
            ResubscribeVariableContext();
        }

        protected sealed override void OnContextChanged()
        {
            BaseContext = base.Context as SectorBuildingContext;
            if (BaseContext == null)
            {
                throw new ArgumentException();
            }
            UpdateView();
        }

        protected override void OnParentViewChanged()
        {
            UpdateDetailsDragCamera();
        }

        protected void UpdateDetailsDragCamera()
        {
            if (Details != null)
            {
                Details.UpdateDragCamera(ParentView.DragCamera);
            }
        }

        protected virtual void UpdateView()
        {
            ResubscribeVariableContext();
            var prevDetails = Details;

            if (!IgnoreViewUpdating)
            {
                UpdateDetailsView();
            }

            // OnDetailsAdded fires for preassigned details on the first update, or whenever the
            // details object changed to a new non-null one.
            if (_detailsIsStatic || (Details != null && prevDetails != Details))
            {
                _detailsIsStatic = false;
                OnDetailsAdded();
            }
        }

        private void ResubscribeVariableContext()
        {
            if (_prevContext != null)
            {
                _prevContext.OnChange -= UpdateView;
                _prevContext = null;
            }

            // When IgnoreViewUpdating is set, later variable changes do not update the view.
            if (IgnoreViewUpdating || BaseContext == null || BaseContext.Context == null)
            {
                return;
            }

            _prevContext = BaseContext.Context;
            _prevContext.OnChange += UpdateView;
        }
        
        protected virtual void UpdateDetailsView()
        {
            if (ParentView == null)
            {
                return;
            }

            var templates = ParentView.BuildingDetailsTemplates;
            if (templates == null || templates.Count == 0)
            {
                return;
            }

            var detailsType = BaseContext != null ? BaseContext.ContextType : default(SectorBuildingContext.SectorBuildingContextType?);

            // The same type as last time, including null both times, keeps the existing details.
            if (detailsType == _contextType)
            {
                return;
            }

            if (Details != null)
            {
                OnDetailsRemoving();
                Destroy(Details.gameObject);
            }
            Details = null;

            // The cache is reset even when the new type is null, so bindings refresh after details
            // are removed.
            ResetBindingsCache();
            _contextType = detailsType;
            if (!_contextType.HasValue)
            {
                return;
            }

            var detailsTypeValue = (int)_contextType.Value;
            // Example: with 3 templates, values 0 to 2 are valid. A value of 3 or a negative value
            // logs a warning and leaves no details. _contextType is already updated, so the same
            // type is not tried again.
            if (detailsTypeValue < 0 || detailsTypeValue >= templates.Count)
            {
                Debug.LogWarning("SBV: Current context's type id is out of range");
                return;
            }

            var detailsTemplate = ParentView.BuildingDetailsTemplates[detailsTypeValue];
            var detailsGo = NGUITools.AddChild(gameObject, detailsTemplate);
            if (detailsGo == null)
            {
                Debug.LogError("SBV: Failed to instantiate details component");
                return;
            }
            Details = detailsGo.GetComponent<SectorBuildingDetailsComponent>();
            UpdateDetailsDragCamera();

            ResetBindingsCache();
        }

        protected virtual void OnDetailsRemoving()
        {
        }

        protected virtual void OnDetailsAdded()
        {
        }
    }
}
