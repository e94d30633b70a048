/*
 * Common state and operations for a layout engine that keeps only a window of items of type T,
 * created and removed through Provider. Width and Height are the extent of the laid-out controls,
 * IndexStart and IndexEnd bound their indexes, and DesiredSize is the area to fill.
 */
using UnityEngine;


namespace Assets.Views.NGUI.Extensions.Layouts.Virtual.LayoutEngines
{
    public abstract class LayoutBase <T> where T : class
    {
        public IControlProvider<T> Provider;

        public float Width { get; protected set; }
        public float Height { get; protected set; }
        public Vector2 DesiredSize;

        public ControlsFillType FillType;
      
        public int IndexStart { get; protected set; }
        public int IndexCurrent { get; protected set; }
        public int IndexEnd { get; protected set; }


        public abstract void Clear();
        public abstract void StartLayout(int index);
        public abstract Vector2 OnItemSizeChanged(T item, Vector3 sizeDelta);
        public abstract Vector2 OnContentMoved(Vector3 offset);
        public abstract bool IsOffsetFromStartToEnd(Vector3 offset);
    }
}
