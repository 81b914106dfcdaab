/*
 * Batches damage and heal events into a binary buffer and sends them to the other clients each
 * period, where every record is replayed on the matching unit; a heal travels as negative damage.
 * Damage.Save writes each record into one MemoryStream at call time, SendCoroutine ships and
 * empties it, and RPCSyncDamage reads records with Damage.Load up to the sent length. Deaths go
 * through EventsHistory reliable calls instead, and the master client re-announces a death for a
 * unit it no longer has. SynchAllHealth pushes every unit's current health to the others. Static
 * entry points reach the component through instance, set in Awake.
 */
using UnityEngine;
using System.IO;
using System.Collections;

public class HealthSync : Photon.MonoBehaviour
{
	/// <summary>
	/// Wait between batch sends; read once, when Awake starts the coroutine.
	/// </summary>
	public float sendingPeriodInSeconds;

	/// <summary>
	/// One damage or heal record; the stream carries no tags, so field order in Save and Load must
	/// match.
	/// </summary>
	struct Damage
	{
		public float damage;
		public int fromType;
		public int fromId;
		public int toType;
		public int toId;
		public string uniqueName;
		public Hashtable custom;
		
		/// <summary>
		/// Layout: float, four ints, string, entry count, then per entry a key string, a type name
		/// string and the value. With custom null it writes count 0, and Load then builds an empty
		/// Hashtable.
		/// </summary>
		public void Save(BinaryWriter writer)
		{
			writer.Write(damage);
			writer.Write(fromType);
			writer.Write(fromId);
			writer.Write(toType);
			writer.Write(toId);
			writer.Write(uniqueName);
			if (custom == null)
			{
				writer.Write(0); // segment count
			}else {
				writer.Write(custom.Keys.Count); // segment count
				var keys = custom.Keys;
				foreach(var key in keys)
				{
					var val = custom[key];
					var type = val.GetType();

					writer.Write(key.ToString()); // key
					// Written as the full type name, for example "System.Int32", which Load turns
					// back into a type with Type.GetType.
					writer.Write(type.ToString()); // value type

					// value...
					// supported primitive types: int, float, bool, string

					if (val.GetType() == typeof(int))
					{ // primitive int
						writer.Write((int)val);
						continue;
					}
					if (val.GetType() == typeof(float))
					{ // primitive float
						writer.Write((float)val);
						continue;
					}
					if (val.GetType() == typeof(bool))
					{ // primitive bool
						writer.Write((bool)val);
						continue;
					}
					if (val.GetType() == typeof(string))
					{ // primitive string
						writer.Write((string)val);
						continue;
					}
					// unsupported type?
					Debug.LogError("Oops, unsupported hashtable value type [" + type.ToString() + "].");
				} // foreach
			}
		}
		public void Load(BinaryReader reader)
		{
			damage = reader.ReadSingle();
			fromType = reader.ReadInt32();
			fromId = reader.ReadInt32();
			toType = reader.ReadInt32();
			toId = reader.ReadInt32();
			uniqueName = reader.ReadString();
			int segCount = reader.ReadInt32();
			// Load always leaves custom non-null, even when the sender had null.
			custom = new Hashtable();
			for (int ix = 0; ix < segCount; ++ix)
			{ // each segment/entry...
				string key = reader.ReadString();
				var valType = reader.ReadString();
				var type = System.Type.GetType(valType);
				if (type == typeof(int))
				{ // primitive int
					custom[key] = reader.ReadInt32();
					continue;
				}
				if (type == typeof(float))
				{ // primitive float
					custom[key] = reader.ReadSingle();
					continue;
				}
				if (type == typeof(bool))
				{ // primitive bool
					custom[key] = reader.ReadBoolean();
					continue;
				}
				if (type == typeof(string))
				{ // primitive string
					custom[key] = reader.ReadString();
					continue;
				}
				
				// unsupported type?
				Debug.LogError("Oops, unsupported hashtable value type [" + type.ToString() + "].");
			} // for each
		}
	}
	
	private static HealthSync instance;
	
	/// <summary>
	/// Records queued since the last send; writer appends to this stream.
	/// </summary>
	private MemoryStream damageStream;
	private BinaryWriter writer;
	
	private bool sending = true;
	
	private void Awake()
	{
		instance = this;

		damageStream = new MemoryStream(); 
		writer = new BinaryWriter(damageStream);
		StartCoroutine(SendCoroutine(sendingPeriodInSeconds));

		// Inspector colors are copied to statics so the static ApplyDamage can use them.
		_damageColor = damageColor;
		_damageColorMax = damageColorMax;
	}
	
	public static void SendDeath(UnitBase from, UnitBase to, string unigueName)
	{
		// Sent in the order fromType, fromId, toType, toId, name; -1 for both attacker fields
		// means no attacker. Receivers get it as one array in ReliableRPCSendDeath.
		EventsHistory.SendReliableRPCToAll("ReliableRPCSendDeath", instance.photonView,
			from == null ? -1 : from.ctrl.type,
			from == null ? -1 : from.ctrl.id,
			to.ctrl.type,
			to.ctrl.id,
			unigueName);
	}

