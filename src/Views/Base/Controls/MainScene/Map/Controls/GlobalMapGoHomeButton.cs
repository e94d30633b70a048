/*
 * Drives an on-screen button that points from the current map view toward the user's own position.
 * It fades in through a tween and fades out again HideDelay seconds later. UpdateStaticButton only
 * rotates the arrow freely toward the offset. UpdateButton snaps the control to one of eight
 * border sectors of Container. UpdateButtonForInner moves the control along the offset, clamped to
 * Container, and hides it while the user lies within a radius. CalculateAngle turns a direction
 * into a sector and an in-sector offset, which UpdateArrow and UpdateControl convert into
 * positions, while Show and Hide toggle Visible and cancel any pending DelayedHide, which is
 * started by name.
 */
using System;
using System.Collections;
using Assets.Dependencies.NGUI.Scripts.UI;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Controls
{
  public class GlobalMapGoHomeButton : MonoBehaviour
  {
    #region Nested types

    /// <summary>
    /// Eight 45-degree sectors in counter-clockwise order starting at Left. CalculateAngle casts a
    /// sector number 0 to 7 straight to this enum, so the order of the members matters.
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
      LeftTop,
    }

    #endregion

    /// <summary>
    /// Width of one sector in degrees; eight sectors make the full circle.
    /// </summary>
    private const float SectorAngle = 45.0f;

    public UIWidget Container;
    public Transform Arrow;
    public UIWidget Icon;
    public UIWidget Control;
    public UITextAdapter Label;

    public TweenAlpha Tween;
    public float HideDelay = 2f;

    /// <summary>
    /// Set when UpdateButtonForInner is called while the object is inactive, so that OnEnable can
    /// show the button that was missed.
    /// </summary>
    private bool _dirty;

    public bool Visible { get; private set; }

    protected void Start()
    {
      Visible = false;
      // Starts hidden and fully transparent; Tween fades the button in on Show.
      Container.alpha = 0;
    }

    protected void OnEnable()
    {
      // Only a show deferred by UpdateButtonForInner is replayed here, and it then schedules its
      // own hide.
      if (!_dirty) return;
      _dirty = false;

      Show();
      StartCoroutine("DelayedHide");
    }

    /// <summary>
    /// Обновляет кнопку в статическое состояние
    /// </summary>
    public void UpdateStaticButton(Vector3 userPosition, Vector3 currentPosition, string text)
    {
      // Если не активен, то выходим
      if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
        return;

      // Активируем кнопку
      Show();

      // Прячем кнопку
      if (gameObject.activeSelf && gameObject.activeInHierarchy)
        StartCoroutine("DelayedHide");

      // The delta points from the view toward the user, so the arrow turns to face home.
      var delta = userPosition - currentPosition;
      UpdateArrow(delta);

      // Обновляем текст
      Label.text = text;
    }

    public void UpdateButtonForInner(Vector3 userPosition, Vector3 currentPosition, float areaSize, float scale, string text)
    {
      var delta = userPosition - currentPosition;
      // Shortens delta by areaSize along its own direction. A result of false means the user is
      // within areaSize, so the button is not needed.
      var outside = ConstrainWithRadius(ref delta, areaSize);
      if (!outside)
      {
        Hide();
        return;
      }

      // An inactive object cannot run coroutines, so the show is deferred to OnEnable through
      // _dirty.
      if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
      {
        _dirty = true;
      }
      else
      {
        _dirty = false;

        // Активируем кнопку
        Show();
        StartCoroutine("DelayedHide");
      }

      Label.text = text;

      GlobalMapGoHomeButton.CurrentArrowState arrowState;
      float offset;
      // The sector and offset decide which side of the control the icon sits on.
      CalculateAngle(userPosition, currentPosition, out arrowState, out offset);

      // Converts the map-space offset into the container's local units before clamping.
      delta.x /= scale;
      delta.y /= scale;

      // Clamps each axis on its own and keeps the sign, so the control stays inside Container. For
      // example, a Container width of 400 and a Control width of 100 allow |x| up to 150, so an x
      // of -300 becomes -150.
      delta.x = Mathf.Sign(delta.x) * Mathf.Min(Mathf.Abs(delta.x), Container.width / 2f - Control.width / 2f);
      delta.y = Mathf.Sign(delta.y) * Mathf.Min(Mathf.Abs(delta.y), Container.height / 2f - Control.height / 2f);
      Control.transform.localPosition = delta;

      UpdateArrow(arrowState, offset);
    }

    /// <summary>
    /// Обновляет кнопку
    /// </summary>
    public void UpdateButton(Vector3 userPosition, Vector3 currentPosition, string text)
    {
      // Если не активен, то выходим
      if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
        return;

      // Активируем кнопку
      Show();

      // Прячем кнопку
      if (gameObject.activeSelf && gameObject.activeInHierarchy)
        StartCoroutine("DelayedHide");

      // Обновляем текст на кнопке
      Label.text = text;

      GlobalMapGoHomeButton.CurrentArrowState arrowState;
      float offset;
      CalculateAngle(userPosition, currentPosition, out arrowState, out offset);
      UpdateArrow(arrowState, offset);
      // Unlike UpdateButtonForInner, this version pins the control to the container border of the
      // sector.
      UpdateControl(arrowState, offset);
    }

    private void UpdateArrow(Vector3 position)
    {
      // Atan2 gives the vector's angle from the +x axis, and that angle becomes the arrow's z
      // rotation.
      var angle = Mathf.Atan2(position.y, position.x) * Mathf.Rad2Deg;
      var localEulerAngles = Vector3.zero;
      localEulerAngles.z = angle;
      Arrow.transform.localEulerAngles = localEulerAngles;
    }

    private void UpdateArrow(CurrentArrowState side, float offset)
    {
      // The control's size plus half the icon on each axis; the icon is placed on the border of
      // this enlarged box.
      var realSizeControler = new Vector2(Control.width + Icon.width / 2f, Control.height + Icon.height / 2f);
      var iconSize = Icon.width;

      #region Magic

      // Maps the offset inside a sector, 0 to 45 degrees, to the range -0.5 to 0.5, so the icon
      // slides along a side as the direction turns. For example, an offset of 33.75 gives 0.25.
      var coefficient = offset / SectorAngle - 0.5f;

      var localEulerAngles = Vector3.zero;
      var pos = Vector2.zero;
      var pivot = UIWidget.Pivot.Right;
      // In side sectors the icon slides along the edge by the coefficient; in corner sectors it is
      // pinned to the box corner and rotated by a multiple of 45 degrees. Left and Top negate the
      // slide so that on every side the position follows the direction as it turns
      // counter-clockwise.
      switch (side)
      {
        case GlobalMapGoHomeButton.CurrentArrowState.Right:
          pos.x = realSizeControler.x / 2 + iconSize / 2f;
          pos.y = (realSizeControler.y - iconSize) * coefficient;
          break;
        case GlobalMapGoHomeButton.CurrentArrowState.RightBottom:
          pos.x = realSizeControler.x / 2;
          pos.y = -realSizeControler.y / 2;
          localEulerAngles.z = -45;
          break;
        case GlobalMapGoHomeButton.CurrentArrowState.Bottom:
          pos.y = -realSizeControler.y / 2;
          pos.x = (realSizeControler.x - iconSize) * coefficient;
          localEulerAngles.z = -90;
          pivot = UIWidget.Pivot.Center;
          break;
        case GlobalMapGoHomeButton.CurrentArrowState.BottomLeft:
          pos.x = -realSizeControler.x / 2;
          pos.y = -realSizeControler.y / 2;
          localEulerAngles.z = -135;
          break;
        case GlobalMapGoHomeButton.CurrentArrowState.Left:
          pos.x = -realSizeControler.x / 2 - iconSize / 2f;
          localEulerAngles.z = -180;
          pos.y = -(realSizeControler.y - iconSize) * coefficient;
          break;
        case GlobalMapGoHomeButton.CurrentArrowState.LeftTop:
          pos.x = -realSizeControler.x / 2;
          pos.y = realSizeControler.y / 2;
          localEulerAngles.z = 135;
          break;
        case GlobalMapGoHomeButton.CurrentArrowState.Top:
          pos.y = realSizeControler.y / 2;
          pos.x = -(realSizeControler.x - iconSize) * coefficient;
          localEulerAngles.z = 90;
          pivot = UIWidget.Pivot.Center;
          break;
        case GlobalMapGoHomeButton.CurrentArrowState.TopRight:
          pos.x = realSizeControler.x / 2;
          pos.y = realSizeControler.y / 2;
          localEulerAngles.z = 45;
          break;
      }

      #endregion

      // Top and Bottom use a centred pivot; the other sectors keep the right pivot set above.
      Icon.pivot = pivot;
      Icon.transform.localPosition = pos;
      Icon.transform.localEulerAngles = localEulerAngles;
    }

    private void UpdateControl(CurrentArrowState side, float offsetAngle)
    {
      var containerSize = new Vector2(Container.width, Container.height);
      var realSizeControler = new Vector2(Control.width, Control.height);

      #region Magic

      // The same -0.5 to 0.5 slide as in UpdateArrow, but here it moves the whole control along
      // the inside edge of Container; corner sectors put the control in the matching inner corner.
      var coefficient = offsetAngle / SectorAngle - 0.5f;
      var pos = Vector2.zero;
      switch (side)
      {
        case GlobalMapGoHomeButton.CurrentArrowState.Right:
          pos.x = containerSize.x / 2 - realSizeControler.x / 2;
          pos.y = (containerSize.y - realSizeControler.y) * coefficient;
          break;
        case GlobalMapGoHomeButton.CurrentArrowState.RightBottom:
          pos.x = containerSize.x / 2 - realSizeControler.x / 2;
          pos.y = -containerSize.y / 2 + realSizeControler.y / 2;
          break;
        case GlobalMapGoHomeButton.CurrentArrowState.Bottom:
          pos.x = (containerSize.x - realSizeControler.x) * coefficient;
          pos.y = -containerSize.y / 2 + realSizeControler.y / 2;
          break;
        case GlobalMapGoHomeButton.CurrentArrowState.BottomLeft:
          pos.x = -containerSize.x / 2 + realSizeControler.x / 2;
          pos.y = -containerSize.y / 2 + realSizeControler.y / 2;
          break;
        case GlobalMapGoHomeButton.CurrentArrowState.Left:
          pos.x = -containerSize.x / 2 + realSizeControler.x / 2;
          pos.y = -(containerSize.y - realSizeControler.y) * coefficient;
          break;
        case GlobalMapGoHomeButton.CurrentArrowState.LeftTop:
          pos.x = -containerSize.x / 2 + realSizeControler.x / 2;
          pos.y = containerSize.y / 2 - realSizeControler.y / 2;
          break;
        case GlobalMapGoHomeButton.CurrentArrowState.Top:
          pos.x = -(containerSize.x - realSizeControler.x) * coefficient;
          pos.y = containerSize.y / 2 - realSizeControler.y / 2;
          break;
        case GlobalMapGoHomeButton.CurrentArrowState.TopRight:
          pos.x = containerSize.x / 2 - realSizeControler.x / 2;
          pos.y = containerSize.y / 2 - realSizeControler.y / 2;
          break;
      }

      #endregion

      Control.transform.localPosition = pos;
    }

    /// <summary>
    /// Measures the direction from the user's position to the current one, so sector Left means the
    /// user lies to the left of the view.
    /// </summary>
    private static void CalculateAngle(Vector3 usersPosition, Vector3 currentPosition, out GlobalMapGoHomeButton.CurrentArrowState arrowSide, out float offset)
    {
      // radians to degrees
      var angle = 180 * Math.Atan2(currentPosition.y - usersPosition.y, currentPosition.x - usersPosition.x) / Math.PI;

      // смещение на половину сектора (45/2 градуса)
      angle += 22.50;

      // отрицательные углы 0-180-0-180...
      // нужно чтобы шли 0,90,180,270
      if (angle < 0)
        angle += 360;

      // After the half-sector shift and the wrap of negative values, the angle lies in [0, 360),
      // so part is 0 to 7 and offset is 0 to 45. For example, a direction of 100 degrees becomes
      // 122.5, which is sector 2 (Bottom) with an offset of 32.5.
      angle = angle % 360;

      // находим сектор
      var part = angle / 45;

      // смещение
      offset = (float)(angle % 45);

      // определяем сектор дислокации
      arrowSide = (GlobalMapGoHomeButton.CurrentArrowState)(int)part;
    }

    public void Show()
    {
      // Any pending hide is cancelled even when the button is already visible, so a Show followed
      // by a new DelayedHide restarts the timer.
      StopCoroutine("DelayedHide");

      if (Visible)
        return;

      Tween.PlayForward();
      Visible = true;
    }

    public void Hide()
    {
      // Hide can be reached from UpdateButtonForInner while the object is inactive; in that case
      // no coroutine is stopped.
      if (gameObject.activeSelf) StopCoroutine("DelayedHide");

      if (!Visible)
        return;

      Tween.PlayReverse();
      Visible = false;
    }

    private IEnumerator DelayedHide()
    {
      // Waits HideDelay seconds; Show and Hide stop it by name.
      yield return new WaitForSeconds(HideDelay);
      Hide();
    }

    /// <summary>
    /// Returns the opposite sector, since adding or subtracting 4 turns the direction by 180
    /// degrees. For example, Left becomes Right.
    /// </summary>
    private static GlobalMapGoHomeButton.CurrentArrowState InverseArrowState(GlobalMapGoHomeButton.CurrentArrowState state)
    {
      var tmpState = (int) state;
      if (tmpState < 4)
        tmpState += 4;
      else
        tmpState -= 4;

      return (GlobalMapGoHomeButton.CurrentArrowState) tmpState;
    }

    /// <summary>
    /// Returns false when pos lies within the radius; otherwise it scales x and y so the vector is
    /// shortened by exactly the radius. For example, pos (300, 400) with a radius of 100 has length
    /// 500 and becomes (240, 320), which has length 400.
    /// </summary>
    private bool ConstrainWithRadius(ref Vector3 pos, float raidusDelta)
    {
      var delta = pos.magnitude;
      if (delta <= raidusDelta)
        return false;

      pos.x = pos.x * (1 - raidusDelta/delta);
      pos.y = pos.y * (1 - raidusDelta/delta);
      return true;
    }
  }
}
