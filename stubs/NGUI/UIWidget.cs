// Stands in for the NGUI kit: UIWidget, the base of every drawn element, and UIGeometry.
using System;
using UnityEngine;

/// <summary>
/// A widget keeps what is set on it (colour, alpha, size, depth, pivot, anchors, HSV); nothing is drawn.
/// </summary>
public class UIWidget : UIRect
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    public enum AspectRatioSource
    {
        Free,
        BasedOnWidth,
        BasedOnHeight,
    }

    /// <summary>
    /// Handlers of FinalAlphaChanged; takes both handlers without arguments and handlers of the widget.
    /// </summary>
    public sealed class AlphaHandlers
    {
        private Action _plain;
        private Action<UIWidget> _withWidget;

        public static AlphaHandlers operator +(AlphaHandlers h, Action a)
        {
            h._plain += a;
            return h;
        }

        public static AlphaHandlers operator -(AlphaHandlers h, Action a)
        {
            h._plain -= a;
            return h;
        }

        public static AlphaHandlers operator +(AlphaHandlers h, Action<UIWidget> a)
        {
            h._withWidget += a;
            return h;
        }

        public static AlphaHandlers operator -(AlphaHandlers h, Action<UIWidget> a)
        {
            h._withWidget -= a;
            return h;
        }

        public void Raise(UIWidget widget)
        {
            if (_plain != null) _plain();
            if (_withWidget != null) _withWidget(widget);
        }
    }

    public static bool UseUpdatePartGeometryOptimization { get; set; }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;

    protected Vector3 mHsv = UIGeometry.HSVzero;
    protected bool mChanged = true;
    protected UIPanel mPanel;

    public UIGeometry geometry = new UIGeometry();
    public Action onChange;
    public AlphaHandlers FinalAlphaChanged = new AlphaHandlers();
    public bool autoResizeBoxCollider;
    public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
    public float aspectRatio = 1f;

    /// <summary>How often MarkAsChanged was called.</summary>
    public int ChangeCount { get; private set; }

    public virtual Color color
    {
        get { return mColor; }
        set
        {
            if (mColor == value) return;
            mColor = value;
            Invalidate(true);
        }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set
        {
            if (mColor.a == value) return;
            mColor.a = value;
            Invalidate(true);
            FinalAlphaChanged.Raise(this);
        }
    }

    public Vector3 Hsv
    {
        get { return mHsv; }
        set
        {
            if (mHsv == value) return;
            mHsv = value;
            MarkAsChanged();
        }
    }

    public float HueShift { get { return mHsv.x; } }

    public float Saturation { get { return mHsv.y; } }

    public float Brightness { get { return mHsv.z; } }

    public Pivot pivot
    {
        get { return mPivot; }
        set
        {
            if (mPivot == value) return;
            mPivot = value;
            MarkAsChanged();
        }
    }

    public int depth
    {
        get { return mDepth; }
        set
        {
            if (mDepth == value) return;
            mDepth = value;
            MarkAsChanged();
        }
    }

    public int width
    {
        get { return mWidth; }
        // Unlike NGUI, whose width and height setters raise a value below minWidth or minHeight up
        // to that minimum, this stub keeps any value, including zero or a negative one.
        set { SetDimensions(value, mHeight); }
    }

    public int height
    {
        get { return mHeight; }
        set { SetDimensions(mWidth, value); }
    }

    public virtual int minWidth { get { return 2; } }

    public virtual int minHeight { get { return 2; } }

    public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

    public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

    /// <summary>x = left, y = bottom, z = right, w = top, around the pivot.</summary>
    public virtual Vector4 drawingDimensions
    {
        get
        {
            var offset = pivotOffset;
            float x0 = -offset.x * mWidth;
            float y0 = -offset.y * mHeight;
            return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
        }
    }

    /// <summary>Bottom-left, top-left, top-right, bottom-right, in local space.</summary>
    public override Vector3[] localCorners
    {
        get
        {
            var offset = pivotOffset;
            float x0 = -offset.x * mWidth;
            float y0 = -offset.y * mHeight;
            float x1 = x0 + mWidth;
            float y1 = y0 + mHeight;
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

    public Vector3 worldCenter
    {
        get
        {
            var offset = pivotOffset;
            return transform.TransformPoint(new Vector3((0.5f - offset.x) * mWidth, (0.5f - offset.y) * mHeight));
        }
    }

    public bool isVisible
    {
        get { return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f; }
    }

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
            return mPanel;
        }
    }

    public virtual Material material
    {
        get { return null; }
    }

    public virtual Texture mainTexture
    {
        get
        {
            var mat = material;
            return mat != null ? mat.mainTexture : null;
        }
        set { }
    }

    public void SetDimensions(int w, int h)
    {
        if (mWidth == w && mHeight == h) return;
        mWidth = w;
        mHeight = h;
        MarkAsChanged();
        ResizeCollider();
        if (onChange != null) onChange();
        RaiseSizeChange();
    }

    public override void SetRect(float x, float y, float width, float height)
    {
        var offset = pivotOffset;
        transform.localPosition = new Vector3(x + offset.x * width, y + offset.y * height);
        SetDimensions((int)Math.Round(width), (int)Math.Round(height));
        RaisePositionChanged();
    }

    /// <summary>Only records that the widget must be rebuilt.</summary>
    public void MarkAsChanged()
    {
        mChanged = true;
        ChangeCount++;
    }

    /// <summary>
    /// includeChildren is ignored in this stub. NGUI's version also refreshes the widget's cached
    /// final alpha, and when includeChildren is set it refreshes that of the child widgets too.
    /// </summary>
    public void Invalidate(bool includeChildren)
    {
        MarkAsChanged();
    }

    /// <summary>
    /// In this stub this only marks the widget changed. NGUI's version also rounds the local
    /// position to whole pixels and resets the scale to unit size.
    /// </summary>
    public void MakePixelPerfect()
    {
        MarkAsChanged();
    }

    public void ResizeCollider()
    {
        if (!autoResizeBoxCollider) return;
        var box = GetComponent<BoxCollider>();
        // This stub sets only the size, with z 0, and leaves the centre where it was. NGUI also
        // moves the box collider's centre to the widget's bounds, so a pivot other than Center
        // puts it in a different place there.
        if (box != null) box.size = new Vector3(mWidth, mHeight);
    }

    public void UpdateDrawCallUV()
    {
        mChanged = true;
    }

    public void UpdateDrawCallUVDirectly()
    {
        mChanged = true;
    }

    /// <summary>Fills the geometry buffers; nothing is drawn, so the default adds nothing.</summary>
    public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
    }

    protected virtual void Awake()
    {
    }

    protected virtual void OnEnable()
    {
        OnInit();
    }

    /// <summary>Finds the panel again and tells it the widget was added.</summary>
    protected virtual void OnInit()
    {
        mPanel = null;
        if (panel != null) panel.AddWidget(this);
    }

    protected virtual void Start()
    {
        OnStart();
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnDisable()
    {
        if (mPanel != null) mPanel.RemoveWidget(this);
        mPanel = null;
    }
}

/// <summary>
/// The vertex, UV and colour buffers a widget fills.
/// </summary>
public class UIGeometry
{
    /// <summary>The HSV that leaves colours unchanged: hue shift 0, saturation 1, brightness 1.</summary>
    public static Vector3 HSVzero
    {
        get { return new Vector3(0f, 1f, 1f); }
    }

    public BetterList<Vector3> verts = new BetterList<Vector3>();
    public BetterList<Vector2> uvs = new BetterList<Vector2>();
    public BetterList<Color32> cols = new BetterList<Color32>();

    public void Clear()
    {
        verts.Clear();
        uvs.Clear();
        cols.Clear();
    }
}
