/*
 * Resizes the Target widget to fit inside the Parent widget's local size while keeping Target's
 * own width-to-height ratio. The handlers are subscribed in OnEnable and removed in OnDisable. A
 * change to Target re-measures its ratio and then refits it. A change to Parent only refits, using
 * the ratio stored in OriginalRatio. Enabling the component also runs a refit right away.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.UI
{
	public class WidgetSizeController : MonoBehaviour
	{
		public enum ResizeTypeEnum
		{
			FitKeepProportions
		}

		public ResizeTypeEnum ResizeStrategy;
		public UIWidget Parent;
		public UIWidget Target;
		protected float OriginalRatio;

		[UsedImplicitly]
		public void ForceUpdateSize()
		{
			TargetOnChange();
		}

		/// <summary>
		/// Target is filled in from this GameObject only when it was left unassigned.
		/// </summary>
		protected virtual void Awake()
		{
			if(Target != null)
			{
				Target.onChange -= TargetOnChange;
			}

			if(Target == null)
			{
				Target = FindTarget();
			}
		}

		protected void OnEnable()
		{
			if(Target)
			{
				Target.onChange += TargetOnChange;
			}
			if(Parent)
			{
				Parent.onChange += ParentChanged;
			}
			TargetOnChange();
		}

		protected void OnDisable()
		{
			if(Target)
			{
				Target.onChange -= TargetOnChange;
			}
			if(Parent)
			{
				Parent.onChange -= ParentChanged;
			}
		}

		protected virtual UIWidget FindTarget()
		{
			return GetComponent<UIWidget>();
		}

		protected virtual void TargetOnChange()
		{
			// Each change to Target redefines the proportions that later Parent changes will
			// preserve.
			OriginalRatio = Target.width/(float)Target.height;
			ParentChanged();
		}

		protected virtual void ParentChanged()
		{
			if(!enabled || !Parent || !Target)
			{
				return;
			}

			var sourceSize = Parent.localSize;
			var sourceRatio = sourceSize.x/sourceSize.y;

			var destinationSize = new Vector2();
			switch(ResizeStrategy)
			{
				case ResizeTypeEnum.FitKeepProportions:
					// Each branch fits Target along the axis where it is relatively larger than
					// Parent. For example, a ratio of 2 (200x100) in a 400x300 parent (ratio 1.33)
					// gives 400x200.
					if(OriginalRatio >= 1)
					{
						if(OriginalRatio <= sourceRatio)
						{
							destinationSize.y = sourceSize.y;
							destinationSize.x = sourceSize.y*OriginalRatio;
						}
						else
						{
							destinationSize.x = sourceSize.x;
							destinationSize.y = sourceSize.x/OriginalRatio;
						}
					}
					else
					{
						if(OriginalRatio >= sourceRatio)
						{
							destinationSize.x = sourceSize.x;
							destinationSize.y = sourceSize.x/OriginalRatio;
						}
						else
						{
							destinationSize.y = sourceSize.y;
							destinationSize.x = sourceSize.y*OriginalRatio;
						}
					}
					break;
				default:
					destinationSize = sourceSize;
					break;
			}
			// Casting to int truncates fractions, so 133.7 becomes 133.
			Target.SetDimensions((int)destinationSize.x, (int)destinationSize.y);
		}
	}
}
