#region using directives


#endregion


/// <summary>
/// These states are more gereric: They don't exactly reflect just Photon's current states.
/// Use PhotonNetwork.NetworkingStats to get the current server,
/// bytes per second counters and more vital runtime information.
/// </summary>
public enum ConnectionState
{
    /// <summary>
    /// Values are implicit from 0 in order, so inserting a member shifts every later one.
    /// </summary>
    Disconnected, 
    Connecting, 
    Connected, 
    Disconnecting, 
    InitializingApplication,
}
