/*
 * Holds a fixed number of values of one type as a single observable property. Values can be
 * replaced all at once or one slot at a time. Every change goes through the base Property's
 * OnValueChanged, and a flag blocks nested Set calls made from change handlers.
 */
using System;
using UnityEngine;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	/// <summary>
	/// Adds indexed raw access for properties made of several slots. The single-value GetRawValue
	/// always reports slot 0.
	/// </summary>
	public abstract class MultiProperty : Property
	{
		public readonly Int32 Count;
		protected abstract object GetRawValueImpl( Int32 index );

		protected MultiProperty( Int32 count )
		{
			// At least one slot is required, so slot 0 always exists for GetRawValue().
			if ( count <= 0 ) throw new ArgumentException( "Incorrect capacity","count" );
			this.Count = count;
		}
		
		public object GetRawValue( Int32 index )
		{
			// The index is checked against Count here, before the subclass reads its slot.
			if( index < 0 || index >= this.Count ) throw new IndexOutOfRangeException();
			return this.GetRawValueImpl( index );
		}
		
		public sealed override object GetRawValue()
		{
			return this.GetRawValue( 0 );
		}
	}
	
	public class MultiProperty<T> : MultiProperty
	{
		private readonly T[] _values;
		private bool _changing;
		
		public MultiProperty( Int32 size )
			: base( size )
		{
			this._values = new T[ size ];
			for( int i = 0 ; i < this.Count ; i++ ) this._values[i] = default( T );
		}
		
		public T this[ int index ] { get { return this._values[index]; } }
		
		/// <summary>
		/// Needs exactly Count values. It notifies even when the new values equal the old ones, and
		/// returns false only when another Set is already running.
		/// </summary>
		public bool Set( params T[] values )
		{
			if( values.Length != this.Count ) throw new ArgumentException( "Incorrect length of params array" );
			if( this._changing ) return false;
			this._changing = true;
			try
			{
			for( int i = 0; i < values.Length; i++ ) this._values[i] = values[i];
			OnValueChanged();
			}
			finally
			{
				this._changing = false;
			}
			return true;
		}

		/// <summary>
		/// Notifies only when the slot's value differs under object.Equals. Example: calling Set(5,
		/// 1) twice returns true the first time and false the second. Both an equal value and a
		/// nested call return false.
		/// </summary>
		public bool Set( T value, int index )
		{
			if ( this._changing ) return false;
			this._changing = true;
			T oldVal = this._values[index];
			if ( object.Equals( oldVal, value ) )
			{
				this._changing = false;
				return false;
			}
			this._values[index] = value;
			try
			{
			OnValueChanged();
			}
			finally
			{
				this._changing = false;
			}
			return true;
		}
		
		public override Type GetNestedType()
		{
			return typeof( T );
		}

		protected override object GetRawValueImpl( int index )
		{
			return this._values[ index ];
		}
	}
}
