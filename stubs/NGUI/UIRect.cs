// Stands in for the NGUI kit: UIRect, the base of widgets and panels, with its anchors.
using System;
using UnityEngine;

/// <summary>
/// A rectangle on the user interface: alpha, anchors and the events raised when it moves or resizes.
/// </summary>
public abstract class UIRect : MonoBehaviour
{
    /// <summary>One side's anchor: the target it follows, a relative point on it and a pixel offset.</summary>
    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;
        [NonSerialized] public UIRect rect;

        public AnchorPoint() { }

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }

        public void Set(Transform target, float relative, float absolute)
        {
            this.target = target;
            this.relative = relative;
            this.absolute = (int)Math.Round(absolute);
        }

        /// <summary>Picks whichever of the three relative points (left/centre/right) is nearest.</summary>
        public void SetToNearest(float abs0, float abs1, float abs2)
        {
            SetToNearest(0f, 0.5f, 1f, abs0, abs1, abs2);
        }

        public void SetToNearest(float rel0, float rel1, float rel2, float abs0, float abs1, float abs2)
        {
            float a0 = Math.Abs(abs0), a1 = Math.Abs(abs1), a2 = Math.Abs(abs2);
            if (a0 < a1 && a0 < a2)
            {
                relative = rel0;
                absolute = (int)Math.Round(abs0);
            }
            else if (a1 < a0 && a1 < a2)
            {
                relative = rel1;
                absolute = (int)Math.Round(abs1);
            }
            else
            {
                relative = rel2;
                absolute = (int)Math.Round(abs2);
            }
        }
    }

    public enum AnchorUpdate
    {
        OnEnable,
        OnUpdate,
        OnStart,
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint(1f);
    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

    /// <summary>Raised when the rectangle's position changes.</summary>
    public event Action OnPositionChanged;

    /// <summary>Raised when the rectangle's size changes.</summary>
    public event Action OnSizeChanged;

    protected float mAlpha = 1f;
    protected int mAnchorUpdates;

    public virtual float alpha
    {
        get { return mAlpha; }
        set { mAlpha = value; }
    }

    /// <summary>Own alpha times the alpha of the nearest parent rectangle.</summary>
    public float finalAlpha
    {
        get
        {
            var parent = transform.parent;
            var parentRect = parent != null ? parent.GetComponentInParent<UIRect>() : null;
            return parentRect != null ? alpha * parentRect.finalAlpha : alpha;
        }
    }

    public Transform cachedTransform
    {
        get { return transform; }
    }

    public UIRoot root
    {
        get { return GetComponentInParent<UIRoot>(); }
    }

    public bool isFullyAnchored
    {
        get { return leftAnchor.target && rightAnchor.target && topAnchor.target && bottomAnchor.target; }
    }

    public abstract Vector3[] localCorners { get; }

    public abstract Vector3[] worldCorners { get; }

    public void SetAnchor(GameObject go)
    {
        var t = go != null ? go.transform : null;
        leftAnchor.target = rightAnchor.target = bottomAnchor.target = topAnchor.target = t;
        leftAnchor.relative = bottomAnchor.relative = 0f;
        rightAnchor.relative = topAnchor.relative = 1f;
        leftAnchor.absolute = rightAnchor.absolute = bottomAnchor.absolute = topAnchor.absolute = 0;
        ResetAnchors();
    }

    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        SetAnchor(go);
        leftAnchor.absolute = left;
        bottomAnchor.absolute = bottom;
        rightAnchor.absolute = right;
        topAnchor.absolute = top;
    }

    public virtual void SetRect(float x, float y, float width, float height)
    {
        transform.localPosition = new Vector3(x, y);
    }

    public void ResetAnchors()
    {
        leftAnchor.rect = rightAnchor.rect = bottomAnchor.rect = topAnchor.rect = this;
    }

    public void ResetAndUpdateAnchors()
    {
        ResetAnchors();
        UpdateAnchors();
    }

    /// <summary>Nothing is laid out; the call is counted and OnAnchor runs when an anchor is set.</summary>
    public void UpdateAnchors()
    {
        mAnchorUpdates++;
        if (leftAnchor.target || rightAnchor.target || bottomAnchor.target || topAnchor.target) OnAnchor();
    }

    protected virtual void OnAnchor()
    {
    }

    protected void RaisePositionChanged()
    {
        if (OnPositionChanged != null) OnPositionChanged();
    }

    public void RaiseSizeChange()
    {
        if (OnSizeChanged != null) OnSizeChanged();
    }
}
