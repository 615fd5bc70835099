
/*
 * A Json.NET converter that writes a Unity Vector2 as an object holding only x and y. It is
 * write-only: because CanRead is false, Json.NET skips it when deserializing and uses its default
 * handling.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class Vector2Converter : JsonConverter
{
   public override void WriteJson ( JsonWriter writer , object value , JsonSerializer serializer )
   {
		// This is an unboxing cast, so it expects a boxed Vector2, the only type CanConvert
		// accepts.
		var v = ( Vector2 ) value;

		writer.WriteStartObject ();

		writer.WritePropertyName ( "x" );
		writer.WriteValue ( v.x );

		writer.WritePropertyName ( "y" );
		writer.WriteValue ( v.y );

		writer.WriteEndObject ();
	}

	public override bool CanConvert ( Type objectType )
	{
		return objectType == typeof ( Vector2 );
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
