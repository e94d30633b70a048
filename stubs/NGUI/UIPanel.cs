// Stands in for the NGUI kit: UIPanel, UIDrawCall and UIRoot.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A panel groups widgets; it keeps its depth, clipping offset and size. Nothing is drawn.
/// </summary>
public class UIPanel : UIRect
{
    [SerializeField] private float mWidth = 100f;
    [SerializeField] private float mHeight = 100f;
    private readonly List<UIDrawCall> mDrawCalls = new List<UIDrawCall>();

    public event Action<UIWidget> OnWidgetAdded;
    public event Action<UIWidget> OnWidgetRemoved;

    public Vector2 clipOffset;
    public int startingRenderQueue = 3000;
    public bool HasGlobalDedth { get; set; }
    public int GlobalDepth { get; set; }

    /// <summary>How often Refresh or Update was called.</summary>
    public int RefreshCount { get; private set; }

    public int height
    {
        get { return (int)mHeight; }
    }

    public List<UIDrawCall> drawCalls
    {
        get { return mDrawCalls; }
    }

    public override Vector3[] localCorners
    {
        get
        {
            float x0 = clipOffset.x - mWidth * 0.5f, y0 = clipOffset.y - mHeight * 0.5f;
            float x1 = x0 + mWidth, y1 = y0 + mHeight;
            return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
        }
    }

    public override Vector3[] worldCorners
    {
        get
        {
            var corners = localCorners;
            for (int i = 0; i < 4; i++) corners[i] = transform.TransformPoint(corners[i]);
            return corners;
        }
    }

    public override void SetRect(float x, float y, float width, float height)
    {
        base.SetRect(x, y, width, height);
        mWidth = width;
        mHeight = height;
        RaiseSizeChange();
    }

    /// <summary>The nearest panel at or above the transform; adds one to its object when none is found and createIfMissing is set.</summary>
    public static UIPanel Find(Transform trans, bool createIfMissing, int layer)
    {
        var panel = trans.GetComponentInParent<UIPanel>();
        if (panel == null && createIfMissing) panel = trans.gameObject.AddComponent<UIPanel>();
        return panel;
    }

    public Vector2 GetViewSize()
    {
        return new Vector2(mWidth, mHeight);
    }

    /// <summary>Offset that would bring the min..max area inside the panel's view.</summary>
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        var corners = localCorners;
        return new Vector3(Offset(min.x, max.x, corners[0].x, corners[2].x), Offset(min.y, max.y, corners[0].y, corners[2].y));
    }

    private static float Offset(float contentMin, float contentMax, float viewMin, float viewMax)
    {
        if (contentMax - contentMin > viewMax - viewMin) return contentMin > viewMin ? viewMin - contentMin : (contentMax < viewMax ? viewMax - contentMax : 0f);
        if (contentMin < viewMin) return viewMin - contentMin;
        if (contentMax > viewMax) return viewMax - contentMax;
        return 0f;
    }

    public bool IsVisible(UIWidget w)
    {
        return w != null && w.enabled && w.gameObject.activeInHierarchy && w.finalAlpha > 0.001f;
    }

    internal void AddWidget(UIWidget w)
    {
        if (OnWidgetAdded != null) OnWidgetAdded(w);
    }

    internal void RemoveWidget(UIWidget w)
    {
        if (OnWidgetRemoved != null) OnWidgetRemoved(w);
    }

    public void Refresh()
    {
        RefreshCount++;
    }

    public void Update()
    {
        RefreshCount++;
    }
}

/// <summary>
/// One batch of a panel's widgets: the widget depth range it covers.
/// </summary>
public class UIDrawCall : MonoBehaviour
{
    public int depthStart = int.MaxValue;
    public int depthEnd = int.MinValue;
}

/// <summary>
/// The root of a user interface: its height in virtual pixels and the pixel size adjustment.
/// </summary>
public class UIRoot : MonoBehaviour
{
    public static readonly List<UIRoot> list = new List<UIRoot>();

    public int manualHeight = 720;

    public int activeHeight
    {
        get { return manualHeight; }
    }

    public float pixelSizeAdjustment
    {
        get { return GetPixelSizeAdjustment(Screen.height); }
    }

    /// <summary>Virtual pixels per screen pixel for a screen of the given height.</summary>
    public float GetPixelSizeAdjustment(int height)
    {
        return height > 0 ? (float)activeHeight / height : 1f;
    }

    protected virtual void OnEnable()
    {
        list.Add(this);
    }

    protected virtual void OnDisable()
    {
        list.Remove(this);
    }
}
