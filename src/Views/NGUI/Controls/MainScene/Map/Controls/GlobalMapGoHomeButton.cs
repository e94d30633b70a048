/*
 * Shows an on-screen button that points from the visible map position back to the user position.
 * CalculateAngle splits the bearing into eight 45-degree sides plus an offset inside the side.
 * UpdateControl turns these into an edge position for Control, and UpdateArrow into a pivot,
 * position and rotation for Icon; UpdateButtonForInner instead moves Control freely inside
 * Container. Every update that shows the button restarts the DelayedHide coroutine, so the button
 * fades out HideDelay seconds after the last update. _dirty carries a pending show across a period
 * when the object is inactive.
 */
using System;
using System.Collections;
using Assets.Views.NGUI.Extensions.UI.Text;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Controls
{
    public class GlobalMapGoHomeButton : MonoBehaviour
    {
        /// <summary>
        /// Eight 45-degree sides in counterclockwise order starting at Left. CalculateAngle casts
        /// the sector index straight to this enum, so the order must not change.
        /// </summary>
        public enum CurrentArrowState
        {
            Left,
            BottomLeft,
            Bottom,
            RightBottom,
            Right,
            TopRight,
            Top,
            LeftTop
        }

        private const float SectorAngle = 45f;
        public UIWidget Container;
        public Transform Arrow;
        public UIWidget Icon;
        public UIWidget Control;
        public UIText Label;
        public TweenAlpha Tween;

        public bool Visible { get; private set; }
        public float HideDelay = 2f;
        /// <summary>
        /// Set when an inner update arrives while the object is inactive, so that OnEnable can show
        /// the button and schedule its hide later.
        /// </summary>
        private bool _dirty = false;


        /// <summary>
        /// The button starts hidden and fully transparent; Show fades it in through Tween.
        /// </summary>
        protected void Start()
        {
            Visible = false;
            Container.alpha = 0f;
        }

        protected void OnEnable()
        {
            if (!_dirty)
                return;
            _dirty = false;
            Show();
            StartCoroutine("DelayedHide");
        }

        public void UpdateStaticButton(Vector3 userPosition, Vector3 currentPosition, string text)
        {
            // StartCoroutine needs an active object, so an inactive button ignores the update
            // entirely.
            if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
                return;

            // Show cancels any pending hide, so restarting DelayedHide here gives a fresh
            // HideDelay countdown after each update.
            Show();
            if (gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                StartCoroutine("DelayedHide");
            }

            // This is the vector from the current position toward the user position, and the arrow
            // is rotated to point along it.
            var vector = userPosition - currentPosition;
            UpdateArrow(vector);
            Label.text = text;
        }

        /// <summary>
        /// Used when the user position may lie inside the visible area. The button hides while the
        /// two positions are within areaSize of each other; otherwise Control is moved toward the
        /// user position inside Container.
        /// </summary>
        public void UpdateButtonForInner(Vector3 userPosition, Vector3 currentPosition, float areaSize, float scale, string text)
        {
            var vector = userPosition - currentPosition;

            // ConstrainWithRadius also shortens the vector by areaSize, so Control's offset starts
            // from zero at the area's edge.
            if (!ConstrainWithRadius(ref vector, areaSize))
            {
                Hide();

                return;
            }

            if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
            {
                _dirty = true;
            }
            else
            {
                _dirty = false;
                Show();
                StartCoroutine("DelayedHide");
            }

            Label.text = text;

            CurrentArrowState side;
            float offset;
            CalculateAngle(userPosition, currentPosition, out side, out offset);


            vector.x = vector.x / scale;
            vector.y = vector.y / scale;

            // Each axis is clamped so Control stays inside Container. For example, with a 400-wide
            // container and a 100-wide control, |x| is capped at 150.
            vector.x = Mathf.Sign(vector.x) * Mathf.Min(Mathf.Abs(vector.x), Container.width / 2f - Control.width / 2f);
            vector.y = Mathf.Sign(vector.y) * Mathf.Min(Mathf.Abs(vector.y), Container.height / 2f - Control.height / 2f);

            Control.transform.localPosition = vector;

            UpdateArrow(side, offset);
        }

        /// <summary>
        /// Control is pinned to the container side facing the user position and slid along that
        /// side by the angle within the sector.
        /// </summary>
        public void UpdateButton(Vector3 userPosition, Vector3 currentPosition, string text)
        {
            if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
                return;

            Show();
            if (gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                StartCoroutine("DelayedHide");
            }


            Label.text = text;

            CurrentArrowState side;
            float offset;
            CalculateAngle(userPosition, currentPosition, out side, out offset);

            UpdateArrow(side, offset);
            UpdateControl(side, offset);
        }



        private void UpdateArrow(Vector3 position)
        {
            // Atan2 of the vector in degrees, e.g. (0, 10) gives 90 and points the arrow straight
            // up.
            var angle = Mathf.Atan2(position.y, position.x) * Mathf.Rad2Deg;
            Vector3 eulers = Vector3.zero;
            eulers.z = angle;
            Arrow.transform.localEulerAngles = eulers;
        }

        private void UpdateArrow(CurrentArrowState side, float offset)
        {

            // Distances are Control's size plus half of Icon's size, halved below. With a 100×40
            // Control and a 20×20 Icon this gives (110, 50), so on the Right side the icon sits at
            // x = 55 + 10 = 65.
            var halfContainer = new Vector2(Control.width + Icon.width / 2f, Control.height + Icon.height / 2f);

            var iconArrowWidth = Icon.width;
            // Maps the offset within the 45-degree sector to -0.5 up to 0.5, with zero at the
            // sector's centre; 30 degrees gives about 0.17.
            var offsetPercentage = offset / SectorAngle - .5f;

            var angle = Vector3.zero;
            var position = Vector2.zero;

            var pivot = UIWidget.Pivot.Right;

            // Each side's rotation matches its direction (Right 0, Top 90, Left -180, Bottom -90,
            // diagonals at ±45 and ±135), so the icon points toward the user position. Only the
            // straight sides slide with the offset; diagonals sit at fixed corners.
            switch (side)
            {
                case CurrentArrowState.Right:
                    position.x = halfContainer.x / 2f + iconArrowWidth / 2f;
                    position.y = (halfContainer.y - iconArrowWidth) * offsetPercentage;
                    break;
                case CurrentArrowState.RightBottom:
                    position.x = halfContainer.x / 2f;
                    position.y = -halfContainer.y / 2f;
                    angle.z = -SectorAngle;
                    break;
                case CurrentArrowState.Bottom:
                    position.y = -halfContainer.y / 2f;
                    position.x = (halfContainer.x - iconArrowWidth) * offsetPercentage;
                    angle.z = -SectorAngle * 2f;
                    pivot = UIWidget.Pivot.Center;
                    break;
                case CurrentArrowState.BottomLeft:
                    position.x = -halfContainer.x / 2f;
                    position.y = -halfContainer.y / 2f;
                    angle.z = -SectorAngle - 90f;
                    break;
                case CurrentArrowState.Left:
                    position.x = -halfContainer.x / 2f - iconArrowWidth / 2f;
                    angle.z = -SectorAngle * 4f;
                    // The sign is negative on Left and Top so that a growing offset slides the
                    // icon the same way the bearing to the user turns, which is counterclockwise.
                    position.y = -(halfContainer.y - iconArrowWidth) * offsetPercentage;
                    break;
                case CurrentArrowState.LeftTop:
                    position.x = -halfContainer.x / 2f;
                    position.y = halfContainer.y / 2f;
                    angle.z = 135f;
                    break;
                case CurrentArrowState.Top:
                    position.y = halfContainer.y / 2f;
                    position.x = -(halfContainer.x - iconArrowWidth) * offsetPercentage;
                    angle.z = SectorAngle * 2f;
                    pivot = UIWidget.Pivot.Center;
                    break;
                case CurrentArrowState.TopRight:
                    position.x = halfContainer.x / 2f;
                    position.y = halfContainer.y / 2f;
                    angle.z = SectorAngle;
                    break;
            }

            Icon.pivot = pivot;
            Icon.transform.localPosition = position;
            Icon.transform.localEulerAngles = angle;
        }

        /// <summary>
        /// Corners snap to the container corner and straight sides slide by the offset. For
        /// example, a 400×300 container and a 100×50 control on the Right side at offset 30 give x
        /// = 150 and y = 250 × 0.17 ≈ 41.7.
        /// </summary>
        private void UpdateControl(CurrentArrowState side, float offsetAngle)
        {
            var container = new Vector2(Container.width, Container.height);
            var control = new Vector2(Control.width, Control.height);


            var offsetPercentage = offsetAngle / SectorAngle - .5f;
            var position = Vector2.zero;
            switch (side)
            {
                case CurrentArrowState.Right:
                    position.x = container.x / 2 - control.x / 2;
                    position.y = (container.y - control.y) * offsetPercentage;
                    break;
                case CurrentArrowState.RightBottom:
                    position.x = container.x / 2 - control.x / 2;
                    position.y = -container.y / 2 + control.y / 2;
                    break;
                case CurrentArrowState.Bottom:
                    position.x = (container.x - control.x) * offsetPercentage;
                    position.y = -container.y / 2 + control.y / 2;
                    break;
                case CurrentArrowState.BottomLeft:
                    position.x = -container.x / 2 + control.x / 2;
                    position.y = -container.y / 2 + control.y / 2;
                    break;
                case CurrentArrowState.Left:
                    position.x = -container.x / 2 + control.x / 2;
                    position.y = -(container.y - control.y) * offsetPercentage;
                    break;
                case CurrentArrowState.LeftTop:
                    position.x = -container.x / 2f + control.x / 2f;
                    position.y = container.y / 2f - control.y / 2f;
                    break;
                case CurrentArrowState.Top:
                    position.x = -(container.x - control.x) * offsetPercentage;
                    position.y = container.y / 2 - control.y / 2;
                    break;
                case CurrentArrowState.TopRight:
                    position.x = container.x / 2f - control.x / 2f;
                    position.y = container.y / 2f - control.y / 2f;
                    break;
            }
            Control.transform.localPosition = position;
        }

        /// <summary>
        /// Takes the bearing from the user position to the current position in degrees and shifts
        /// it by half a sector so each side is centred on its direction. For example, a current
        /// position directly right of the user gives 0 + 22.5, which is sector 0 (Left) with offset
        /// 22.5, the middle of that sector.
        /// </summary>
        private static void CalculateAngle(Vector3 usersPosition, Vector3 currentPosition, out CurrentArrowState arrowSide, out float offset)
        {
            var angle = 180 * Math.Atan2(currentPosition.y - usersPosition.y, currentPosition.x - usersPosition.x) / Math.PI;
            angle += 22.5;

            // Atan2 yields -180 to 180, so after the shift only negative angles need wrapping.
            if (angle < 0)
                angle += 360;

            // After this angle is in 0..360, so the side index is 0..7.
            angle %= 360;

            var sector = angle / SectorAngle;
            // The offset is the angle inside the sector, from 0 up to 45.
            offset = (float)(angle % SectorAngle);
            arrowSide = (CurrentArrowState)((int)sector);
        }

        /// <summary>
        /// Cancels a pending hide on every call, and plays the fade only on the change from hidden
        /// to visible.
        /// </summary>
        public void Show()
        {
            StopCoroutine("DelayedHide");
            if (Visible)
            {
                return;
            }

            Tween.PlayForward();
            Visible = true;
        }

        public void Hide()
        {
            if (gameObject.activeSelf)
            {
                StopCoroutine("DelayedHide");
            }
            if (!Visible)
            {
                return;
            }
            Tween.PlayReverse();
            Visible = false;
        }

        /// <summary>
        /// Started after each Show, it fades the button out after HideDelay seconds unless a later
        /// Show stops it first.
        /// </summary>
        private IEnumerator DelayedHide()
        {
            yield return new WaitForSeconds(HideDelay);
            Hide();
        }

        /// <summary>
        /// Maps a side to its opposite by shifting four places, e.g. BottomLeft (1) becomes
        /// TopRight (5).
        /// </summary>
        private static CurrentArrowState InverseArrowState(CurrentArrowState state)
        {
            var index = (int)state;

            if (index < 4)
            {
                index += 4;
            }
            else
            {
                index -= 4;
            }
            return (CurrentArrowState)index;
        }


        /// <summary>
        /// Returns false when the vector lies within the radius. Otherwise it shortens the vector
        /// by the radius, e.g. (300, 400) with radius 100 becomes (240, 320), length 400; z is
        /// untouched.
        /// </summary>
        private bool ConstrainWithRadius(ref Vector3 pos, float raidusDelta)
        {
            var mag = pos.magnitude;

            if (mag <= raidusDelta)
                return false;

            pos.x = pos.x * (1 - raidusDelta / mag);
            pos.y = pos.y * (1 - raidusDelta / mag);
            
            return true;
        }
    }
}
