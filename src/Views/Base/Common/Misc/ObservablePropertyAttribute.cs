/*
 * Both classes only hold data: names of callbacks for before and after an edit, and for the float
 * variant a Min and Max.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Misc.Attributes
{
	public class ObservablePropertyAttribute : PropertyAttribute
	{
		public string PreEditCallback;
		public string EditedCallbackName;

		public ObservablePropertyAttribute()
		{
		}
	}

	public class ObservablePropertyFloatRangeAttribute : ObservablePropertyAttribute
	{
		public float Min;
		public float Max;

		public ObservablePropertyFloatRangeAttribute()
			: base()
		{
		}
	}
}
