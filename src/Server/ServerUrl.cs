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

		public const string Current = ProdUrl;
		/// <summary>
		/// Has a trailing slash, so building "Default/ext" yields a double slash.
		/// </summary>
		public const string Default = "https://production.game-backend.example/";

		/// <summary>
		/// No member reads this map; requests use Current or Default directly.
		/// </summary>
		private static readonly Dictionary<ServerType, string> ServerPaths = new Dictionary<ServerType, string>{
			{ ServerType.Local, LocalUrl },
			{ ServerType.Development, DevUrl },
			{ ServerType.Production, ProdUrl },
			{ ServerType.Default, Default }
		};
	}
}
