/*
 * Keeps status icons in step with PlayFab login, Photon connection, chat readiness and device
 * internet reachability. The three service icon pairs are redrawn by change events that Awake
 * subscribes and OnDestroy removes, and Awake also calls each handler once so the icons start out
 * correct. Reachability has no event, so Update polls it each frame and only redraws when it
 * differs from the cached last value.
 */
using UnityEngine;

public class DisconnectionIcon : MonoBehaviour
{
    public GameObject iconPlayFabOn;
    public GameObject iconPlayFabOff;

    public GameObject iconPhotonOn;
    public GameObject iconPhotonOff;

    public GameObject iconChatOn;
    public GameObject iconChatOff;

    public GameObject iconWifiOn;
    public GameObject iconDataNetOn;
    public GameObject iconNoInet;

    /// <summary>
    /// Reachability last drawn; compared each frame so icons are only redrawn when it changes.
    /// </summary>
    protected NetworkReachability _lastNetwork;

    void Awake()
    {
        PlayFabCtrl.onChange += OnPlayFabChange;
        PhotonConnectionCtrl.onChange += OnPhotonChange;
        PhotonChatCtrl.onChange += OnChatChange;
        UpdateNetwork();
        OnPlayFabChange();
        OnPhotonChange();
        OnChatChange();

    }

    void OnDestroy()
    {
        PlayFabCtrl.onChange -= OnPlayFabChange;
        PhotonConnectionCtrl.onChange -= OnPhotonChange;
        PhotonChatCtrl.onChange -= OnChatChange;
    }

    void OnPlayFabChange()
    {
        bool value = PlayFabCtrl.isLogged;
        // Each On and Off pair is always set opposite to each other.
        iconPlayFabOn.SetActive(value);
        iconPlayFabOff.SetActive(!value);
    }
    void OnPhotonChange()
    {
        bool value = PhotonNetwork.connected;
        iconPhotonOn.SetActive(value);
        iconPhotonOff.SetActive(!value);
    }
    void OnChatChange()
    {
        bool value = PhotonChatCtrl.IsReady();
        iconChatOn.SetActive(value);
        iconChatOff.SetActive(!value);
    }

    void Update()
    {
        if (_lastNetwork != Application.internetReachability)
            UpdateNetwork();
    }

    void UpdateNetwork()
    {
        // All three are cleared first, so only the icon for the current reachability stays on.
        iconWifiOn.SetActive(false);
        iconDataNetOn.SetActive(false);
        iconNoInet.SetActive(false);
        switch (Application.internetReachability)
        {

            case NetworkReachability.NotReachable:
                iconNoInet.SetActive(true);
                break;
            case NetworkReachability.ReachableViaCarrierDataNetwork:
                iconDataNetOn.SetActive(true);
                break;
            case NetworkReachability.ReachableViaLocalAreaNetwork:
                iconWifiOn.SetActive(true);
                break;
        }

        // Cached after drawing so Update stops calling this until reachability changes again.
        _lastNetwork = Application.internetReachability;

    }


}
