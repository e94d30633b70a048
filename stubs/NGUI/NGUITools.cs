// Stands in for the NGUI kit: NGUITools and NGUIMath, its helper functions.
using UnityEngine;

/// <summary>
/// Helpers for objects of the user interface.
/// </summary>
public static class NGUITools
{
    public static Vector2 screenSize
    {
        get { return new Vector2(Screen.width, Screen.height); }
    }

    /// <summary>Instantiates prefab as a child of parent at the origin, on the parent's layer unless setLayer is false.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab, bool setLayer = true)
    {
        var go = (GameObject)Object.Instantiate(prefab);
        if (go != null && parent != null)
        {
            var t = go.transform;
            t.SetParent(parent.transform, false);
            t.localPosition = Vector3.zero;
            t.localScale = Vector3.one;
            if (setLayer) go.layer = parent.layer;
        }
        return go;
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go != null ? go.GetComponentInParent<T>() : null;
    }

    public static bool GetActive(GameObject go)
    {
        return go && go.activeInHierarchy;
    }

    public static bool GetActive(Behaviour mb)
    {
        return mb && mb.enabled && mb.gameObject.activeInHierarchy;
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go) go.SetActive(state);
    }

    public static void SetActiveSelf(GameObject go, bool state)
    {
        if (go && go.activeSelf != state) go.SetActive(state);
    }

    /// <summary>Marks an object as changed for the editor; there is no editor, so nothing happens.</summary>
    public static void SetDirty(Object obj)
    {
    }
}

/// <summary>
/// Arithmetic of the user interface.
/// </summary>
public static class NGUIMath
{
    /// <summary>Where the pivot sits in the rectangle: (0,0) bottom-left to (1,1) top-right.</summary>
    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        var v = Vector2.zero;
        if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
        else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
        if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
        else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
        return v;
    }

    /// <summary>A rectangle in pixels turned into texture coordinates of a width x height texture.</summary>
    public static Rect ConvertToTexCoords(Rect rect, int width, int height)
    {
        var final = rect;
        if (width != 0f && height != 0f)
        {
            final.x = rect.x / width;
            final.y = 1f - (rect.y + rect.height) / height;
            final.width = rect.width / width;
            final.height = rect.height / height;
        }
        return final;
    }
}
