/*
 * Chat form view that swaps between a placeholder and its real content around the form's opening
 * animation. When the animation starts, ShowStub shows Background and TargetsToHide and
 * deactivates Targets with widget alpha 0. When the animation ends, HideStub reverses this. If
 * FormsController.EnableFormAnimation is false, OnOpened calls HideStub directly so the content is
 * visible.
 */
using System;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.Chat;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Animations;
using FormContext=Assets.ViewModel.Base.Forms.Chat.ChatContext;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.Base.Forms
{
	public class ChatForm : Form<FormContext>
	{
		public List<GameObject> Targets;
		public GameObject Background;
		public List<GameObject> TargetsToHide;

		public override FormType Type 
		{
			get { return FormType.ChatForm; }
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

        protected void ShowStub()
        {
            if (Background)
            {
                Background.SetActive(true);
            }
            ActiveTargetsToHide(true);
            SetActivity(false);
        }

        protected void HideStub()
        {
            if (Background)
            {
                Background.SetActive(false);
            }
            ActiveTargetsToHide(false);
            SetActivity(true);
        }

        /// <summary>
        /// Null entries in Targets are skipped. Widget alpha follows the active flag, 1 when active
        /// and 0 when not, so a reactivated widget is fully visible.
        /// </summary>
        protected void SetActivity(bool active)
        {
            foreach (var gObject in Targets.Where(t => t != null))
            {
                gObject.SetActive(active);

                var gWidget = gObject.GetComponent<UIWidget>();
                
                if (gWidget)
                {
                    gWidget.alpha = active == false ? 0 : 1;
                }
            }
        }

		/// <summary>
		/// TargetsToHide may be null as a whole, but its entries are used without null checks.
		/// </summary>
		protected void ActiveTargetsToHide(bool show)
		{
			if (TargetsToHide != null)
			{
				foreach (var to in TargetsToHide)
				{
					to.SetActive(show);
				}
			}
		}
	}
}
