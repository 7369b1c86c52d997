/*
 * Abstract base for single-use class or interface attributes that carry an id, a title, a
 * description and a reference flag that keeps track of whether it was ever assigned.
 */
using System;

namespace Newtonsoft.Json
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
	public abstract class JsonContainerAttribute : Attribute
	{
		/// <summary>
		/// Null means IsReference was never set, so the getter reports false while an unset flag
		/// stays distinct from an explicit false.
		/// </summary>
		internal bool? _isReference;

		public string Id { get; set; }

		public string Title { get; set; }

		public string Description { get; set; }

		public bool IsReference
		{
			get
			{
				return _isReference ?? false;
			}
			set
			{
				_isReference = value;
			}
		}

		
		protected JsonContainerAttribute()
		{
		}

		protected JsonContainerAttribute(string id)
		{
			this.Id = id;
		}
	}
}
