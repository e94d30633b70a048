/*
 * Binds a context collection to a VirtualLayoutController, which pulls items by index through
 * DataProvider; each collection change lays it out again with the item count and a target index.
 * The index comes from the ScrollPositionIndexPath property when bound, else from
 * DefaultScollPosition. While the object is hidden, or MustUpdate is false, the index is stored
 * and applied on the next OnEnabled. Optional properties receive the last-reached count and set
 * the controller's RememberScrollPosition, and enough scrolling during an active wizard disables
 * it or closes its popup. Bind adds these handlers and Unbind removes them.
 */
using System;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Layouts.Virtual;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.Wizard;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI
{
	[AddComponentMenu("Braredex/Binding/Virtual Layout Binding")]
	public class VirtualLayoutBinding : NguiBinding
	{
	    /// <summary>
	    /// Where the layout scrolls when no index property is bound; see GetDefaultIndex.
	    /// </summary>
	    public enum ScrollPositions
	    {
	        Top,
	        Center,
	        Bottom
	    }

	    public BindingPath LastIndex;

	    public BindingPath ScrollPositionIndexPath;

	    public BindingPath RememberPositionPath;

        public bool WorkWithWizards;

	    public bool HideWizardPopupByDrag;

		public bool UpdateOnlyForVisibleElementsBeta;

		/// <summary>
		/// Fraction of ContainerHeight that MustUpdate compares against when
		/// UpdateOnlyForVisibleElementsBeta is on.
		/// </summary>
		public double Multiplier = 0.5;

		public ScrollPositions DefaultScollPosition;

		private VirtualLayoutController _controller;
		
		private Property<int> _selectedIndexProperty;
		private Property<int> _lastIndexProperty;
		private Property<bool> _rememberPositionProperty;
		
		/// <summary>
		/// Target index kept while the layout could not be updated; OnEnabled applies and clears
		/// it.
		/// </summary>
		private int? _indexToScrollDelayed;
		
		private IContextCollection _collection;

	    /// <summary>
	    /// Sum of absolute vertical moves since the last reset, read by LayoutMoving.
	    /// </summary>
	    private float _totalOffset;

		private bool MustUpdate
		{
			// True when the option is off, or when the container's Y offset is at most
			// ContainerHeight * Multiplier; height 800 and Multiplier 0.5 allow updates up to
			// offset 400.
			get { return !this.UpdateOnlyForVisibleElementsBeta ||
			             this._controller.ContainerTotalOffset.y <= this._controller.ContainerHeight * this.Multiplier; }
		}

		protected override void RegisterPaths()
		{
			base.RegisterPaths();

			this.RegisterNotEmptyPath(this.LastIndex);
			this.RegisterNotEmptyPath(this.ScrollPositionIndexPath);
		    this.RegisterNotEmptyPath(this.RememberPositionPath);
		}

		protected override void OnAwake()
		{
			this._controller = this.gameObject.GetComponent<VirtualLayoutController>();

			// While no collection is bound, the controller receives null for any index.
			this._controller.DataProvider = i => this._collection == null ? null : this._collection[i];
		}

		protected override void OnEnabled()
		{
			this._totalOffset = 0f;
		    // A stored index implies a bound collection, since it is set only in OnChange and
		    // Unbind clears both together.
		    if (!this._indexToScrollDelayed.HasValue)
            {
                return;
            }

		    if (this._controller != null)
		    {
		        this._controller.UpdateLayout(this._collection.Count, this._indexToScrollDelayed.Value);
		    }

		    this._indexToScrollDelayed = null;
		}
        
		/// <summary>
		/// Removing the controller handlers is harmless even when Bind never added them, since
		/// removing an absent delegate does nothing.
		/// </summary>
		protected override void Unbind()
		{
		    if (this._collection != null)
		    {
		        this._collection.OnItemsChanged -= this.OnChange;
		        this._collection = null;
		        this._indexToScrollDelayed = null;
		    }

		    if (this._selectedIndexProperty != null)
            {
                this._selectedIndexProperty.OnChange -= this.OnSelectedIndexChanged;
                this._selectedIndexProperty = null;
            }

            if (this._rememberPositionProperty != null)
            {
                this._rememberPositionProperty.OnChange -= this.OnRememberPositionPropertyChanged;
                this._rememberPositionProperty = null;
            }

		    if (this._controller != null)
		    {
		        this._controller.OnLastIndexReached -= this.SetReachedIndex;
		    }

			this._lastIndexProperty = null;

		    if (this._controller != null)
		    {
		        this._controller.OnMoved -= this.LayoutMoving;
		    }
		}

		protected override void Bind()
		{
			this._collection = FindCollection(this.Path);

		    // Without a collection none of the optional properties are looked up, so they stay
		    // null.
		    if (this._collection == null)
		    {
                return;
            }

		    this._collection.OnItemsChanged += this.OnChange;

            if (!this.ScrollPositionIndexPath.Empty)
            {
                this._selectedIndexProperty = FindProperty<int>(this.ScrollPositionIndexPath);
            }

		    if (this._selectedIndexProperty != null)
		    {
		        this._selectedIndexProperty.OnChange += this.OnSelectedIndexChanged;
		    }

		    // Lays out the current items at once, before the remaining optional properties below
		    // are looked up.
		    this.OnChange();

		    if (!this.RememberPositionPath.Empty)
            {
                this._rememberPositionProperty = FindProperty<bool>(this.RememberPositionPath);
            }

            if (this._rememberPositionProperty != null)
            {
                this._rememberPositionProperty.OnChange += this.OnRememberPositionPropertyChanged;
            }

		    if (!this.LastIndex.Empty)
            {
                this._lastIndexProperty = FindProperty<int>(this.LastIndex);
            }

		    // SetReachedIndex is hooked only when the LastIndex property resolves.
		    if (this._lastIndexProperty != null)
		    {
		        this._controller.OnLastIndexReached += this.SetReachedIndex;
		    }

		    // Movement is tracked only when one of the two wizard options is on.
		    if (this.WorkWithWizards || this.HideWizardPopupByDrag)
		    {
		        this._controller.OnMoved += this.LayoutMoving;
		    }
		}

		protected override void OnChange()
		{
		    if (this._collection == null || this._controller == null)
            {
                return;
            }

		    // A bound index property takes priority over DefaultScollPosition.
		    var targetIndex = this._selectedIndexProperty != null
		                          ? this._selectedIndexProperty.Value
		                          : this.GetDefaultIndex();

            // When hidden or when MustUpdate is false, the index is kept for OnEnabled instead of
            // laying out now.
            if (this.gameObject.activeSelf && this.gameObject.activeInHierarchy && this.MustUpdate)
		    {
		        this._controller.UpdateLayout(this._collection.Count, targetIndex);
		    }
		    else
		    {
		        this._indexToScrollDelayed = targetIndex;
		    }

			base.OnChange();
		}

	    /// <summary>
	    /// Acts only once the summed movement exceeds 100 while a wizard is active, then starts
	    /// counting again; moves of -60 and 50 give 110 and trigger it.
	    /// </summary>
	    private void LayoutMoving(Vector3 offset)
	    {
	        this._totalOffset += Math.Abs(offset.y);

	        if (!WizardManager.Wizards.IsActive || this._totalOffset <= 100f)
            {
                return;
            }

	        this._totalOffset = 0f;

	        if (this.WorkWithWizards)
	        {
	            AppViewModel.Wizard.DisableCurrentWizard();
	        }

	        if (this.HideWizardPopupByDrag)
	        {
	            AppViewModel.Wizard.ClosePopup();
	        }
	    }

	    /// <summary>
	    /// Top gives 0, Center gives Count / 2 in integer division (5 items give 2), and Bottom
	    /// gives Count - 1, so an empty collection with Bottom gives -1.
	    /// </summary>
	    private int GetDefaultIndex()
		{
			if (this._collection != null)
			{
				switch (this.DefaultScollPosition)
				{
					case ScrollPositions.Center:
						return this._collection.Count / 2;

					case ScrollPositions.Bottom:
						return this._collection.Count - 1;
				}
			}

			return 0;
		}

		/// <summary>
		/// Reacts only to the last item. It then writes Count, one past the last index, into the
		/// LastIndex property, and only while that property is bound.
		/// </summary>
		private void SetReachedIndex(int index)
		{
			if (index != this._collection.Count - 1)
            {
                return;
            }

		    if (this._lastIndexProperty != null)
		    {
		        this._lastIndexProperty.Set(this._collection.Count);
		    }
		}

		/// <summary>
		/// Scrolls to the index property whenever it changes, using the current item count.
		/// </summary>
		private void OnSelectedIndexChanged()
		{
			this._controller.UpdateLayout(this._collection.Count, this._selectedIndexProperty);
		}

		/// <summary>
		/// Scrolls to the given index from outside; a collection must be bound, since its Count is
		/// read.
		/// </summary>
		public void UpdatePositionExternaly(int index)
		{
			this._controller.UpdateLayout(this._collection.Count, index);
		}

        /// <summary>
        /// Copies the bound flag into the controller's RememberScrollPosition.
        /// </summary>
        private void OnRememberPositionPropertyChanged()
        {
            this._controller.RememberScrollPosition = this._rememberPositionProperty.Value;
        }
	}
}
