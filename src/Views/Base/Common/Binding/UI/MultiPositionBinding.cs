/*
 * Moves the transform's local position to one of several preset 2D positions, chosen by a bound
 * int index or bool flag. Bind tries an int cast first, then a bool, and subscribes the underlying
 * property if either works. OnChange checks the index against Positions and passes the chosen
 * point to SetPosition, which subclasses can override.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using System;
    using System.Collections.Generic;

    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.Views.Base.Common.Binding.Core;

    using UnityEngine;

    // Binding widget position to list of positions binding by item index value
    [AddComponentMenu("Braredex/Bindings/Multi Position Binding")]
    public class MultiPositionBinding : NguiBinding
    {
        public List<Vector2> Positions;

        protected Property<int> PositionIndex;

        protected Property<bool> PositionFlag;

        protected override void Bind()
        {
            var property = FindProperty(this.Path);

            // A missing or differently typed property leaves both fields null, and nothing is
            // subscribed.
            this.PositionIndex = property as Property<int>;

            if (this.PositionIndex == null)
                this.PositionFlag = property as Property<bool>;
            
            if (this.PositionFlag != null || this.PositionIndex != null)
                property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref this.PositionIndex);
            Unsubscribe(ref this.PositionFlag);
        }

        protected override void OnChange()
        {
            // With nothing bound or no positions configured, the transform stays where it is.
            if ((this.PositionIndex == null && this.PositionFlag == null) || this.Positions == null || this.Positions.Count == 0)
                return;

            int positionIndex;

            if (this.PositionIndex != null)
            {
                positionIndex = this.PositionIndex.Value;

                if (positionIndex < 0 || positionIndex >= this.Positions.Count)
                    throw new IndexOutOfRangeException(string.Format("PositionIndex is out of range! [value={0}] [count={1}]", positionIndex, this.Positions.Count));
            }
            else if (this.PositionFlag != null)
            {
                // false selects entry 0 and true selects entry 1, and the list must hold exactly
                // two entries.
                positionIndex = this.PositionFlag.Value ? 1 : 0;

                if (this.Positions.Count != 2)
                    throw new InvalidOperationException("Positions.Count != 2");
            }
            else
                return;

            SetPosition(this.Positions[positionIndex]);

            base.OnChange();
        }

        protected virtual void SetPosition(Vector2 position)
        {
            // The Vector2 converts to a Vector3 with z set to 0, so any earlier depth is replaced.
            transform.localPosition = position;
        }
    }
}
