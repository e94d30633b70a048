/*
 * Keeps a building's details object in step with its context type. Each type value indexes a
 * template in the parent sector manager, and a change of type destroys the old details child and
 * instantiates the new one. The view also listens to the building's inner variable context,
 * rebuilding on each change, and passes the parent's drag camera to the details.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Sector.Building
{
    public class SectorBuildingDetailsView : SectorBuildingDataContext
    {
        public bool IgnoreViewUpdating;

        public SectorBuildingDetailsComponent Details;

        private SectorBuildingContext.SectorBuildingContextType? _contextType;

        private VariableContext _prevContext;
        private bool _detailsIsStatic;

        public SectorBuildingContext BaseContext { get; private set; }

        protected SectorBuildingInfoContext Context
        {
            get { return BaseContext == null ? null : BaseContext.Context.Value; }
        }

        protected virtual void Awake()
        {
            // Details set in the scene count as static, so the first UpdateView reports them
            // through OnDetailsAdded although none was created.
            _detailsIsStatic = Details != null;
        }
        
        protected virtual void OnDestroy()
        {
            // With BaseContext cleared first, ResubscribeVariableContext only removes the old
            // handler.
            BaseContext = null;
            ResubscribeVariableContext();
        }

        protected sealed override void OnContextChanged()
        {
            // Only a SectorBuildingContext is accepted; any other context, or null, throws.
            BaseContext = base.Context as SectorBuildingContext;

            if (BaseContext == null)
                throw new ArgumentException();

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
                UpdateDetailsView();

            // OnDetailsAdded runs once for scene-set details and then whenever a new details
            // object replaces the previous one.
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

            // No handler is added when IgnoreViewUpdating is set, so the view then ignores
            // inner-context changes.
            if (IgnoreViewUpdating || BaseContext == null || BaseContext.Context == null)
                return;

            _prevContext = BaseContext.Context;
            _prevContext.OnChange += UpdateView;
        }

        protected virtual void UpdateDetailsView()
        {
            if (ParentView == null) return;

            var detailsHolders = ParentView.BuildingDetailsTemplates;
            if (detailsHolders == null || detailsHolders.Count == 0)
                return;

            var contextType = BaseContext == null
                ? (SectorBuildingContext.SectorBuildingContextType?) null
                : BaseContext.ContextType;

            // The same type, null included, keeps the current details; switching from type 1 to 2
            // destroys the type-1 child and adds template 2.
            if (contextType == _contextType)
                return;

            if (Details != null)
            {
                OnDetailsRemoving();
                Destroy(Details.gameObject);
            }

            Details = null;
            // Bindings are reset after removal and again once the new child exists, so both a
            // cleared and a rebuilt view refresh.
            ResetBindingsCache();

            _contextType = contextType;

            if (!_contextType.HasValue)
                return;

            var id = (int) _contextType.Value;

            // An out-of-range type leaves the view without details but is still recorded, so it is
            // not retried until the type changes.
            if (id < 0 || id >= detailsHolders.Count)
            {
                Debug.LogWarning("SBV: Current context's type id is out of range");
                return;
            }

            var template = ParentView.BuildingDetailsTemplates[id];

            var detailsObject = NGUITools.AddChild(gameObject, template);

            if (detailsObject == null)
            {
                Debug.LogError("SBV: Failed to instantiate details component");
                return;
            }

            Details = detailsObject.GetComponent<SectorBuildingDetailsComponent>();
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
