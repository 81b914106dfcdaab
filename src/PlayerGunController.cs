/*
 * Holds a player's guns and which one is in hand, and mirrors both to other clients over Photon
 * RPCs. The local player builds its list from equipment in Start, sends each gun's serialized
 * specification through RPCAddGun and then the selected index, and remote copies rebuild the same
 * list from those calls. SelectGun parks the old gun object and spawns or reactivates the new one
 * at gunPosition, wiring its fire controller, walking speed and animation type into the player.
 * Firing is blocked through each Gun's disable counter: attackDisable and DisableCurrentGun raise
 * it, and EnableGun lowers it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerGunController : Photon.MonoBehaviour
{
	public Transform gunPosition;
	public Transform gunFirePos;
	
	public List<Gun> guns = new List<Gun>();
	/// <summary>
	/// -1 means no gun is held; SelectGun then skips parking a previous gun.
	/// </summary>
	private int selectedGun = -1;
	
	float lastGunSwitch = 0;
	public float switchFireDelay = 0.5f;
	
	private bool _attackDisable;
	
	public int SelectedGun	{ get	{ return selectedGun; } }
	public Gun GetGun()		{ return guns[selectedGun]; }
	
	// Can we fire after the last switching
	public bool afterSwitchDelay	{ get	{ return Time.time >= (lastGunSwitch + switchFireDelay); } }
	
	public class Gun
	{
		public GunController.SpecificGun	gunSpecification;
		public GunController.Prototype		prototype;
		
		public FireCtrlBase fireCtrl;
		public GameObject	gunObject;
		
		protected int		_disableCounter = 0;
		
		public int			disableCounter		{ 	get	{ return _disableCounter; }	
													set	
													{ 
														// The stored count is clamped at zero, so extra
														// decrements cannot drive it negative. Any positive
														// value disables firing and zero enables it. Before
														// the gun is spawned, only the number is kept, and
														// SpawnGun later resets it from attackDisable.
														_disableCounter = Mathf.Clamp(value, 0, int.MaxValue);
														if(fireCtrl == null)
															return;
														if(value > 0)
															fireCtrl.DisableFiring(true);
														else
															fireCtrl.DisableFiring(false);
													}
												}
		
		public GunController.Type	type				{ get	{ return prototype.type; } }
		public float				movementSpeed		{ get	{ return prototype.movementSpeed; } }
		public bool					realShootDirection	{ get	{ return prototype.realShootDirection; } }
	}
	
	// Use this for initialization
	void Start () 
	{
		// Only the local player chooses guns and broadcasts them. Remote instances get their list
		// from the RPCs.
		if(!GetComponent<Player>().remotePlayer)
		{
			ChooseRuntimeGuns();
			
			// send  
			foreach(Gun gun in guns)
			{
				System.IO.MemoryStream stream = gun.gunSpecification.ToStream();
				// GetBuffer returns the whole internal buffer, which may be longer than the data,
				// so Length travels with it.
				EventsHistory.RPC("RPCAddGun", photonView, stream.GetBuffer(), stream.Length);
			}
			// Sent after the guns, so the index refers to entries already added.
			RemoteSelectGun();
		}
		
		NGUIEquipController.InitWeapons();
	}
	
	public void AddGun(GunController.SpecificGun gun)
	{
		System.IO.MemoryStream stream = gun.ToStream();
		// The gun is added locally at once and then sent to the others.
		RPCAddGun(stream.GetBuffer(), stream.Length);
		EventsHistory.RPC("RPCAddGun", photonView, stream.GetBuffer(), stream.Length);
	}
	
	[PunRPC]
	void RPCAddGun(byte[] data, long length)
	{
		// Rebuilds the specification from bytes. The gun object is spawned later, by SelectGun,
		// the first time the gun is chosen.
		var specGun = new GunController.SpecificGun();
		specGun.FromStream(data, length);
		
		Gun newGun = new Gun();
		newGun.gunSpecification = specGun;
		newGun.prototype = GunController.GetGunPrototype(specGun);
		
		guns.Add(newGun);
	}
	
	void RemoteSelectGun()
	{
		EventsHistory.RPC("RPCRemoteSelectGun", photonView, selectedGun);
	}
	
	[PunRPC]
	void RPCRemoteSelectGun(int gunIndex)
	{
		SelectGun(gunIndex);
	}
	
	public void ChooseRuntimeGuns()
	{
		foreach(Gun gn in guns)
			if(gn.gunObject != null)
				Destroy(gn.gunObject);
		// Spawned objects are destroyed before clearing, and the selection is reset so SelectGun
		// does not park an entry from the old list.
		guns.Clear();
		selectedGun = -1;
		
		// Equipped guns are used only when PlayFab equipment is loaded and the state isn't
		// Tutorial; otherwise, or when no equipped gun resolves, one default gun is added.
		if(PlayFabEquipmentCtrl.loaded && GameState.activeState != GameState.State.Tutorial)
		{
			for(int i=0; i<Equipment.Guns.Length; i++)
			{
				var gun = GunController.GetGun(Equipment.Guns[i]);
				if(gun == null)
					continue;
				
				var g = new Gun();
				g.gunSpecification = gun;
				g.prototype = GunController.GetGunPrototype(gun);
				
				guns.Add(g);
			}
			
			if(guns.Count == 0)
			{
				var gun = GunController.CreateDefault();
				if(gun!=null)
				{
					var g = new Gun();
					g.gunSpecification = gun;
					g.prototype = GunController.GetGunPrototype(gun);
					
					guns.Add(g);
				}
			}
		}
		else
		{
			var gun = GunController.CreateDefault();
			if(gun!=null)
			{
				var g = new Gun();
				g.gunSpecification = gun;
				g.prototype = GunController.GetGunPrototype(gun);
				
				guns.Add(g);
			}
		}
		
		// With an empty list the index is out of range, and SelectGun catches and logs the
		// exception.
		SelectGun(0);
	}
	
	public void ReloadAllGuns()
	{
		foreach(Gun gn in guns)
		{
			if(gn == null || gn.fireCtrl == null)
				continue;
				
			gn.fireCtrl.InstantReload();
		}
	}
	
	public void ChooseNextGun()
	{
		if(GetComponent<Player>().IsRespawning())
			return;
		
		// Wraps round, e.g. with 3 guns and gun 2 held, (2+1)%3 gives 0.
		int nextGun = (selectedGun + 1) % guns.Count;
		
		SelectGun(nextGun);
		RemoteSelectGun();
		GuiSoundsController.PlayReload();
		
		NGUIEquipController.UpdateWeapons();
		
		// afterSwitchDelay stays false until switchFireDelay seconds after this.
		lastGunSwitch = Time.time;
	}
	public void ChooseGun(int index)
	{
		if(index==selectedGun )
			return;
		// Indices wrap, e.g. index 4 with 3 guns selects gun 1.
		int gun = index % guns.Count;
		
		SelectGun(gun);
		RemoteSelectGun();
		GuiSoundsController.PlayReload();
		
		NGUIEquipController.UpdateWeapons();
		
		lastGunSwitch = Time.time;
	}
	
	
	/// <summary>
	/// The previous gun is detached, moved to (-100,-100,-100) and deactivated rather than
	/// destroyed, so switching back reuses it. A gun is spawned only on its first selection. Any
	/// exception is logged with the index, the selection and the count.
	/// </summary>
	void SelectGun(int index)
	{
		try
		{
			if(selectedGun >= 0)
			{
				guns[selectedGun].gunObject.transform.parent = null;
				guns[selectedGun].gunObject.transform.position = new Vector3(-100, -100, -100);
				guns[selectedGun].gunObject.SetActive(false);
			}
			
			selectedGun = index;
			
			if (guns[selectedGun].gunObject == null)
				SpawnGun(selectedGun);
			else
			{
				guns[selectedGun].gunObject.SetActive(true);
				
				guns[selectedGun].gunObject.transform.rotation = gunPosition.rotation;
				guns[selectedGun].gunObject.transform.position = gunPosition.position;
			}
			
			guns[selectedGun].gunObject.transform.parent = gunPosition.transform;
			
			var player = GetComponent<Player>();
			player.fireController = guns[selectedGun].fireCtrl;
			player.moveController.SetBaseWalkingSpeed(guns[selectedGun].movementSpeed);
			
			PlayerAnimationBase animationBase = GetComponent<PlayerAnimationBase>();
			if(animationBase)
				animationBase.ChangeGunType(guns[selectedGun].type);
			
			player.UpdateVisibility();
		}
		catch(System.Exception e)
		{
			UnityEngine.Debug.LogError("select player gun  ERROR: " + index + " " + selectedGun + " " + guns.Count + " || " + e);
		}
	}
	
	public bool attackDisable
	{
		get { return _attackDisable; }
		
		set
		{
			// Only real changes adjust the counters, so setting true twice adds one per gun only
			// once.
			if(_attackDisable == value)
				return;
			_attackDisable = value;
			
			foreach(var gun in guns)
				gun.disableCounter += (_attackDisable ? 1 : -1);
		}
	}
	
	public string DisableCurrentGun()
	{
		// Returns the uniqueId to pass later to EnableGun, or an empty string when nothing is
		// held.
		if(selectedGun < 0)
			return string.Empty;
		
		guns[selectedGun].disableCounter++;
		return guns[selectedGun].gunSpecification.uniqueId;
	}
	
	public void EnableGun(string uniqueId)
	{
		// Every gun with a matching uniqueId is decremented.
		foreach(var gun in guns)
			if(gun.gunSpecification.uniqueId == uniqueId)
				gun.disableCounter--;
	}
	
	GameObject SpawnGun(int index)
	{
		GameObject gun = null;
		
		try
		{ // Instantiate gun without parent
			gun = Spawner.Spawn(guns[index].prototype.prefab, gunPosition.position, gunPosition.rotation);
		  
			guns[index].gunObject = gun;
			// The fire controller takes its base reload time, magazine size, damage and perks from
			// the specification, and the magazine starts full.
			guns[index].fireCtrl = guns[index].gunObject.GetComponent(typeof(FireCtrlBase)) as FireCtrlBase;
			
			guns[index].fireCtrl.reloadingTime.baseValue = guns[index].gunSpecification.reloadTime;
			guns[index].fireCtrl.magazineVolume.baseValue = guns[index].gunSpecification.clipSize;
			guns[index].fireCtrl.magazineBulletCount = guns[index].gunSpecification.clipSize;
			guns[index].fireCtrl.damage.baseValue = guns[index].gunSpecification.damage;
			guns[index].fireCtrl.gunAffectorsOnHit = guns[index].gunSpecification.perks;
			
			guns[index].fireCtrl.firePos = gunFirePos;
			guns[index].fireCtrl.initMuzzleFlashs();
			
			// The gun starts blocked if attacks are disabled.
			guns[index].disableCounter = (attackDisable ? 1 : 0);
			
			GunVisualCtrl visualWpn = guns[index].gunObject.GetComponent<GunVisualCtrl>();
			if(visualWpn != null)
			{
				visualWpn.LoadGun(guns[index].gunSpecification);
			}

			// For each perk name, each affector prefab that carries IGunBufAffector is applied to
			// the new gun object; the instantiated copy is destroyed right after.
			if(guns[index].fireCtrl.gunAffectorsOnHit != null)
				foreach(string affectName in guns[index].fireCtrl.gunAffectorsOnHit)
				{
					GunAffectorsController.GunAffectors affect = GunAffectorsController.GetGunAffector(affectName);
					if(affect == null)
						continue;
					
					foreach(var affPref in affect.affectorPrefabs)
					{
						var comp = (affPref.GetComponent(typeof(IGunBufAffector)) as IGunBufAffector);
						if(comp == null)
							continue;
						
						var obj = GameObject.Instantiate(affPref);
						comp = affPref.GetComponent(typeof(IGunBufAffector)) as IGunBufAffector;
						
						comp.UpplyToGun(gun);
						
						Destroy(obj);
					}
				}
		}
		catch(Exception e)
		{
			Debug.LogError(e.Message + "  in gun //  " + e);
		}
		
		// Returns null if spawning threw before the assignment.
		return gun;
	}
	
	public Dictionary<string, object> Save()
	{
		var data = new Dictionary<string, object>();
		
		// Load reads back the same keys: gunCount, then gunData{i} and gunDataLength{i} for each i
		// (e.g. gunData0 and gunData1 for two guns), then Selected. Its casts to int, byte[] and
		// long need the stored types to match.
		data["gunCount"] = guns.Count;
		for(int i=0; i<guns.Count; i++)
		{
			System.IO.MemoryStream stream = guns[i].gunSpecification.ToStream();
			
			data["gunData" + i] = stream.GetBuffer();
			data["gunDataLength" + i] = stream.Length;
		}
		
		data["Selected"] = selectedGun;
		
		return data;
	}
	
	public void Load(Dictionary<string, object> dict)
	{
		foreach(Gun gn in guns)
			if(gn.gunObject != null)
				Destroy(gn.gunObject);
		guns.Clear();
		selectedGun = -1;
		
		int gunCount = (int)dict["gunCount"];
		for(int i=0; i<gunCount; i++)
			RPCAddGun(dict["gunData" + i] as byte[], (long)dict["gunDataLength" + i]);
		
		if(!GetComponent<Player>().remotePlayer)
			NGUIEquipController.InitWeapons();
		
		// Re-selects the saved index, spawning that gun's object.
		SelectGun((int)dict["Selected"]);
	}
	
	public interface IGunBufAffector
	{
		void UpplyToGun(GameObject gunObj);
	}
}
