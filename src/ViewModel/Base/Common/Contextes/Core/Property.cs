/*
 * Observable value holders for view-model binding. Property notifies OnChange subscribers and then
 * re-runs registered bindings. Typed subclasses decide what counts as a change. Wrapper and
 * read-only variants restrict or redirect writes. A per-instance flag blocks re-entrant Set calls
 * made from inside a change notification.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	public abstract class Property : IDynamicContext
	{
		private System.Action _onChange;

		public event System.Action OnChange
		{
			[MethodImpl( MethodImplOptions.Synchronized )]
			add
			{
				this._onChange += value;
			}
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove
			{
				this._onChange -= value;
			}
		}

		public abstract object GetRawValue();
		public abstract System.Type GetNestedType();


		/// <summary>
		/// One-shot binding registrations: each change runs them once and then forgets them.
		/// </summary>
		private readonly List<IBinding> _dependencies = new List<IBinding>();

		protected Property()
		{
		}

		/// <summary>
		/// OnChange subscribers run first, then a snapshot of the bindings. The list is cleared
		/// before the bindings run, so a binding can register again during UpdateContext without
		/// altering the array being looped over. A binding that throws MissingReferenceException is
		/// skipped, and the remaining bindings still run.
		/// </summary>
		protected void OnValueChanged()
		{
			if (this._onChange != null)
			{
				this._onChange( );
			}

			if ( this._dependencies.Count == 0 )
			{
				return;
			}

			IBinding[] cache = this._dependencies.ToArray();
			this._dependencies.Clear();

			foreach ( IBinding binding in cache )
			{
				try
				{
					if ( binding != null )
					{
						binding.UpdateContext();
					}
				}
				catch ( MissingReferenceException )
				{
				}
			}
		}

		/// <summary>
		/// Null and duplicate bindings are ignored, so a binding runs at most once per change.
		/// </summary>
		public void AddBindingDependency( IBinding binding )
		{
			if ( binding == null )
			{
				return;
			}
			if ( this._dependencies.Contains( binding ) )
			{
				return;
			}
			this._dependencies.Add( binding );
		}

		public override string ToString()
		{
			// Example: an IntProperty holding 5 gives "System.Int32: 5".
			return string.Format( "{0}: {1}", this.GetNestedType(), this.GetRawValue() );
		}
	}

	public abstract class ReadProperty<T> : Property
	{
		/// <summary>
		/// Converting a null property throws NullReferenceException, because it reads prop.Value.
		/// </summary>
		public static implicit operator T( ReadProperty<T> prop )
		{
			return prop.Value;
		}
		public abstract T Value { get; }

		/// <summary>
		/// The current value, as Value gives it.
		/// </summary>
		public T Read()
		{
			return this.Value;
		}
	}

	public class Property<T> : ReadProperty<T>
	{
		private bool _changing;
		private T _value;
		/// <summary>
		/// Computed once per closed type in the static constructor. It selects the overridable
		/// IsValueDifferent for value types and a null-safe object.Equals for reference types.
		/// </summary>
		private static readonly bool IsValue;

		
		public Property( ) {}

		public Property( T value) : this()
		{
			this._value = value;
		}

		static Property()
		{
			IsValue = typeof(T).IsValueType;
		}

		public override T Value
		{
			get { return this._value; }
		}

		public override object GetRawValue()
		{
			return _value;
		}

		public override System.Type GetNestedType()
		{
			return typeof (T);
		}

		/// <summary>
		/// Returns true only when the value changed and listeners were notified. A Set issued from
		/// inside one of those listeners returns false and leaves the value as it is.
		/// </summary>
		public virtual bool Set(T value)
		{
			if (_changing) return false;

			_changing = true;
			try
			{
			bool isChanged =
				IsValue
					? this.IsValueDifferent( value )
					: this.IsClassDifferent( value );

			if ( isChanged )
			{
				this._value = value;
				OnValueChanged( );
			}

			return isChanged;
			}
			finally
			{
				_changing = false;
			}
		}

		public virtual bool IsValueDifferent( T value )
		{
			return !_value.Equals( value );
		}

		private bool IsClassDifferent( T value )
		{
			return !Equals( value, _value );
		}
	}

	public class WrapperProperty<T> : Property<T>
	{
		private readonly ReadProperty<T> _inner;

		public WrapperProperty( ReadProperty<T> innerProperty )
		{
			if ( innerProperty == null )
			{
				throw new System.ArgumentNullException( "innerProperty" );
			}
			this._inner = innerProperty;
			// Changes to the inner property are forwarded to this wrapper's own listeners and
			// bindings.
			this._inner.OnChange += OnValueChanged;
		}

		public override T Value
		{
			get { return this._inner.Value; }
		}

		public override object GetRawValue()
		{
			return this.Value;
		}

		public override System.Type GetNestedType()
		{
			// Reports the runtime type of the current value rather than T, or T when the value is null.
			object raw = this.Value;
			return raw != null ? raw.GetType() : typeof( T );
		}

		/// <summary>
		/// Writes are refused; the value always comes from the inner property.
		/// </summary>
		public override bool Set( T value )
		{
			return false;
		}
	}

	public class FloatProperty : Property<float>
	{
		public FloatProperty()
		{
		}

		public override bool IsValueDifferent( float value )
		{
			// Values within 1e-7 of each other count as equal. Distinct floats of magnitude 1 or
			// more are always farther apart than that, so the tolerance only matters near zero.
			return System.Math.Abs( this.Value - value ) > 0.0000001f;
		}
	}

	public class IntProperty : Property<int>
	{
		public IntProperty()
		{
		}

		public IntProperty( int value ) : base( value )
		{
		}

		/// <summary>
		/// A drawing type's price per part in proto crystals, for Specifications.Calc.
		/// </summary>
		public static readonly System.Func<Model.Base.Gameplay.Common.SceneObjectTypes.SceneObjectType, double> ProtoCrystalsDrawingsPrice = type => type.DrawingInfo.PricePerPart.BlackCrystals;

		public override bool IsValueDifferent( int value )
		{
			return this.Value != value;
		}
	}

	public class LongProperty : Property<long>
	{
		public LongProperty()
		{
		}

		public LongProperty( long value )
			: base( value )
		{
		}

		public override bool IsValueDifferent( long value )
		{
			return this.Value != value;
		}
	}

	public class DoubleProperty : Property<double>
	{
		public DoubleProperty()
		{
		}


		public override bool IsValueDifferent( double value )
		{
			// Values within 1e-6 of each other count as equal, so setting 1.0000005 over 1.0
			// returns false and does not notify.
			return System.Math.Abs( this.Value - value ) > 0.000001;
		}
	}

	public class StringProperty : Property<string>
	{
		private string _localizationKey;


		public StringProperty()
		{
		}

		public StringProperty( string value )
			: base( value )
		{
		}


		public override bool IsValueDifferent( string value )
		{
			return this.Value != value;
		}

		/// <summary>
		/// Any direct write forgets the remembered localization key, so a later SetLocalizedValue
		/// with the same key localizes again.
		/// </summary>
		public override bool Set( string value )
		{
			this._localizationKey = null;

			return base.Set( value );
		}

		public bool SetWithFormat( string format, params object[] args )
		{
			this._localizationKey = null;
			return base.Set( string.Format( format, args ) );
		}

		public bool SetLocalizedValue( string key )
		{
			// The key is stored only after Set, because Set clears it. Repeating the same key
			// skips the lookup and returns false.
			if ( key == _localizationKey ) return false;

			var set = Set( Model.Base.Common.Localization.Localizer.Instance.Localize( key ) );

			_localizationKey = key;

			return set;
		}

		public bool SetLocalizedValue( string key, params object[] args )
		{
			return Set( Model.Base.Common.Localization.Localizer.Instance.Localize( key, args ) );
		}

		public bool Set( int value )
		{
			// Formats with the invariant culture, so a double 1234.5 always becomes "1234.5"
			// whatever the local number format is.
			return Set( value.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
		}

		public bool Set( long value )
		{
			return Set( value.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
		}

		public bool Set( double value )
		{
			return Set( value.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
		}
	}

	public class BoolProperty : Property<bool>
	{
		public BoolProperty()
		{
		}

		public BoolProperty( bool value )
			: base( value )
		{
		}

		public override bool IsValueDifferent( bool value )
		{
			return this.Value != value;
		}
	}

	public class ReadonlyProperty<T> : Property<T>
	{
		public ReadonlyProperty() { }
		/// <summary>
		/// The public Set is disabled; code inside the assembly writes through InternalSetValue,
		/// which calls the base Set with its change checks and notification.
		/// </summary>
		public override bool Set(T value) { return false; }
		internal void InternalSetValue(T value) { base.Set(value); }
	}
}
