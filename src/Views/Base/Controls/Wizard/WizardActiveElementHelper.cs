/*
 * Plain data describing where the wizard popup highlights, under which widget, at what scale, and
 * what to invoke on click.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard
{
	public class WizardActiveElementHelper
	{
		public bool      SectorBuilding;
		public Action    ExternalCallback;
		public Vector3   SelectionPosition;
		public UIWidget  SelectionAreaParent;
		public float     Scale;
	}
}
