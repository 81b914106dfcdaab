/*
 * Replays networked ability effects on other Photon clients. At start it links itself to the
 * FXOptionsBank among its children, or removes itself if the object has no Player. The owner sends
 * an ability id, the creation phase and its current transform. Each receiver looks up the option
 * and plays its netSynch effects at that spot, hidden when fog of war does not show the spot.
 */
using UnityEngine;
using System;

public class FXSynchUnit : Photon.MonoBehaviour
{
    protected Player _player;
    protected FXOptionsBank _visualOptionsBankInstance;


    void Start()
    {
        _player = GetComponent<Player>();
        if (_player == null)
        {
            Destroy(this);
            return;
        }

        _visualOptionsBankInstance = GetComponentInChildren<FXOptionsBank>();
        if (_visualOptionsBankInstance != null)
        {
            _visualOptionsBankInstance.SetFxSynchUnit(this);
        }
    }

    public bool isOvner
    {
        get
        {
            return _player == Player.localPlayer;
        }
    }

    public void SynchFx(FXOptionsBank.AbilityOption ao, FXOptionsBank.AbilityOption.AbilityFxOptions.CreationTime time)
    {
        string abilityId = String.IsNullOrEmpty(ao.abilityPrefab.abilityId) ? ao.abilityPrefab.name : ao.abilityPrefab.abilityId;
        // The phase is sent as an int and cast back to CreationTime in RPCSynchFx.
        photonView.RPC("RPCSynchFx", PhotonTargets.Others, abilityId, (int)time, transform.position, transform.rotation);
    }

    [PunRPC]
    void RPCSynchFx(string abilityId, int itime, Vector3 pos, Quaternion rot)
    {
        FXOptionsBank.AbilityOption option = _visualOptionsBankInstance.GetOption(abilityId);
        if (option == null)
        {
            return;
        }

        FXOptionsBank.AbilityOption.AbilityFxOptions.CreationTime creationTime = (FXOptionsBank.AbilityOption.AbilityFxOptions.CreationTime)itime;
        option.OnCreationSynch(!FogOfWarUnit.IsVisible(pos, 0.1f), creationTime, pos, rot);
    }
}
