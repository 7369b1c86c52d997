using Newtonsoft.Json;

/// <summary>
/// A friend who plays the game, as the server lists them after a social login.
/// </summary>
public class FriendData
{
    [JsonProperty("playerId")]
    public string PlayerId;

    [JsonProperty("nickname")]
    public string Nickname;
}
