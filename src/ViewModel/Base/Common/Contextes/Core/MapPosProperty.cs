/*
 * Holds a map position as a MapPosStruct, which can also be set from a MapPos.
 */
using Assets.Model.Base.Gameplay.Map;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	public class MapPosProperty : Property<MapPosStruct>
	{
		public MapPosProperty()
		{
		}

		public MapPosProperty( MapPosStruct value ) : base( value )
		{
		}

		public bool Set( MapPos value )
		{
			return this.Set( new MapPosStruct( value ) );
		}

		/// <summary>
		/// A value counts as a change only when it does not Equals the held one.
		/// </summary>
		public override bool IsValueDifferent( MapPosStruct value )
		{
			return !this.Value.Equals( value );
		}
	}
}
