// Stands in for the NGUI kit: UITweener and the tweens the game uses (position, alpha, colour, height, volume).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves a value from 0 to 1 (forward) or back over its duration, frame by frame, and runs onFinished at the end.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    /// <summary>The tweener whose onFinished is running.</summary>
    public static UITweener current;

    public AnimationCurve animationCurve;
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private float mFactor;
    private float mDelayLeft;
    private int mDirection = 1;

    /// <summary>When set, enabling the tween starts it again from its beginning.</summary>
    public bool ResetOnEnable { get; set; }

    public float tweenFactor
    {
        get { return mFactor; }
        set { mFactor = Mathf.Clamp01(value); }
    }

    public static T Begin<T>(GameObject go, float duration, AnimationCurve curve = null) where T : UITweener
    {
        var comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.duration = duration;
        comp.mFactor = 0f;
        comp.mDirection = 1;
        comp.mDelayLeft = comp.delay;
        if (curve != null) comp.animationCurve = curve;
        comp.enabled = true;
        return comp;
    }

    public void SetOnFinished(EventDelegate.Callback del)
    {
        onFinished.Clear();
        AddOnFinished(del);
    }

    public void SetOnFinished(EventDelegate del)
    {
        onFinished.Clear();
        AddOnFinished(del);
    }

    public void AddOnFinished(EventDelegate.Callback del)
    {
        onFinished.Add(new EventDelegate(del));
    }

    public void AddOnFinished(EventDelegate del)
    {
        onFinished.Add(del);
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    /// <summary>Runs the tween toward its end (forward) or its beginning from where it is now.</summary>
    public virtual void Play(bool forward)
    {
        mDirection = forward ? 1 : -1;
        mDelayLeft = delay;
        enabled = true;
    }

    public void ResetToBeginning()
    {
        mFactor = mDirection < 0 ? 1f : 0f;
        Sample(mFactor, false);
    }

    /// <summary>Stops the tween where it is, without running onFinished.</summary>
    public void Stop()
    {
        enabled = false;
    }

    public void Sample(float factor, bool isFinished)
    {
        var val = Mathf.Clamp01(factor);
        if (animationCurve != null) val = animationCurve.Evaluate(val);
        OnUpdate(val, isFinished);
    }

    public virtual void SetStartToCurrentValue()
    {
    }

    public virtual void SetEndToCurrentValue()
    {
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    protected virtual void OnEnable()
    {
        if (ResetOnEnable) ResetToBeginning();
    }

    /// <summary>Advances by the frame's time; at the end it samples the end value, disables itself and runs onFinished.</summary>
    protected void Update()
    {
        // Frame time here is always Unity's scaled Time.deltaTime; NGUI's UITweener can instead
        // advance by unscaled time through its ignoreTimeScale setting.
        float delta = Time.deltaTime;
        if (mDelayLeft > 0f)
        {
            mDelayLeft -= delta;
            return;
        }

        mFactor += (duration > 0f ? delta / duration : 1f) * mDirection;
        if (mFactor > 0f && mFactor < 1f)
        {
            Sample(mFactor, false);
            return;
        }

        // In this stub, reaching either end always finishes the tween and disables it. NGUI's
        // UITweener has a style setting whose Loop and PingPong values wrap or reverse the factor
        // instead, and only Once finishes here.
        mFactor = Mathf.Clamp01(mFactor);
        Sample(mFactor, true);
        enabled = false;
        var previous = current;
        current = this;
        EventDelegate.Execute(onFinished);
        current = previous;
    }
}

/// <summary>Tweens its object's position.</summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool worldSpace;

    public Vector3 value
    {
        get { return worldSpace ? transform.position : transform.localPosition; }
        set
        {
            if (worldSpace) transform.position = value;
            else transform.localPosition = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Vector3.Lerp(from, to, factor);
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, AnimationCurve curve = null)
    {
        var comp = Begin<TweenPosition>(go, duration, curve);
        comp.from = comp.value;
        comp.to = pos;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }

    public override void SetStartToCurrentValue()
    {
        from = value;
    }

    public override void SetEndToCurrentValue()
    {
        to = value;
    }
}

/// <summary>Tweens the alpha of its object's rectangle (widget or panel).</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    private UIRect mRect;

    public float value
    {
        get
        {
            if (mRect == null) mRect = GetComponent<UIRect>();
            return mRect != null ? mRect.alpha : 1f;
        }
        set
        {
            if (mRect == null) mRect = GetComponent<UIRect>();
            if (mRect != null) mRect.alpha = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        var comp = Begin<TweenAlpha>(go, duration);
        comp.from = comp.value;
        comp.to = alpha;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }

    public override void SetStartToCurrentValue()
    {
        from = value;
    }

    public override void SetEndToCurrentValue()
    {
        to = value;
    }
}

/// <summary>Tweens the colour of its object's widget.</summary>
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    private UIWidget mWidget;

    public Color value
    {
        get
        {
            if (mWidget == null) mWidget = GetComponent<UIWidget>();
            return mWidget != null ? mWidget.color : Color.white;
        }
        set
        {
            if (mWidget == null) mWidget = GetComponent<UIWidget>();
            if (mWidget != null) mWidget.color = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = new Color(
            Mathf.Lerp(from.r, to.r, factor),
            Mathf.Lerp(from.g, to.g, factor),
            Mathf.Lerp(from.b, to.b, factor),
            Mathf.Lerp(from.a, to.a, factor));
    }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        var comp = Begin<TweenColor>(go, duration);
        comp.from = comp.value;
        comp.to = color;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }

    public override void SetStartToCurrentValue()
    {
        from = value;
    }

    public override void SetEndToCurrentValue()
    {
        to = value;
    }
}

/// <summary>Tweens the height of its object's widget.</summary>
public class TweenHeight : UITweener
{
    public int from = 100;
    public int to = 100;

    private UIWidget mWidget;

    public int value
    {
        get
        {
            if (mWidget == null) mWidget = GetComponent<UIWidget>();
            return mWidget != null ? mWidget.height : 0;
        }
        set
        {
            if (mWidget == null) mWidget = GetComponent<UIWidget>();
            if (mWidget != null) mWidget.height = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.RoundToInt(from * (1f - factor) + to * factor);
    }

    public static TweenHeight Begin(UIWidget widget, float duration, int height)
    {
        var comp = Begin<TweenHeight>(widget.gameObject, duration);
        comp.from = widget.height;
        comp.to = height;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }

    public override void SetStartToCurrentValue()
    {
        from = value;
    }

    public override void SetEndToCurrentValue()
    {
        to = value;
    }
}

/// <summary>Tweens the volume of its object's audio source.</summary>
public class TweenVolume : UITweener
{
    public float from = 1f;
    public float to = 1f;

    private AudioSource mSource;

    public float value
    {
        get
        {
            if (mSource == null) mSource = GetComponent<AudioSource>();
            return mSource != null ? mSource.volume : 0f;
        }
        set
        {
            if (mSource == null) mSource = GetComponent<AudioSource>();
            if (mSource != null) mSource.volume = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }
}
