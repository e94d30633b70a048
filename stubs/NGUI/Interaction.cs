// Stands in for the NGUI kit: the interaction components (buttons, scroll views, drag helpers, grid, slider, springs).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Base of components that react to widget events.</summary>
public class UIWidgetContainer : MonoBehaviour
{
}

/// <summary>Base of buttons that tint their widget.</summary>
public class UIButtonColor : UIWidgetContainer
{
}

/// <summary>A clickable button.</summary>
public class UIButton : UIButtonColor
{
}

/// <summary>
/// Content that moves inside a panel: keeps its momentum and pressed state; drags move the content.
/// </summary>
public class UIScrollView : MonoBehaviour
{
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
    public float momentumAmount = 35f;

    protected UIPanel mPanel;
    protected Vector3 mMomentum = Vector3.zero;
    protected bool mPressed;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = GetComponent<UIPanel>();
            return mPanel;
        }
    }

    /// <summary>The content's extent: the widgets below this object, in its local space.</summary>
    public virtual Bounds bounds
    {
        get
        {
            var widgets = GetComponentsInChildren<UIWidget>();
            if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (var w in widgets)
            {
                foreach (var corner in w.worldCorners)
                {
                    var p = transform.InverseTransformPoint(corner);
                    minX = Math.Min(minX, p.x);
                    minY = Math.Min(minY, p.y);
                    maxX = Math.Max(maxX, p.x);
                    maxY = Math.Max(maxY, p.y);
                }
            }
            return new Bounds(new Vector3((minX + maxX) / 2f, (minY + maxY) / 2f), new Vector3(maxX - minX, maxY - minY));
        }
    }

    /// <summary>Moves the content; the panel's clip offset moves the other way so the view stays put.</summary>
    public virtual void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        if (panel != null) panel.clipOffset = panel.clipOffset - (Vector2)relative;
        UpdateScrollbars(false);
    }

    public virtual void Press(bool pressed)
    {
        mPressed = pressed;
        if (pressed) mMomentum = Vector3.zero;
    }

    /// <summary>Drags by the current touch's delta, when there is one.</summary>
    public virtual void Drag()
    {
        var touch = UICamera.currentTouch;
        if (!mPressed || touch == null) return;
        var delta = new Vector3(touch.delta.x, touch.delta.y);
        MoveRelative(delta);
        mMomentum = Vector3.Lerp(mMomentum, mMomentum + delta * (0.01f * momentumAmount), 0.67f);
    }

    /// <summary>Puts the content back at its start: no offset and no momentum.</summary>
    public virtual void ResetPosition()
    {
        mMomentum = Vector3.zero;
        if (panel != null)
        {
            transform.localPosition -= new Vector3(-panel.clipOffset.x, -panel.clipOffset.y);
            panel.clipOffset = Vector2.zero;
        }
        UpdateScrollbars(false);
    }

    public void UpdatePosition()
    {
        UpdateScrollbars(false);
    }

    public void UpdateScrollbars(bool recalculateBounds)
    {
    }

    protected virtual void Awake()
    {
        mPanel = GetComponent<UIPanel>();
    }

    /// <summary>Momentum runs out at once when not pressed: nothing animates it.</summary>
    protected virtual void LateUpdate()
    {
        if (!mPressed) mMomentum = Vector3.zero;
    }
}

/// <summary>Forwards drags and presses on its object to a scroll view.</summary>
public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    public void OnPress(bool pressed)
    {
        if (scrollView != null && enabled) scrollView.Press(pressed);
    }

    public void OnDrag(Vector2 delta)
    {
        if (scrollView != null && enabled) scrollView.Drag();
    }
}

/// <summary>Drags an object around.</summary>
public class UIDragObject : MonoBehaviour
{
    public enum DragEffect
    {
        None,
        Momentum,
        MomentumAndSpring,
    }

    public Transform target;
}

/// <summary>
/// A camera moved by drags; it keeps its momentum and raises onDragFinished and onMoveFinished.
/// </summary>
public class UIDraggableCamera : MonoBehaviour
{
    public delegate void OnDragFinished();

    public Transform rootForBounds;
    public Vector2 scale = Vector2.one;
    public UIDragObject.DragEffect dragEffect = UIDragObject.DragEffect.MomentumAndSpring;
    public bool smoothDragStart = true;
    public float momentumAmount = 35f;

    public OnDragFinished onDragFinished;
    public OnDragFinished onMoveFinished;

    protected Camera mCam;
    protected Transform mTrans;
    protected bool mPressed;
    protected Vector2 mMomentum = Vector2.zero;
    protected UIRoot mRoot;
    protected float mScroll;
    protected bool mDragStarted;
    protected bool mDrag;
    protected bool mIsMove;

    protected virtual void Start()
    {
        mCam = GetComponent<Camera>();
        mTrans = transform;
        mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
    }

