/*
 * Holds a map rectangle as a MapRectStruct. A new value counts as a change only when it does not
 * Equals the held one.
 */
using Assets.Model.Base.Gameplay.Map;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	public class MapRectProperty : Property<MapRectStruct>
	{
		public MapRectProperty()
		{
		}

		public MapRectProperty( MapRectStruct value ) : base( value )
		{
		}

		/// <summary>
		/// The value as a new MapRect for requests.
		/// </summary>
		public MapRect GetRect()
		{
			return this.Value.ToMapRect();
		}

		public override bool IsValueDifferent( MapRectStruct value )
		{
			return !this.Value.Equals( value );
		}
	}
}
