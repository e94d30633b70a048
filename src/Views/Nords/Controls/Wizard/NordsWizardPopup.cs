/*
 * Wizard popup that points at a target object. SetTarget keeps the target, a position and a scale
 * in static fields and applies them at once if a popup is open. OnOpened records the open instance
 * and applies the stored target, and OnClosed clears both. HandleTarget sizes the Pointer widget
 * and stretches PointingShade around it.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Nords.Popups;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Controls.Wizard;
using Assets.Views.Base.Sound;


using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard
{
	public class NordsWizardPopup : Popup<Assets.ViewModel.Base.Popups.WizardPopupContextStub<WizardStepUIState>>
	{
		public UIWidget Pointer;
		public UIWidget PointingShade;
		public PlaySound Player;

		/// <summary>
		/// Shade size per pointer unit: a 200 by 200 pointer gets an 8000 by 8000 shade, anchored
		/// from -4000 to +4000 around the pointer on each axis.
		/// </summary>
		private const int WMultiplier = 40;
		private const int HMultiplier = 40;

		private static NordsWizardPopup _instance;
		private static GameObject _target;

		private static Vector3 _position;
		private static float _scale;

		public override PopupType Type
		{
			get { return PopupType.WizardPopup; }
		}

		public static void SetTarget(GameObject target, Vector3 position, float scale = 1.0f)
		{
			_target = target;
			_position = position;
			_scale = scale;
			if (_instance != null)
			{
				_instance.HandleTarget();
			}
		}

		protected override void OnOpened()
		{
			_instance = this;
			HandleTarget();

			base.OnOpened();
		}

		protected override void OnClosed()
		{
			_target = null;
			_instance = null;

			base.OnClosed();
		}

		private void HandleTarget()
		{
			if (_target == null)
				return;

			UIWidget targetWidget = _target.GetComponent<UIWidget>();

			// Pointer size used when the target has no UIWidget.
			int wP = 200;
			int hP = 200;

			if (targetWidget != null)
			{
				wP = targetWidget.width;
				hP = targetWidget.height;
			}
			else
			{
				// Position is divided by scale; with position 400 and scale 2 the pointer goes to
				// 200. Anchors to an earlier widget target are cleared first.
				Pointer.SetAnchor((GameObject)null);
				Pointer.transform.position = _position / _scale;
			}

			Pointer.SetDimensions(wP, hP);

			// A widget target is anchored with zero offsets only after the size is set.
			if (targetWidget != null)
			{
				SetPointerAnchors();
			}

			int w = wP * WMultiplier;
			int h = hP * HMultiplier;

			SetShadeAnchors(w, h);
		}

		private void SetPointerAnchors()
		{
			Pointer.SetAnchor(_target, 0, 0, 0, 0);
			Pointer.ResetAndUpdateAnchors();
		}

		private void SetShadeAnchors(int w = 0, int h = 0)
		{
			PointingShade.SetAnchor(Pointer.gameObject, (-1) * w / 2, (-1) * h / 2, w / 2, h / 2);
			PointingShade.ResetAnchors();
		}
	}
}
