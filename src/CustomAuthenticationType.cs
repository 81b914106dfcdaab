#region using directives


#endregion


/// <summary>
/// Backed by a byte. None uses 255, apart from the low provider codes.
/// </summary>
public enum CustomAuthenticationType : byte
{
    /// <summary>Use a custom authentification service. Currently the only implemented option.</summary>
    Custom = 0,
    /// <summary>Authenticates users by their Steam Account. Set auth values accordingly!</summary>
    Steam = 1,
    /// <summary>Authenticates users by their Facebook Account. Set auth values accordingly!</summary>
    Facebook = 2,

    /// <summary>Disables custom authentication. Same as not providing any AuthenticationValues for connect (more precisely for: PhotonNetwork.SetAuthValues).</summary>
    None = byte.MaxValue
}
