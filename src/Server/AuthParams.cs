/*
 * Holds the credentials of one sign-in attempt and turns them into a flat string map of request
 * parameters, leaving out each field still at its empty default. Two instances compare equal, and
 * hash alike, when their six identity fields match. The conflict resolve code is left out of both,
 * so it never affects equality. Each typed comparison also writes a per-field match report to the
 * Unity log.
 */
using System;
using System.Collections.Generic;

namespace Server
{
	public class AuthParams
	{
		/// <summary>
		/// Keys of the map built by ToDictionary.
		/// </summary>
		private const string DeviceIdParam = "deviceId";
		private const string GameServiceTypeParam = "gameServiceType";
		private const string GameServiceIdParam = "gameServiceId";
		private const string SocialTypeParam = "socialType";
		private const string SocialTokenParam = "socialToken";
		private const string ConflictResolveCodeParam = "conflictResolveCode";
		private const string PlayerIdParam = "playerId";

		public string DeviceId;

		public GameServiceType GameServiceType;
		public string GameServiceId;

		public SocialType SocialType;
		public string SocialToken;

		public string PlayerId;

		/// <summary>
		/// Defaults to 0, which equals AuthResult.ConflictNotResolved, so a fresh instance sends no
		/// resolve code.
		/// </summary>
		public int ConflictResolveCode;

		/// <summary>
		/// Adds an entry only for non-null strings and non-None enums, and writes enums by name.
		/// For example, with only DeviceId set to "abc", the result is the single pair
		/// deviceId=abc.
		/// </summary>
		public Dictionary<string, string> ToDictionary()
		{
			var result = new Dictionary<string, string>();
			if (DeviceId != null)
			{
				result[DeviceIdParam] = DeviceId;
			}

			if (GameServiceType != GameServiceType.None)
			{
				result[GameServiceTypeParam] = GameServiceType.ToString();
			}
			if (GameServiceId != null)
			{
				result[GameServiceIdParam] = GameServiceId;
			}

			if (SocialType != SocialType.None)
			{
				result[SocialTypeParam] = SocialType.ToString();
			}
			if (SocialToken != null)
			{
				result[SocialTokenParam] = SocialToken;
			}

			if (PlayerId != null)
			{
				result[PlayerIdParam] = PlayerId;
			}

			// Written as decimal text, so 2 becomes "2".
			if(ConflictResolveCode != AuthResult.ConflictNotResolved)
			{
				result[ConflictResolveCodeParam] = ConflictResolveCode.ToString();
			}

			return result;
		}

		public override bool Equals(object obj)
		{
			var other = obj as AuthParams;
			if (other == null)
			{
				// Null or an object of another type falls back to object's reference equality.
				return base.Equals(obj);
			}
			return Equals(other);
		}

		private bool Equals(AuthParams other)
		{
			// Runs on every typed comparison, including each key lookup by a dictionary or set
			// keyed on this type.
			UnityEngine.Debug.LogWarning(
				string.Format("DeviceId {0} ", string.Equals(DeviceId, other.DeviceId))
				+ string.Format("&& GameServiceType {0}", GameServiceType == other.GameServiceType)
				+ string.Format("&& GameServiceId {0} ", string.Equals(GameServiceId, other.GameServiceId))
				+ string.Format("&& SocialType {0}", SocialType == other.SocialType)
				+ string.Format("&& SocialToken {0} ", string.Equals(SocialToken, other.SocialToken))
				+ string.Format("&& PlayerId {0}", string.Equals(PlayerId, other.PlayerId))
				);
			// ConflictResolveCode is not compared, which keeps this in step with GetHashCode.
			return string.Equals(DeviceId, other.DeviceId)
				&& GameServiceType == other.GameServiceType
				&& string.Equals(GameServiceId, other.GameServiceId)
				&& SocialType == other.SocialType
				&& string.Equals(SocialToken, other.SocialToken)
				&& string.Equals(PlayerId, other.PlayerId);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Null strings count as 0, and unchecked lets the multiplication by 397 wrap on
				// overflow instead of throwing.
				var hashCode = DeviceId != null ? DeviceId.GetHashCode() : 0;
				hashCode = (hashCode * 397) ^ (int)GameServiceType;
				hashCode = (hashCode * 397) ^ (GameServiceId != null ? GameServiceId.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (int)SocialType;
				hashCode = (hashCode * 397) ^ (SocialToken != null ? SocialToken.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (PlayerId != null ? PlayerId.GetHashCode() : 0);
				return hashCode;
			}
		}

		public override string ToString()
		{
			// Prints the resolve code as well, even though equality ignores it.
			return base.ToString()
				+ string.Format("(ConflictResolveCode {0}, DeviceId {1}, ", ConflictResolveCode, DeviceId)
				+ string.Format("GameServiceType {0}, GameServiceId {1}, ", GameServiceType, GameServiceId)
				+ string.Format("SocialType {0}, SocialToken {1}, PlayerId {2})", SocialType, SocialToken, PlayerId);
		}
	}
}
