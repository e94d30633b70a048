/*
 * Copies one progress-scale step (its range value, points, state and position) from a Params
 * object into bindable properties, with the two enums exposed as their integer values.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
	public class TournamentProgressItemContext : SimpleContext, ISettableContext<TournamentProgressItemContext.Params>
	{
		public class Params
		{
			public double RangeValue;

			public double PointsValue;

			public ProgressItemState State;

			public ProgressItemPositionType PositionType;
		}

		public readonly StringProperty RangeValue = new StringProperty();

		public readonly StringProperty PointsValue = new StringProperty();

		public readonly IntProperty ProgressItemStateId = new IntProperty();

		public readonly IntProperty PositionTypeId = new IntProperty();

		public void Set(Params data)
		{
			RangeValue.Set(data.RangeValue);
			PointsValue.Set(data.PointsValue);
			ProgressItemStateId.Set((int)data.State);
			PositionTypeId.Set((int)data.PositionType);
		}
	}
}
