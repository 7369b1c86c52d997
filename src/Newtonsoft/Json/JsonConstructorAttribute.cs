/*
 * A marker attribute with no data of its own, allowed once per constructor or property.
 */
using System;

namespace Newtonsoft.Json
{
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Property, AllowMultiple = false)]
	public sealed class JsonConstructorAttribute : Attribute
	{
	}
}
