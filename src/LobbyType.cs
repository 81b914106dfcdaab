/// <summary>
/// Options for optimized lobbies that can be defined in PhotonNetwork.CreateRoom or PhotonNetwork.JoinOrCreateRoom.
/// 
/// </summary>
/// <remarks>
/// <b>SqlLobby</b> imposes additional restrictions for filtering room in the lobby and for setting room properties.
/// <b>AsyncRandomLobby</b> will kick out any client when creating a lobby-room fails 
/// (happens when room exists as regular-lobby-room), instead of just returning an error.
/// </remarks>
public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3}
