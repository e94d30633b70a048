/*
 * Moves this object to one of a list of Vector2 points, chosen by a bound property that is either
 * an int index or a bool flag. Bind records which form the Path property has and subscribes only
 * when it matches one of them. OnChange checks the index against Positions before SetPosition
 * writes it.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common.Bindings.Core;
using UnityEngine;
using System;
namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/Multi Position Binding")]
    public class MultiPositionBinding : Binding
    {
        public List<Vector2> Positions;
        protected ViewModel.Base.Common.Contextes.Core.Property<int> PositionIndex;
        protected ViewModel.Base.Common.Contextes.Core.Property<bool> PositionFlag;

        protected override void Bind()
        {
            var property = FindProperty(Path);

            // The bool cast is tried only when the int cast fails; a missing property leaves both
            // null, and nothing is subscribed.
            PositionIndex = property as ViewModel.Base.Common.Contextes.Core.Property<int>;
            if (PositionIndex == null)
            {
                PositionFlag = property as ViewModel.Base.Common.Contextes.Core.Property<bool>;
            }
            if (PositionFlag != null || PositionIndex != null)
            {
                property.OnChange += OnChange;     
            }
        }

        protected override void Unbind()
        {
            this.Unsubscribe<int>(ref PositionIndex);
            this.Unsubscribe<bool>(ref PositionFlag);
        }

        protected override void OnChange()
        {

            // Changes do nothing when neither typed property is bound or when Positions is missing
            // or empty.
            if ((PositionIndex == null && PositionFlag == null) || (Positions == null || Positions.Count == 0))
            {
                return;
            }
            int index = 0;
            if (PositionIndex != null)
            {
                index = PositionIndex.Value;
                if (index < 0 || index >= Positions.Count)
                {
                    throw new IndexOutOfRangeException(string.Format("PositionIndex is out of range! [value={0}] [count={1}]", index, Positions.Count));
                    
                }
            }
            else
            {
                // False picks Positions[0] and true Positions[1], and the bool form throws unless
                // the list holds exactly two points.
                index = PositionFlag.Value ? 1 : 0;
                if (Positions.Count != 2)
                {
                    throw new InvalidOperationException("Positions.Count != 2");
                }
            }

            SetPosition(Positions[index]);

            base.OnChange();
        }

        protected virtual void SetPosition(Vector2 position)
        {
                // The Vector2 converts to a Vector3 with z set to 0, so any depth the object had
                // is replaced.
                transform.localPosition = position; 
        }
    }
}