	public static void CheckDeathOnMaster(UnitBase from, UnitBase to, string unigueName)
	{
		// Player units are skipped; only other units are checked by the master.
		if (to.IsPlayer)
			return;
		instance.photonView.RPC("RPCCheckDeathOnMaster", PhotonTargets.MasterClient,
			from == null ? -1 : from.ctrl.type,
			from == null ? -1 : from.ctrl.id,
			to.ctrl.type,
			to.ctrl.id,
			unigueName);
	}

	[PunRPC]
	void RPCCheckDeathOnMaster(int fromType, int fromId, int toType, int toId, string uniqueName)
	{
		if(!PhotonNetwork.isMasterClient)
			return;

		var toUnit = BehaviourCtrl.FindUnit(toId, toType);
		// The master still has the unit, so nothing is rebroadcast; otherwise it announces the
		// death reliably to all other players.
		if(toUnit != null)
			return;
		
		Debug.LogWarning("<<< KILL lost unit! >>> " + uniqueName+" id: "+toId+" ServerTime: "+PhotonNetwork.time);

		EventsHistory.SendReliableRPCToAll("ReliableRPCSendDeath", instance.photonView,
			fromType, fromId, toType, toId, uniqueName);
	}

	public static void ApplyDamage(float damage, UnitBase from, UnitBase to, Hashtable custom)
	{
		Damage dmg;
		dmg.damage = damage;
		dmg.fromId = from == null ? -1 : from.ctrl.id;
		dmg.fromType = from == null ? -1 : from.ctrl.type;
		dmg.toId = to.ctrl.id;
		dmg.toType = to.ctrl.type;
		dmg.uniqueName = to.health.uniqueName;
		dmg.custom = custom;
		// This method changes no health itself; it queues the record for the next batch and shows
		// floating text.
		dmg.Save(instance.writer);


		// The local player's own hits get text scaled by damage. At 37.5 damage: color halfway,
		// font (int)Lerp(30,54,0.5)=42, power Lerp(0.6,1,0.375)=0.75, randomRange (int)18.75=18.
		// Mathf.Lerp clamps t, so 75 and above gives the maximum color and font 54.
		if (Player.localPlayer.unit == from && SettingsCtrl.showDamageText)
		{
			var pos = to.health.drawingHelatPosition != null ? 
				to.health.drawingHelatPosition.position + Vector3.up * 0.5f: 
				to.transform.position + Vector3.up*2.2f;

			var color = Color.Lerp(_damageColor, _damageColorMax, damage/75f);
			var fontSize = (int)Mathf.Lerp(30, 54, damage/75f);
			var power = Mathf.Lerp(0.6f, 1f, damage/100f);
			var randomRange = (int) Mathf.Lerp(0, 100, damage/200f);

			NGUIEventTextController.AddText(
				new NGUIEventTextController.NGUIEventText("-" + damage.ToString("0"), fontSize,
				color, new Vector3(Random.Range(-1f, 1f), 1f).normalized*7f, power, 0.15f, 0.4f, true, randomRange),
				pos, false, true);
		}else
		{
			NGUIEventTextController.AddText(new NGUIEventTextController.NGUIEventText("-" + damage.ToString("0.0"), 40, _damageColor,
				Vector3.up*3f, 1.5f, 0.2f, 0.5f, false, 0), to.transform.position + (Camera.main).transform.right * Random.Range(-0.5f, 0.5f), true, true);
		}
	}

	public static void ApplyHeal(float heal, UnitBase from, UnitBase to, Hashtable custom)
	{
		Damage dmg;
		// The negative amount marks the record as a heal for DispatchDamage.
		dmg.damage = -heal;
		dmg.fromId = from == null ? -1 : from.ctrl.id;
		dmg.fromType = from == null ? -1 : from.ctrl.type;
		dmg.toId = to.ctrl.id;
		dmg.toType = to.ctrl.type;
		dmg.uniqueName = to.health.uniqueName;
		dmg.custom = custom;
		dmg.Save(instance.writer);

		NGUIEventTextController.AddText(new NGUIEventTextController.NGUIEventText("+" + heal.ToString("0.0"), 40, new Color(0f, 0.5f, 0),
			Vector3.up * 3f, 1.5f, 0.2f, 0.5f, false, 0), to.transform.position + (Camera.main).transform.right * Random.Range(-0.5f, 0.5f), true, true);
	}
	
