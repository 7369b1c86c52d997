/*
 * Carries the server's reply to a sign-in, read from JSON under the names in the attributes:
 * success or conflict, the first matched player, the clashing player and two codes. The constants
 * list the negative conflict kinds, the resolve codes a client sends back, and the actions to take
 * after success.
 */
using Newtonsoft.Json;

namespace Server
{
	[System.Serializable]
	public class AuthResult
	{
		public enum State
		{
			Success = 0,
			Conflict = 1
		}

		public const int DeviceAndGameServiceConflict = -1;
		public const int SocialAndGameServiceConflict = -2;
		public const int PlayerIdAndGameServiceConflict = -3;
		public const int SocialAndPlayerIdConflict = -4;

		public const int ConflictNotResolved = 0;
		public const int DeviceOrSocialResolveCode = 1;
		public const int GameServiceAccountResolveCode = 2;

		public const int OnSuccessInaction = 0;
		public const int OnSuccessGameServiceLogout = 1;

		public const string AuthResultKey = "authResult";

		[JsonProperty("state")]
		public AuthResult.State AuthState;

		[JsonProperty("firstMatchPlayer")]
		public PlayerInfo FirstMatchPlayer;

		[JsonProperty("conflictPlayer")]
		public PlayerInfo ConflictPlayer;

		[JsonProperty("conflictCode")]
		public int ConflictCode;

		[JsonProperty("actionOnSuccessCode")]
		public int ActionOnSuccessCode;
	}
}
