/*
 * Extends NGUI's UIDraggableCamera in two ways. The camera can be pushed back inside its bounds at
 * start, and again whenever the bounds root's UIRect moves or resizes. Dragging can also slow down
 * as the view nears the constraint edge. OnEnable and OnDisable pair the subscriptions to the
 * bounds rect, and both events route to ConstrainToBounds. Drag replaces the base move with a move
 * scaled per axis by a factor taken from the current constrain offset.
 */
namespace Assets.Views.Base.Common.Cameras
{
    using UnityEngine;

    /// <summary>
    /// Перетягиваемая камера, расширяющая стандартный функционал поддержкой ограничения по Bounds
    /// </summary>
    public class DraggableCamera : UIDraggableCamera
    {
        public bool ConstraintOnStart = true;

        public bool SubscribeToBounds;

        public bool EnableSpringPressing;

        /// <summary>
        /// Per-axis divisor for the spring factor. While spring pressing is on, an axis whose value
        /// is 0.0001 or less stops moving.
        /// </summary>
        public Vector2 SpringPressingScale = new Vector2(1f, 1f);

        /// <summary>
        /// Kept so that OnDisable removes the handlers from the same rect that OnEnable found.
        /// </summary>
        private UIRect _subscribedRect;

        private Vector2 _springPressing;

        protected override void Start()
        {
            base.Start();

            if (this.ConstraintOnStart)
            {
                this.ConstrainToBounds(true);
            }
        }

        protected void OnEnable()
        {
            if (!this.SubscribeToBounds || !this.rootForBounds)
            {
                return;
            }

            // The position and size events come from a UIRect on the bounds root; without one,
            // nothing is subscribed.
            this._subscribedRect = this.rootForBounds.GetComponent<UIRect>();
            if (!this._subscribedRect)
            {
                return;
            }

            this._subscribedRect.OnPositionChanged += this.OnBoundsChanged;
            this._subscribedRect.OnSizeChanged += this.OnBoundsChanged;
        }

        protected void OnDisable()
        {
            if (!this.SubscribeToBounds)
            {
                return;
            }

            if (!this._subscribedRect)
            {
                return;
            }

            this._subscribedRect.OnPositionChanged -= this.OnBoundsChanged;
            this._subscribedRect.OnSizeChanged -= this.OnBoundsChanged;
            this._subscribedRect = null;
        }

        private void OnBoundsChanged()
        {
            this.ConstrainToBounds(true);
        }

        /// <summary>
        /// Copied from UIDragCamera
        /// Чуть переделан для возможности добавления эффекта отпружинивания для заголовка шкалы
        /// </summary>
        /// <param name="delta"></param>
        public override void Drag(Vector2 delta)
        {
            // With smooth drag start, the first delta of a gesture only marks the drag as begun
            // and does not move the camera.
            if (this.smoothDragStart && !this.mDragStarted)
            {
                this.mDragStarted = true;
                return;
            }
                                  
            this.mIsMove = true; // note that we're moving.
            this.mDrag = true;
            UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

            if (this.mRoot != null)
            {
                delta *= this.mRoot.pixelSizeAdjustment;
            }

            // Reset on every call, so a drag without spring pressing moves at full speed.
            this._springPressing = new Vector2(1f, 1f);
            if (this.EnableSpringPressing)
            {
                // The offset is how far the view sits past its bounds, and values outside -1..1
                // are replaced by 1. With SpringPressingScale 1, an offset of 0 gives factor 1,
                // 0.5 gives 0.5, and 3 becomes 1 and gives 0, so the camera stops following.
                this._springPressing = (Vector2)this.CalculateConstrainOffset();
                if (this._springPressing.x > 1f || this._springPressing.x < -1f)
                {
                    this._springPressing.x = 1f;
                }

                if (this._springPressing.y > 1f || this._springPressing.y < -1f)
                {
                    this._springPressing.y = 1f;
                }

                this._springPressing.x = this.SpringPressingScale.x > 0.0001f ? 1f - Mathf.Abs(this._springPressing.x / this.SpringPressingScale.x) : 0f;
                this._springPressing.y = this.SpringPressingScale.y > 0.0001f ? 1f - Mathf.Abs(this._springPressing.y / this.SpringPressingScale.y) : 0f;
            }

            // The delta is negated and scaled by scale, the spring factor and the orthographic
            // size, then rounded to pixels.
            var move = this.RoundToPixel(new Vector2(delta.x * -scale.x * this._springPressing.x, delta.y * -scale.y * this._springPressing.y) * this.mCam.orthographicSize);
            this.mTrans.localPosition += (Vector3)move;
            // Momentum moves two thirds of the way toward the old momentum plus this step weighted
            // by momentumAmount.
            this.mMomentum = Vector2.Lerp(this.mMomentum, this.mMomentum + move * (0.01f * this.momentumAmount), 0.67f);

            // Constrain the UIPanel to within the bounds
            if (dragEffect != UIDragObject.DragEffect.MomentumAndSpring && this.ConstrainToBounds(true))
            {
                // Motion is stopped only without MomentumAndSpring, and only when
                // ConstrainToBounds returned true.
                this.mMomentum = Vector2.zero;
                this.mScroll = 0f;
                this.OnMoveFinished(); // the camera stopped moving due to inner-bound constraint
                this.mIsMove = false; // This call should clears bIsMove, but have to do this manually
            }
        }
    }
}
