/*
 * Turns one Params value into a progress marker: its threshold text, whether a separator follows,
 * and an integer type id that is 1 for the last marker and 0 otherwise.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.AllianceMissionForm
{
	public class AllianceMissionProgressItemContext : SimpleContext, ISettableContext<AllianceMissionProgressItemContext.Params>
	{
        public readonly BoolProperty ShowSeparator = new BoolProperty();
        public readonly StringProperty RangeValue = new StringProperty();
		public readonly IntProperty ProgressItemTypeId = new IntProperty();

        public void Set(Params data)
        {
            RangeValue.Set(data.RangeValue);
            ShowSeparator.Set(data.ShowSeparator);
			ProgressItemTypeId.Set((int)GetProgressItemType(data.IsLastInList));
        }

	    private static ProgressItemType GetProgressItemType(bool isLast)
	    {
		    return isLast ? ProgressItemType.Last : ProgressItemType.Regular;
	    }

	    /// <summary>
	    /// Regular is 0 and Last is 1, and those integers reach the view through
	    /// ProgressItemTypeId.
	    /// </summary>
	    private enum ProgressItemType
		{
			Regular,
			Last
		}

		public struct Params
		{
			public double RangeValue;
			public bool IsLastInList;
			public bool ShowSeparator;
		}
	}
}
