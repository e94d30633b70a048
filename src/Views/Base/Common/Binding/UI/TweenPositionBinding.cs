/*
 * Plays an entrance animation each time the bound boolean becomes true. The target is put back to
 * StartAlpha and a start position, a TweenPosition on it is restarted, and TweenAlpha fades it to
 * TargetAlpha. OnAwake finds the TweenPosition and caches where SetAlpha writes; false values do
 * nothing.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI
{
	[AddComponentMenu("Braredex/Binding/Tween Position Binding")]
	[Serializable]
	public class TweenPositionBinding : NguiBooleanBinding
	{
	    public float Duration;

	    public float StartAlpha;

	    public float TargetAlpha;

	    public Vector3 StartPosition;

	    public Vector3 TargetPosition;

	    public GameObject TweenObject;

	    public GameObject LookAtObject;

	    private TweenPosition _tweenPosition;
	    private UIRect _rect;
	    private SpriteRenderer _sprite;
	    private Material _mat;

	    protected override void OnAwake()
	    {
	        base.OnAwake();

	        // TweenObject must be assigned in the Inspector, or awake fails with this exception.
	        if (this.TweenObject == null)
	        {
                throw new Exception("UIWidget wasn't found (TweenPositionBinding)");
            }

	        this._tweenPosition = this.TweenObject.GetComponent<TweenPosition>();

	        if (!this.TweenObject)
	        {
	            this.TweenObject = this.gameObject;
	        }

	        this.Cache();
	    }

	    /// <summary>
	    /// Chooses where SetAlpha writes. It uses the UIRect on TweenObject, its SpriteRenderer, or
	    /// its Renderer's material; with neither sprite nor material, the first UIRect in
	    /// TweenObject or its children is used.
	    /// </summary>
	    private void Cache()
	    {
	        this._rect = this.TweenObject.GetComponent<UIRect>();
	        this._sprite = this.TweenObject.GetComponent<SpriteRenderer>();

	        if (this._mat == null && this._sprite == null)
	        {
	            var renderer = this.TweenObject.GetComponent<Renderer>();

	            if (renderer != null)
	                this._mat = renderer.material;

	            if (this._mat == null)
	                this._rect = this.TweenObject.GetComponentInChildren<UIRect>();
	        }
	    }

	    /// <summary>
	    /// Writes only to the first cached target in the order UIRect, SpriteRenderer, material,
	    /// and does nothing if none is cached. Color is a struct, so it is read, changed and
	    /// assigned back.
	    /// </summary>
	    private void SetAlpha(float value)
	    {
	        // First try to use NGUI
	        if (this._rect != null)
	        {
	            this._rect.alpha = value;
	        }
	        else if (this._sprite != null)
	        {
	            var c = this._sprite.color;

	            c.a = value;
	            this._sprite.color = c;
	        }
	        else if (this._mat != null)
	        {
	            var c = this._mat.color;

	            c.a = value;
	            _mat.color = c;
	        }
	    }

	    protected override void ApplyNewValue(bool newValue)
	    {
	        // Only a change to true plays the animation.
	        if (!newValue)
            {
                return;
            }

	        this.SetStartValues();

	        if (this._tweenPosition != null)
	        {
	            // Resetting before PlayForward makes the tween start again from the beginning even
	            // after it has already run.
	            this._tweenPosition.ResetToBeginning();
	            this._tweenPosition.PlayForward();
	        }

	        TweenAlpha.Begin(this.TweenObject, this.Duration, this.TargetAlpha);
	    }

	    private void SetStartValues()
	    {
	        if (!this.TweenObject)
	        {
                return;
            }

	        this.SetAlpha(this.StartAlpha);

	        // Y follows LookAtObject's local Y when set, else StartPosition.y. As a Vector2 the
	        // value lands with z = 0, so StartPosition (10, 20, 5) with no LookAtObject gives (10,
	        // 20, 0).
	        var pos = new Vector2(this.StartPosition.x, this.LookAtObject == null ? this.StartPosition.y : this.LookAtObject.transform.localPosition.y);

	        this.TweenObject.transform.localPosition = pos;
	    }
	}
}
