
/*
 * A write-only Json.NET converter that emits a Unity Vector4 as an object of its four components.
 * Since CanRead is false, deserialization uses Json.NET's default handling.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class Vector4Converter : JsonConverter
{
   public override void WriteJson ( JsonWriter writer , object value , JsonSerializer serializer )
   {
		var v = ( Vector4 ) value;

		writer.WriteStartObject ();

		// Components are written in w, x, y, z order, unlike the x-first order of the Vector2 and
		// Vector3 converters.
		writer.WritePropertyName ( "w" );
		writer.WriteValue ( v.w );

		writer.WritePropertyName ( "x" );
		writer.WriteValue ( v.x );

		writer.WritePropertyName ( "y" );
		writer.WriteValue ( v.y );

		writer.WritePropertyName ( "z" );
		writer.WriteValue ( v.z );

		writer.WriteEndObject ();
	}

	public override bool CanConvert ( Type objectType )
	{
		return objectType == typeof ( Vector4 );
	}

	public override object ReadJson ( JsonReader reader , Type objectType , object existingValue , JsonSerializer serializer )
	{
		throw new NotImplementedException ( "Unnecessary because CanRead is false. The type will skip the converter." );
	}

	public override bool CanRead
	{
		get { return false; }
	}
}
