using System.Collections.Generic;

namespace Server
{
	public static class ServerUrl
	{
		/// <summary>
		/// Part of the hostname for dev and prod, so it selects the deployed backend version.
		/// </summary>
		private const string ServerVersion = "1-10";

		private const string LocalUrl = "http://localhost:8888";
		private const string DevUrl = "https://" + ServerVersion + "-dot-dev.game-backend.example";
		private const string ProdUrl = "https://" + ServerVersion + "-dot-production.game-backend.example";

		private const string DefaultUrl = "https://production.game-backend.example";

		private static readonly Dictionary<ServerType, string> ServerPaths = new Dictionary<ServerType, string>{
			{ ServerType.Local, LocalUrl },
			{ ServerType.Development, DevUrl },
			{ ServerType.Production, ProdUrl },
			{ ServerType.Default, DefaultUrl }
		};

		/// <summary>
		/// The entry of ServerPaths named by the SERVER_TYPE environment variable (e.g. "Local"); Production when it
		/// is unset or names no entry.
		/// </summary>
		public static ServerType Type
		{
			get
			{
				ServerType type;
				var setting = System.Environment.GetEnvironmentVariable("SERVER_TYPE");
				return System.Enum.TryParse(setting, true, out type) && ServerPaths.ContainsKey(type) ? type : ServerType.Production;
			}
		}

		public static string Current { get { return ServerPaths[Type]; } }

		/// <summary>
		/// The unversioned host; it follows the setting too, so a non-production backend answers the version check.
		/// </summary>
		public static string Default { get { return Type == ServerType.Production ? DefaultUrl : Current; } }
	}
}