    /// <summary>The offset that would keep the camera inside rootForBounds; nothing is measured, so none.</summary>
    public Vector2 CalculateConstrainOffset()
    {
        return Vector2.zero;
    }

    /// <summary>Moves the camera back inside its bounds; answers whether it had to move.</summary>
    public bool ConstrainToBounds(bool immediate)
    {
        var offset = CalculateConstrainOffset();
        if (offset.magnitude <= 0f) return false;
        transform.localPosition -= new Vector3(offset.x, offset.y);
        return true;
    }

    public Vector2 RoundToPixel(Vector2 v)
    {
        return new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
    }

    public void StopDragByConstrain()
    {
        mMomentum = Vector2.zero;
        mScroll = 0f;
        mDrag = false;
    }

    public void Press(bool isPressed)
    {
        if (isPressed)
        {
            mMomentum = Vector2.zero;
            mScroll = 0f;
            mDragStarted = false;
        }
        else if (mDrag)
        {
            mDrag = false;
            if (onDragFinished != null) onDragFinished();
        }
        mPressed = isPressed;
    }

    public virtual void Drag(Vector2 delta)
    {
        mDrag = true;
        mIsMove = true;
        var move = RoundToPixel(new Vector2(-delta.x * scale.x, -delta.y * scale.y));
        transform.localPosition += new Vector3(move.x, move.y);
        mMomentum = Vector2.Lerp(mMomentum, mMomentum + move * (0.01f * momentumAmount), 0.67f);
    }

    protected virtual void OnMoveFinished()
    {
        mIsMove = false;
        if (onMoveFinished != null) onMoveFinished();
    }
}

/// <summary>Forwards drags and presses on its object to a draggable camera.</summary>
public class UIDragCamera : MonoBehaviour
{
    public UIDraggableCamera draggableCamera;

    protected virtual void OnPress(bool isPressed)
    {
        if (enabled && draggableCamera != null) draggableCamera.Press(isPressed);
    }

    protected virtual void OnDrag(Vector2 delta)
    {
        if (enabled && draggableCamera != null) draggableCamera.Drag(delta);
    }
}

/// <summary>Lays its children out in cells.</summary>
public class UIGrid : UIWidgetContainer
{
    public enum Sorting
    {
        None,
        Alphabetic,
        Horizontal,
        Vertical,
        Custom,
    }

    public Sorting sorting = Sorting.None;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool animateSmoothly;
    public bool hideInactive = true;

    protected bool mReposition;

    public static int SortByName(Transform a, Transform b)
    {
        return string.CompareOrdinal(a.name, b.name);
    }

    protected virtual void Start()
    {
        Reposition();
    }

    /// <summary>Places the active children in rows of maxPerLine cells, left to right and top to bottom.</summary>
    public virtual void Reposition()
    {
        mReposition = false;
        int x = 0, y = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            var t = transform.GetChild(i);
            if (hideInactive && !t.gameObject.activeSelf) continue;
            t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, t.localPosition.z);
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }
    }
}

/// <summary>A bar filled from 0 to 1.</summary>
public class UIProgressBar : UIWidgetContainer
{
    public enum FillDirection
    {
        LeftToRight,
        RightToLeft,
        BottomToTop,
        TopToBottom,
    }

    public FillDirection fillDirection = FillDirection.LeftToRight;
    public int numberOfSteps;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected float mValue = 1f;

    /// <summary>Between 0 and 1, snapped to the steps when numberOfSteps is above 1; a change runs onChange.</summary>
    public virtual float value
    {
        get
        {
            if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
            return mValue;
        }
        set
        {
            var newValue = Mathf.Clamp01(value);
            if (mValue == newValue) return;
            mValue = newValue;
            EventDelegate.Execute(onChange);
        }
    }

    public int UpdateCount { get; private set; }

    public void ForceUpdate()
    {
        UpdateCount++;
    }
}

/// <summary>A progress bar the user can drag; it may be locked and carry a stop mark.</summary>
public class UISlider : UIProgressBar
{
    public bool Locked { get; set; }
    public float StopPosition { get; set; }
    public float ExternalStopValue { get; set; }
}

/// <summary>Moves its object to a target position; the stand-in puts it there at once.</summary>
public class SpringPosition : MonoBehaviour
{
    public enum Direction
    {
        None,
        Horizontal,
        Vertical,
    }

    public Vector3 target = Vector3.zero;
    public Direction DirectionConstraint { get; set; }

    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
    {
        var sp = go.GetComponent<SpringPosition>();
        if (sp == null) sp = go.AddComponent<SpringPosition>();
        sp.target = pos;
        go.transform.localPosition = pos;
        return sp;
    }
}

/// <summary>Springs a panel's content into place; present only while springing.</summary>
public class SpringPanel : MonoBehaviour
{
}
