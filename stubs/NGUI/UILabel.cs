// Stands in for the NGUI kit: UILabel, the text widget.
using UnityEngine;

/// <summary>
/// A text widget: keeps its text, font size, overflow and effect; nothing is measured or drawn.
/// </summary>
public class UILabel : UIWidget
{
    public enum Overflow
    {
        ShrinkContent,
        ClampContent,
        ResizeFreely,
        ResizeHeight,
    }

    public enum Effect
    {
        None,
        Shadow,
        Outline,
        Outline8,
    }

    [SerializeField] protected string mText = "";
    [SerializeField] protected int mFontSize = 16;
    [SerializeField] protected Overflow mOverflow = Overflow.ShrinkContent;
    [SerializeField] protected Effect mEffectStyle = Effect.None;
    [SerializeField] protected bool mEllipses;

    /// <summary>How much the content was shrunk to fit (1 = not shrunk).</summary>
    protected float mScale = 1f;

    public string text
    {
        get { return mText; }
        set
        {
            var newText = value ?? "";
            if (mText == newText) return;
            mText = newText;
            ProcessText();
            MarkAsChanged();
        }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set
        {
            if (mFontSize == value) return;
            mFontSize = value;
            MarkAsChanged();
        }
    }

    public Overflow overflowMethod
    {
        get { return mOverflow; }
        set
        {
            if (mOverflow == value) return;
            mOverflow = value;
            MarkAsChanged();
        }
    }

    public Effect effectStyle
    {
        get { return mEffectStyle; }
        set
        {
            if (mEffectStyle == value) return;
            mEffectStyle = value;
            MarkAsChanged();
        }
    }

    public bool Ellipses
    {
        get { return mEllipses; }
        set
        {
            if (mEllipses == value) return;
            mEllipses = value;
            MarkAsChanged();
        }
    }

    protected void ProcessText()
    {
        ProcessText(false, true);
    }

    /// <summary>Text is not measured: the size is kept and the scale stays 1.</summary>
    protected virtual void ProcessText(bool legacyMode, bool full)
    {
        mScale = 1f;
    }
}
