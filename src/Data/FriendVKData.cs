/*
 * Holds one friend record read from JSON with snake_case keys, and exposes a combined online flag
 * and a display name.
 */
using System;
using Newtonsoft.Json;

namespace Data
{
	[Serializable]
	public class FriendVKData
	{
		[JsonProperty("id")] public string Id { get; private set; }
		[JsonProperty("first_name")] public string FirstName { get; private set; }
		[JsonProperty("last_name")] public string LastName { get; private set; }
		[JsonProperty("nickname")] public string Nickname { get; private set; }
		[JsonProperty("online")] private bool _online;
		[JsonProperty("online_mobile")] private bool _onlineMobile;

		/// <summary>
		/// Counts the friend as online when either the online flag or the online_mobile flag is
		/// set.
		/// </summary>
		[JsonIgnore] public bool Online => _online || _onlineMobile;

		/// <summary>
		/// A null part prints as empty, so a null LastName leaves a trailing space.
		/// </summary>
		public string GetFullName() => $"{FirstName} {LastName}";
	}
}
