/*
 * Extends the HSV binding so that the chosen triple depends on two values: the inherited bound
 * level and a type index from PathTypeIndex. An optional bool from PathEnabled swaps in
 * HsvDisableValues. HsvParams is read as a table with one row per level band, each row holding
 * _count entries, one per type. Bind subscribes the type and enabled properties only after every
 * lookup succeeds. A change to any of the three properties recomputes the triple from scratch.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using System;

    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.Views.Base.Common.Binding.Core;
    using Assets.Views.Base.Common.Binding.Core.Helpers;

    using UnityEngine;

    // Binding NGUI widget color by HSV list modification by two params: TypeIndex and Level
    [AddComponentMenu("Braredex/Bindings/Multi HSV Binding With Params"), Serializable]
    public class MultiHsvBindingWithParams : MultiHsvBinding
    {
        public BindingPath PathTypeIndex;
        
        public BindingPath PathEnabled;
        /// <summary>
        /// Thresholds for the level bands. OnChange reads entries 0, 1 and 2, so at least three are
        /// needed.
        /// </summary>
        public int[] KeysValuableLevels;

        public Vector3 HsvDisableValues;

        protected Property<int> _propertyTypeIndex;
        protected Property<bool> _enabled;

        private NumericPropertiesHelper _helperTypeIndex;

        private int _count;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            this.RegisterPath(ref this.PathTypeIndex);
            this.RegisterPath(ref this.PathEnabled);
        }

        protected override void Bind()
        {
            // Binds the level property through the base class, which also subscribes it.
            base.Bind();

            var property = this.FindProperty(this.PathTypeIndex);
            if (property == null)
                return;

            if (!PropertiesHelper.TryGetProperty(property, out this._propertyTypeIndex))
                return;

            this._helperTypeIndex = new NumericPropertiesHelper();
            if (!this._helperTypeIndex.UpdateGetter(this._propertyTypeIndex))
                return;

            // Enabled property handling
            var propEnabled = this.FindProperty<bool>(this.PathEnabled);
            if (propEnabled == null)
                return;

            PropertiesHelper.TryGetProperty(propEnabled, out this._enabled);

            // Width of one row: 9 HsvParams and 3 keys give 3 entries per row, and integer
            // division drops any remainder.
            this._count = this.HsvParams.Count / this.KeysValuableLevels.Length;

            this._propertyTypeIndex.OnChange += OnChange;

            this._enabled.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            base.Unbind();

            Unsubscribe(ref this._propertyTypeIndex);
            Unsubscribe(ref this._enabled);
        }

        protected override void OnChange()
        {
            // Checked before anything else, so the disabled state applies even when the level or
            // type cannot be read.
            if (this._enabled != null && !this._enabled.Value)
            {
                SetNewHsv(HsvDisableValues);
                return;
            }

            if (this._helper == null || this._helperTypeIndex == null)
                return;

            var paramLevel = (int)this._helper.GetValue();

            if (paramLevel < 0)
                throw new IndexOutOfRangeException(string.Format("ParamLevel is out of range! [value={0}] [count={1}]", paramLevel, this.HsvParams.Count));

            var paramTypeIndex = (int)this._helperTypeIndex.GetValue();

            if (paramTypeIndex < 0 || paramTypeIndex >= this.HsvParams.Count)
                throw new IndexOutOfRangeException(string.Format("ParamTypeIndex is out of range! [value={0}] [count={1}]", paramTypeIndex, this.HsvParams.Count));

            if (this.KeysValuableLevels == null)
                throw new IndexOutOfRangeException("KeysValuableLevels is not set!");

            var levelRow = 0;

            // Row 0 covers [k0, k1), row 1 covers [k1, k2), and any other level goes to row 2.
            // With keys [0, 5, 10], a level of 7 lands in row 1.
            if (paramLevel >= this.KeysValuableLevels[0] && paramLevel < this.KeysValuableLevels[1])
                levelRow = 0;

            else if (paramLevel >= this.KeysValuableLevels[1] && paramLevel < this.KeysValuableLevels[2])
                levelRow = 1;

            else
                levelRow = 2;

            // Row 1 with 3 entries per row and type 2 gives HsvParams[5].
            var paramIndex = levelRow * this._count + paramTypeIndex;

            SetNewHsv(this.HsvParams[paramIndex]);
        }
    }
}