	void DispatchDamage(Damage dmg)
	{
		var from = BehaviourCtrl.FindUnit(dmg.fromId, dmg.fromType);
		var to = BehaviourCtrl.FindUnit(dmg.toId, dmg.toType);
		// Records whose target is not found on this client are dropped.
		if (to == null)
		{
			return;
		}
		// The sign picks the path; zero counts as damage.
		if (dmg.damage < 0f)
		{
			to.CountHeal(-dmg.damage, from, dmg.custom, dmg.uniqueName);

			NGUIEventTextController.AddText(new NGUIEventTextController.NGUIEventText("+" + (-dmg.damage).ToString("0.0"), 40, Color.magenta,
				Vector3.up * 3f, 1.5f, 0.2f, 0.5f, false, 0), to.transform.position + (Camera.main).transform.right * Random.Range(-0.5f, 0.5f), true, true);

		}else 
		{
			to.CountDamage(dmg.damage, from, dmg.custom, dmg.uniqueName);

			NGUIEventTextController.AddText(new NGUIEventTextController.NGUIEventText("-" + dmg.damage.ToString("0.0"), 40, Color.red, 
				Vector3.up * 3f, 1.5f, 0.2f, 0.5f, false, 0), to.transform.position + (Camera.main).transform.right * Random.Range(-0.5f, 0.5f), true, true);
		}
		
	}
	
	private IEnumerator SendCoroutine(float period)
	{
		while (sending)
		{
			// Waits first, so the first batch goes out one period after Awake.
			yield return new WaitForSeconds(period);
			
			if (damageStream.Length != 0)
			{
				// GetBuffer returns the whole internal array, which can be longer than the data,
				// so the length is sent too. The reset then lets the writer refill from the start.
				photonView.RPC("RPCSyncDamage", PhotonTargets.Others, damageStream.GetBuffer(), damageStream.Length);
				damageStream.Seek(0, SeekOrigin.Begin);
				damageStream.SetLength(0);
			}
		}
	}
	
	[PunRPC]
	private void RPCSyncDamage(byte[] data, long dataLength)
	{
		MemoryStream stream = new MemoryStream(data);
		BinaryReader reader = new BinaryReader(stream);

		// Reading stops at the sent length, ignoring spare bytes at the end of the array.
		while (stream.Position < dataLength)
		{
			var dmg = new Damage();
			dmg.Load(reader);
			DispatchDamage(dmg);
		}
	}
	
	void ReliableRPCSendDeath(object[] parametrs)
	{
		// Unpacks the array in the order SendDeath and RPCCheckDeathOnMaster send it.
		RPCSendDeath((int)parametrs[0], (int)parametrs[1], (int)parametrs[2], (int)parametrs[3], (string)parametrs[4]);
	}

	void RPCSendDeath(int fromType, int fromId, int toType, int toId, string uniqueName)
	{
		var fromUnit = BehaviourCtrl.FindUnit(fromId, fromType);

		var toUnit = BehaviourCtrl.FindUnit(toId, toType);
		if (toUnit == null)
		{
			Debug.LogError("Can't find unit for kill, id: " + toId + " type:" + toType
				           +" ServerTime: "+PhotonNetwork.time);
			return;
		}

		// Each health component on the unit is told of the death and its attacker.
		foreach (var health in toUnit.allHealth)
		{
			health.HandleRemoteDeath(fromUnit, uniqueName);
		}
	}

	public static void SynchAllHealth()
	{
		var data = new System.Collections.Generic.List<object[]>();
		foreach (var unit in BehaviourCtrl.GetAllUnits())
		{
			if (unit == null || unit.health == null || unit.ctrl == null)
			{
				Debug.LogError("BAD unit for synch: " + unit + " " + unit.health + " " + unit.ctrl);
				continue;
			}
			// Entries are [id, type, health], matching the FindUnit(id, type) call on receipt.
			data.Add(new object[] { unit.ctrl.id, unit.ctrl.type, unit.health.CurrHealth()});
		}

		var parametrs = new object[data.Count];
		for (int i = 0; i < data.Count; i++)
			parametrs[i] = data[i];

		// The cast to object makes the array travel as one parameter instead of being spread into
		// the params list.
		instance.photonView.RPC("RPCSynchAllHealth", PhotonTargets.Others, (object)parametrs);
	}

	[PunRPC]
	private void RPCSynchAllHealth(object[] data)
	{
		foreach (var it in data)
		{
			var dat = it as object[];
			var unit = BehaviourCtrl.FindUnit((int)dat[0], (int)dat[1]);
			if (unit == null)
			{
				Debug.LogError("Can't find unit for health Synch: "+ (int)dat[0] + " " + (int)dat[1]);
				continue;
			}
			unit.health.SetHealth((float)dat[2], false);
		}
	}

    /// <summary>
    /// Colors for the smallest and largest damage text; Awake copies them to the statics below.
    /// </summary>
    public UnityEngine.Color damageColor;
    public UnityEngine.Color damageColorMax;
    protected static UnityEngine.Color _damageColor;
    protected static UnityEngine.Color _damageColorMax;
}
