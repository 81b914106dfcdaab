/*
 * Declares the callbacks a component implements to receive network events, covering connection,
 * lobby, room and player changes, property updates, authentication, web RPC responses and
 * ownership requests. Several callbacks pack their data into one parameter instead of separate
 * typed arguments.
 */
#region using directives

using System.Collections.Generic;
using ExitGames.Client.Photon;

#endregion


public interface IPunCallbacks
{
    /// <summary>Called when your App (not game) is successfully connected to the Photon Master Server.</summary>
    void OnConnectedToPhoton();

    void OnLeftRoom();

    void OnMasterClientSwitched(PhotonPlayer newMasterClient);

    /// <summary>
    /// The failure callbacks pass an untyped object array, so implementers must index into it and
    /// cast its elements themselves.
    /// </summary>
    void OnPhotonCreateRoomFailed(object[] codeAndMsg);

    void OnPhotonJoinRoomFailed(object[] codeAndMsg);

    void OnCreatedRoom();

    void OnJoinedLobby();

    void OnLeftLobby();

    void OnFailedToConnectToPhoton(DisconnectCause cause);

    void OnConnectionFail(DisconnectCause cause);

    void OnDisconnectedFromPhoton();

    void OnPhotonInstantiate(PhotonMessageInfo info);

    void OnReceivedRoomListUpdate();

    void OnJoinedRoom();

    void OnPhotonPlayerConnected(PhotonPlayer newPlayer);

    void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer);

    void OnPhotonRandomJoinFailed(object[] codeAndMsg);

    void OnConnectedToMaster();

    void OnPhotonMaxCccuReached();

    /// <summary>
    /// Hashtable here is the ExitGames.Client.Photon type brought in by the using directive, not
    /// System.Collections.Hashtable.
    /// </summary>
    void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged);

    void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps);

    void OnUpdatedFriendList();

    void OnCustomAuthenticationFailed(string debugMessage);

    void OnCustomAuthenticationResponse(Dictionary<string, object> data);

    void OnWebRpcResponse(OperationResponse response);

    /// <summary>
    /// Like the failure callbacks, this one packs several values into one object array that the
    /// implementer must unpack and cast.
    /// </summary>
    void OnOwnershipRequest(object[] viewAndPlayer);

    void OnLobbyStatisticsUpdate();
}
