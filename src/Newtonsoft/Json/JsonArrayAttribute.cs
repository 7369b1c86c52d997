/*
 * Marks a class or interface, at most once, as a JSON array container and adds a null-items flag
 * to the inherited id, title, description and reference settings.
 */
using System;

namespace Newtonsoft.Json
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
	public sealed class JsonArrayAttribute : JsonContainerAttribute
	{
		private bool _allowNullItems;

		
		public bool AllowNullItems
		{
			get
			{
				return _allowNullItems;
			}
			set
			{
				_allowNullItems = value;
			}
		}

		public JsonArrayAttribute()
		{
		}

		public JsonArrayAttribute(bool allowNullItems)
		{
			this._allowNullItems = allowNullItems;
		}

		/// <summary>
		/// Leaves AllowNullItems at its default of false and only forwards the id.
		/// </summary>
		public JsonArrayAttribute(string id)
			: base(id)
		{
		}
	}
}
