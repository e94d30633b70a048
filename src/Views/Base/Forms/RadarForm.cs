/*
 * Radar form view that shows its Background object as a placeholder while the opening animation
 * runs and hides it when the animation ends. If FormsController.EnableFormAnimation is false,
 * OnOpened hides Background right away.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Nords.Forms;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Animations;
using UnityEngine;

namespace Assets.Views.Base.Forms
{
	public class RadarForm : Form<NordsRadarContext>
	{
		public GameObject Background;

        public override FormType Type 
		{
			get { return FormType.RadarForm; }
		}

        protected override void OnOpened()
        {
            if (!FormsController.EnableFormAnimation)
            {
                HideStub();
            }
        }

		protected override void OnAnimationStarted()
		{
			ShowStub();
		}

		protected override void OnAnimationEnded()
		{
			HideStub();
		}

		protected void HideStub()
		{
            // Unity's bool conversion skips a Background that is unassigned or destroyed.
            if (Background)
            {
                Background.SetActive(false);
            }
		}

        protected void ShowStub()
        {
            if (Background)
            {
                Background.SetActive(true);
            }
        }
	}
}
