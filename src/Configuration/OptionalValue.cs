/*
 * Optional struct value kept boxed in an object field, so null means "no value" and a default
 * instance is empty. XmlSerializer reads and writes it through IXmlSerializable as either element
 * text or an xsi:nil attribute. Protobuf reads and writes it through the Box property, which is
 * present only when a value is set. Equality and hashing both use the boxed value.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace Configuration {
	[ProtoBuf.ProtoContract]
	public struct OptionalValue<T> : IXmlSerializable  where T : struct {	
	
		#region Private data
		
		private object storedValue;
		
		#endregion

		#region Constructor

		/// <param name="value"></param>
		public OptionalValue( T? value ) {
			// A null argument leaves the field null, so the result is empty.
			this.storedValue = value;
		}
		
		#endregion

		#region Public Instance methods

		public bool HasValue() {
			return this.storedValue != null;
		}
		
		public static OptionalValue<T> Empty() {
			return new OptionalValue<T>();
		}
		
		public T? ToNullable() { 
			return this.storedValue != null ? new T?((T)this.storedValue) : new T?(); 
		}
		
		public void SetNullable( T? value ) { this.storedValue = value; }

		/// <summary>
		/// On an empty instance, unboxing null to T throws; use GetOrDefault or ToNullable when a
		/// value may be missing.
		/// </summary>
		public T GetValue() { return (T)this.storedValue; }
		
		public void SetValue( T value ) { this.storedValue = value; }

		#endregion
		
		#region Protobuf nullable workarounds

        [ProtoBuf.ProtoContract]
        public class ValueBox
        {
            [ProtoBuf.ProtoMember(1)]
            public T Value;
        }

		[ProtoBuf.ProtoMember( 1 )]
		public OptionalValue<T>.ValueBox Box { 
			// Empty instances produce a null box, so protobuf writes nothing for them; reading a
			// null box clears the value.
			get { return this.HasValue() ? new ValueBox { Value = this.GetValue() } : null; }
			set { if ( value == null ) this.storedValue = null; else this.storedValue = value.Value; }
		}

		#endregion
		
		#region XmlSerializer

		public System.Xml.Schema.XmlSchema GetSchema() { return null; }
		
		public void ReadXml( System.Xml.XmlReader reader ) {
			// xsi:nil="true" marks an empty value; any other attribute value falls through to
			// parsing the text.
			string value = reader.GetAttribute("xsi:nil");
			if ( !string.IsNullOrEmpty(value) && value == "true" )
				this.storedValue = null;
			else {
				string nodevalue = reader.ReadString();
				// Only bool and int can be parsed; any other T throws. bool.Parse ignores case, so
				// the "True" that WriteXml writes reads back as true.
				if ( typeof(T) == typeof(bool) )
					this.storedValue = bool.Parse(nodevalue);
				else if ( typeof(T) == typeof(int) )
					this.storedValue = int.Parse(nodevalue);
				else
					throw new System.NotImplementedException( "MagicNullable<T> cannot handle type T " + typeof(T) );
			}

			// Moves the reader past the element so the next member can be read.
			reader.Read();
		}

		public void WriteXml( System.Xml.XmlWriter writer ) {
			if ( this.storedValue == null )
				writer.WriteAttributeString("xsi", "nil", System.Xml.Schema.XmlSchema.InstanceNamespace, "true");
			else writer.WriteString(this.storedValue.ToString());
		}

		#endregion
		
		#region Equality
		
		public override bool Equals( object obj ) {
			if (object.ReferenceEquals( null, obj )) {
				return false;
			}
			// Needs an exact OptionalValue<T> type; a plain T or a nullable T is never equal.
			if (obj.GetType() != typeof(OptionalValue<T>)) {
				return false;
			}
			return this.IsEqualTo( (OptionalValue<T>)obj );
		}
		
		public override int GetHashCode() { return this.storedValue == null ? (int)0 : this.storedValue.GetHashCode(); }
		
		#endregion
		
		#region Logic

		/// <summary>
		/// object.Equals compares the boxed values, so two empty instances are equal and 5 equals
		/// 5.
		/// </summary>
		public bool IsEqualTo( OptionalValue<T> other ) { return object.Equals( other.storedValue, this.storedValue ); }
		
		public T GetOrDefault() { return this.HasValue() ? (T)this.storedValue : default(T); }

		public void Clear() { this.storedValue = null; }

		/// <summary>
		/// An empty instance never equals any T: for an empty int, == 0 is false and != 0 is true.
		/// </summary>
		public static bool operator ==( OptionalValue<T> optional, T other ) { return optional.HasValue() ? optional.GetValue().Equals(other) : false; }
		
		public static implicit operator OptionalValue<T>( T value ) { return new OptionalValue<T>(value); }

		public static bool operator !=( OptionalValue<T> optional, T other ) { return optional.HasValue() ? !optional.GetValue().Equals(other) : true; }

		#endregion

	}

}
