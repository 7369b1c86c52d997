/*
 * Writes a Vector3 as a JSON object prefixed with a "Keys" array listing which of its x, y and z
 * members are present. Tokens that are not objects pass through untouched. Because CanRead returns
 * false, Json.NET deserializes Vector3 without this converter, and ReadJson only throws.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace JsonDotNet.Extras.CustomConverters
{
	public class Vector3Converter : Newtonsoft.Json.JsonConverter
	{
		public override void WriteJson( Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer )
		{
			JToken token = JToken.FromObject( value );

			if ( token.Type != JTokenType.Object )
			{
				token.WriteTo( writer );
			}
			else
			{
				JObject jObject = (JObject)token;
				// An object holding x, y and z lists all three in Keys, in the order they appear
				// in the object; any other members are written but not listed.
				IList<string> names = jObject.Properties().Where( p => p.Name == "x" || p.Name == "y" || p.Name == "z" ).Select( p => p.Name ).ToList();
				jObject.AddFirst( new JProperty( "Keys", new JArray( names ) ) );

				jObject.WriteTo( writer );
			}
			
		}
		
		public override object ReadJson( Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer )
		{
			throw new NotImplementedException( "Unnecessary because CanRead is false. The type will skip the converter." );
		}
		
		public override bool CanRead
		{
			get
			{
				return false;
			}
		}
		
		public override bool CanConvert( Type objectType )
		{
			return objectType == typeof( Vector3 );
		}
	}
}
