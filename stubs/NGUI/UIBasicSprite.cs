// Stands in for the NGUI kit: UIBasicSprite, UISprite, UITexture, UIAtlas and UISpriteData.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of sprite widgets: keeps type, flip, border and HSV; filling adds no geometry.
/// </summary>
public abstract class UIBasicSprite : UIWidget
{
    public enum Type
    {
        Simple,
        Sliced,
        Tiled,
        Filled,
        Advanced,
    }

    public enum Flip
    {
        Nothing,
        Horizontally,
        Vertically,
        Both,
    }

    [SerializeField] protected Type mType = Type.Simple;
    [SerializeField] protected Flip mFlip = Flip.Nothing;

    /// <summary>Part of the widget that is drawn: x = left, y = bottom, z = right, w = top, from 0 to 1.</summary>
    protected Vector4 mDrawRegion = new Vector4(0f, 0f, 1f, 1f);

    public virtual Type type
    {
        get { return mType; }
        set
        {
            if (mType == value) return;
            mType = value;
            MarkAsChanged();
        }
    }

    public Flip flip
    {
        get { return mFlip; }
        set
        {
            if (mFlip == value) return;
            mFlip = value;
            MarkAsChanged();
        }
    }

    public virtual Vector4 border
    {
        get { return Vector4.zero; }
    }

    public virtual float pixelSize
    {
        get { return 1f; }
    }

    public virtual bool premultipliedAlpha
    {
        get { return false; }
    }

    /// <summary>Nothing is drawn, so no vertices are added.</summary>
    protected void Fill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, Rect outer, Rect inner)
    {
    }

    protected virtual void OnUpdate()
    {
    }
}

/// <summary>
/// A sprite from an atlas: keeps the atlas and the sprite name.
/// </summary>
public class UISprite : UIBasicSprite
{
    [SerializeField] private UIAtlas mAtlas;
    [SerializeField] private string mSpriteName;

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set
        {
            if (mAtlas == value) return;
            mAtlas = value;
            MarkAsChanged();
        }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set
        {
            if (mSpriteName == value) return;
            mSpriteName = value;
            MarkAsChanged();
        }
    }

    public UISpriteData GetAtlasSprite()
    {
        return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
    }
}

/// <summary>
/// A widget that shows a whole texture.
/// </summary>
public class UITexture : UIBasicSprite
{
    [SerializeField] private Texture mTexture;
    [SerializeField] private Rect mRect = new Rect(0f, 0f, 1f, 1f);

    public override Texture mainTexture
    {
        get { return mTexture; }
        set
        {
            if (mTexture == value) return;
            mTexture = value;
            MarkAsChanged();
        }
    }

    public Rect uvRect
    {
        get { return mRect; }
        set
        {
            if (mRect == value) return;
            mRect = value;
            MarkAsChanged();
        }
    }
}

/// <summary>
/// A set of named sprites; a replacement atlas, when set, answers instead.
/// </summary>
public class UIAtlas : MonoBehaviour
{
    [SerializeField] private List<UISpriteData> mSprites = new List<UISpriteData>();
    [SerializeField] private UIAtlas mReplacement;

    public List<UISpriteData> spriteList
    {
        get { return mReplacement != null ? mReplacement.spriteList : mSprites; }
        set { mSprites = value; }
    }

    public UIAtlas replacement
    {
        get { return mReplacement; }
        set { mReplacement = value != this ? value : null; }
    }

    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        foreach (var sprite in spriteList)
        {
            if (sprite.name == name) return sprite;
        }
        return null;
    }
}

/// <summary>
/// Where one sprite sits in its atlas texture.
/// </summary>
[System.Serializable]
public class UISpriteData
{
    public string name = "Sprite";
    public int x;
    public int y;
    public int width;
    public int height;
    public int paddingLeft;
    public int paddingRight;
    public int paddingTop;
    public int paddingBottom;
}
