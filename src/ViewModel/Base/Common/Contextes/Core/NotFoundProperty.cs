/*
 * Exposes one field of an object through reflection as a Property. The value is read fresh on each
 * access, and Convert can turn the current value into a standalone Property<T>.
 */
using System;
using System.Reflection;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	internal class NotFoundProperty : Property
	{
		private readonly FieldInfo _field;
		private readonly Object _node;

		public NotFoundProperty( FieldInfo field, Object node )
		{
			if ( field == null ) throw new ArgumentNullException( "field" );
			if ( node == null ) throw new ArgumentNullException( "node" );
			this._field = field;
			this._node = node;
		}

		/// <summary>
		/// Returns null when the field's type cannot be assigned to T. Otherwise it returns a new
		/// Property&lt;T&gt; holding the field's current value, which does not follow later changes
		/// to the field.
		/// </summary>
		public Property<T> Convert<T>()
		{
			if( this._field == null || !typeof( T ).IsAssignableFrom( this.GetNestedType() ) )
			{ 
				return null;
			}

			T val = ( T ) this.GetRawValue();
			return new Property<T>( val );
		}

		public override object GetRawValue()
		{
			return this._field.GetValue( _node );
		}

		public override Type GetNestedType()
		{
			return this._field.FieldType;
		}
	}
}
