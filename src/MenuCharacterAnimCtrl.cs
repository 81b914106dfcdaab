/*
 * Spawns the player prefab as a still menu model under this transform and refreshes its guns
 * whenever equipment changes. Start turns off gravity and the gameplay components on the copy and
 * subscribes to PlayFabEquipmentCtrl.onUpdateEquipment, which OnDestroy removes again. The static
 * UpdateWeapon reaches the most recently started instance.
 */
using UnityEngine;

public class MenuCharacterAnimCtrl : MonoBehaviour
{
    public SelectEquipment selectEquipment;
    public GameObject playerPrefab;
    private GameObject _player;
    private string _currentWeapon;

    static MenuCharacterAnimCtrl This;

    public GameObject getPlayer
    {
        get { return _player; }
    }

    void Start()
    {
        This = this;

        // генерация игрока
        _player = Instantiate(playerPrefab, transform.position, transform.rotation) as GameObject;
        _player.transform.parent = transform;

        _player.GetComponent<Rigidbody>().useGravity = false;
        _player.GetComponent<Player>().enabled = false;
        _player.GetComponent<TalentsManager>().enabled = false;
        _player.GetComponent<PlayerInputController>().enabled = false;
        _player.GetComponent<MinimapObjectShower>().enabled = false;

        // The handler is removed in OnDestroy so the static event stops calling this object once
        // it is destroyed.
        PlayFabEquipmentCtrl.onUpdateEquipment += OnUpdateEqupment;
    }

    void OnDestroy()
    {
        PlayFabEquipmentCtrl.onUpdateEquipment -= OnUpdateEqupment;
    }

    void OnUpdateEqupment()
    {
        // An exception from the refresh stops here instead of reaching whatever raised the event;
        // the static UpdateWeapon path has no such catch.
        try
        {
            UpdateWeaponImpl();
        }
        catch (System.Exception)
        {
        }
    }

    public static void UpdateWeapon()
    {
        if( This == null )
        {
            return;
        }

        This.UpdateWeaponImpl();
    }

    public void UpdateWeaponImpl()
    {
        _player.GetComponent<PlayerGunController>().ChooseRuntimeGuns();
    }
}
