/*
 * Holds the gun catalogue and the player's owned guns in a persistent singleton and exposes them
 * through static members. At startup the catalogue is sorted by level, and each entry's unlock
 * flag is snapshotted so that loading can reset it. RandomizeGun draws weighted perks, takes the
 * first prototype whose perk set covers them, and draws each stat between that prototype's bounds,
 * favouring low values. Owned guns round-trip through a string dictionary, through an object
 * dictionary that also holds unlock flags, or one gun at a time through a binary stream.
 */
using System.Collections.Generic;
using UnityEngine;

public class GunController : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; every static member reads through it, so they need Awake to have
    /// run.
    /// </summary>
    private static GunController instance;

	[System.Serializable]
	public class StringProbability
	{
		public string name;
		/// <summary>
		/// RandomizeGun adds the perk's index to its draw pool this many times, so a chance of zero
		/// means the perk is never drawn.
		/// </summary>
		public int chance;
	}
	
	[System.Serializable]
	public class FloatProbability
	{
		public float value;
		public int chance;
	}
	
	public enum Type
	{
		NaN,
        heavy,
        middle,
        light,        
		sword,
        hand,
	};
	
	[System.Serializable]
	public class SpecificGun
	{
		public string prototype;
		public string uniqueId;
		/// <summary>
		/// CreateDefault and FromStream leave this null when there are no perks, while RandomizeGun
		/// and LoadGuns give an empty array.
		/// </summary>
		public string[] perks;
		
		public float	damage;
		public int		clipSize;
		public float	reloadTime;

        /// <summary>
        /// Writes the fields in the exact order that FromStream reads them, with a perk count (zero
        /// for null) before the perks. The stream is left positioned at its end, so read it with
        /// ToArray or rewind it first.
        /// </summary>
        public System.IO.MemoryStream ToStream()
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
            writer.Write(uniqueId);
            writer.Write(prototype);
            writer.Write(damage);
            writer.Write(clipSize);
            writer.Write(reloadTime);

            if (perks == null)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(perks.Length);
                foreach (string perk in perks)
                {
                    writer.Write(perk);
                }
            }

            return stream;
        }

        /// <summary>
        /// A count of zero or less leaves perks null rather than an empty array.
        /// </summary>
        public void FromStream(byte[] data, long length)
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream(data);
            System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
            uniqueId = reader.ReadString();
            prototype = reader.ReadString();
            damage = reader.ReadSingle();
            clipSize = reader.ReadInt32();
            reloadTime = reader.ReadSingle();
            perks = null;
            int count = reader.ReadInt32();
            if (count > 0)
            {
                perks = new string[count];
                for (int i = 0; i < count; ++i)
                {
                    perks[i] = reader.ReadString();
                }
            }
        }
	}
	
	[System.Serializable]
	public class Prototype
	{
		public Type type;
		public string[] customPerks;
        public float movementSpeed = 3;       
		public GameObject prefab;
        public bool realShootDirection;

		public bool useDefaultDamages = true;
		public float damageMin;
		public float damageMax;
		/// <summary>
		/// Number of evenly spaced steps between damageMin and damageMax; 5 gives 0, 0.25, 0.5,
		/// 0.75 and 1 of the span.
		/// </summary>
		public int damageRange = 5;

		public bool useDefaultClipSizes = true;
		public int clipSizeMin;
		public int clipSizeMax;
		public int clipSizeRange = 5;	
		
		public bool useDefaultReloadTime = true;
		public float reloadTimeMin;
		public float reloadTimeMax;
		public int reloadTimeRange = 5;
		
		/// <summary>
		/// Subset test: every given perk must appear in customPerks, in any order, so perks {a}
		/// match customPerks {a, b} but {a, c} do not. Null perks match only a null customPerks,
		/// and an empty array matches every prototype.
		/// </summary>
		public bool IsMatched(string[] perks)
		{
			if (perks == null)
                return customPerks == null;
			
			foreach (string perk in perks)
			{
				bool found = false;
				foreach (string customPerk in customPerks)
				{
					if (customPerk == perk)
					{
						found = true;
						break;
					}
				}
				if (!found)
					return false;
			}
			return true;
		}
	}
	
	[System.Serializable]
	public class GunSettings
	{
        public string name;        
        public int level;
        public int unlockCost = 0;
		public StringProbability[] availablePerks;
        public Prototype defaultPrototype;
		public Prototype[] customPrototypes;
        public bool unlocked = false;        
        /// <summary>
        /// Set in Awake from unlocked; LoadGuns always restores unlocked from it, and Load does so
        /// only when the save has no flag for the gun.
        /// </summary>
        [HideInInspector]
        public bool defaultUnlocked = false;
        public bool defaultAI = true;
        public void Unlock()
        {
            unlocked = true;
        }
	}

	public GunSettings[] guns;
	public string defaultGun;
    public string tutorialGun;

    private List<SpecificGun> myGuns = new List<SpecificGun>();

    public int gunPrice;
    public int randomGunPrice;
    public int sellReturn;

    public static int SellReturn
    {
        get
        {
            return GunController.instance.sellReturn;
        }
    }

    public static List<SpecificGun> ownedGuns
    {
        get
        {
            return GunController.instance.myGuns;
        }
    }

    public static GunController.GunSettings[] gunClasses
    {
        get
        {
            return GunController.instance.guns;
        }
    }

    public static int gunCraftPrice
    {
        get
        {
            return GunController.instance.gunPrice;
        }
    }

    public static int randomCraftPrice
    {
        get
        {
            return GunController.instance.randomGunPrice;
        }
    }

    private void Awake()
    {
        if (GunController.instance == this) 
        {
            return;
        }

        // A later copy destroys its own object, which keeps the first instance that
        // DontDestroyOnLoad carries across scene loads.
        if (GunController.instance != null)
        {
            Destroy(gameObject);
            return;
        }

        GunController.instance = this;
        DontDestroyOnLoad(gameObject);
        // Bubble sort by ascending level that swaps only on a strictly greater level, so equal
        // levels keep their inspector order: levels 2, 1, 1 become 1, 1, 2, and the two level-1
        // guns keep their order.
        for (int i = 0; i < guns.Length - 1; i++)
        {
            for (int j = 0; j < guns.Length - i - 1; j++)
            {
                if (guns[j].level > guns[j + 1].level)
                {
                    var item = guns[j];
                    guns[j] = guns[j + 1];
                    guns[j + 1] = item;
                }
            }
        }
        foreach (var item in guns)
        {
            item.defaultUnlocked = item.unlocked;
        }
    }

    public static int GetGunOrder(string gun)
    {
        for (int i = 0; i < GunController.instance.guns.Length; ++i)
        {
            if(GunController.instance.guns[i].name == gun)
            {
                return i;
            }
        }
        return -1;
    }
    
    /// <summary>
    /// Index j gets weight count minus j. For count 4 the pool is 0,0,0,0,1,1,1,2,2,3, so 0 comes
    /// up 4 times in 10 and 3 once. A count of zero returns 0.
    /// </summary>
    private int GetRandomIndexWithLinearProbability(int count)
    {
        // linear probability
        if (count == 0)
            return 0;
        
        List<int> probabilities = new List<int>();
        for (int j = 0; j < count; ++j)
        {
            for (int k = 0; k < count - j; ++k)
            {
                probabilities.Add(j);
            }
        }
        return probabilities[Random.Range(0, probabilities.Count)];
    }

    /// <summary>
    /// Joins the system language, the platform, the seconds left until a fixed UTC moment, the game
    /// time in microseconds and a random number below one billion, each number in hex and all of
    /// them separated by dashes.
    /// </summary>
    public static string GetUniqueID()
    {
        System.Random rnd = new System.Random();
        System.DateTime endTime = new System.DateTime(2050, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);
        System.DateTime current = System.DateTime.UtcNow;
        double diff = (endTime - current).TotalSeconds;
        
        string uniqueId = Application.systemLanguage + "-" + Application.platform.ToString() + "-" + string.Format("{0:X}", System.Convert.ToInt32(diff)) + "-" + string.Format("{0:X}", System.Convert.ToInt64(Time.time * 1000000)) + "-" + string.Format("{0:X}", rnd.Next(1000000000));
        return uniqueId;
    }

    /// <summary>
    /// The tutorial state uses the tutorial gun. Each stat takes its prototype minimum, and null
    /// perks select the first prototype whose customPerks is null, or else the default.
    /// </summary>
    public static SpecificGun CreateDefault()
    {
        var defaultGunName = GameState.activeState == GameState.State.Tutorial ? 
            GunController.instance.tutorialGun : GunController.instance.defaultGun;
        GunSettings g = GunController.instance.GetGunSettings(defaultGunName);
        Prototype p = GunController.instance.PickPrototype(g, null);
        var gun = new GunController.SpecificGun();
        gun.prototype = defaultGunName;
        gun.perks = null;
        gun.uniqueId = GunController.GetUniqueID();
        gun.clipSize = p.clipSizeMin;
        gun.damage = p.damageMin;
        gun.reloadTime = p.reloadTimeMin;

        return gun;
    }
    public static string DefaultGunName
    {
        get { return GunController.instance.defaultGun; }
    }
    public static string PickRandomGun()
    {
        // In any in-game state every catalogue gun can be picked, locked or not; otherwise only
        // unlocked guns can be.
        if(GameState.AnyIngameState())
        {
            return GunController.instance.guns[Random.Range(0, GunController.instance.guns.Length)].name;
        }
        List<GunSettings> avaliableGuns = new List<GunSettings>();
        foreach (var item in GunController.instance.guns)
        {
            if (item.unlocked)
            {
                avaliableGuns.Add(item);
            }
        }

        return avaliableGuns[Random.Range(0, avaliableGuns.Count)].name;
    }

    public static string PickAIRandomGun()
    {
        List<GunSettings> avaliableGuns = new List<GunSettings>();
        foreach (var item in GunController.instance.guns)
        {
            if (item.defaultAI)
            {
                avaliableGuns.Add(item);
            }
        }
        return avaliableGuns[Random.Range(0, avaliableGuns.Count)].name;
    }

    public static SpecificGun RandomizeGun(string gun)
    {
        GunSettings g = GunController.instance.GetGunSettings(gun);
        
        // Each perk index goes into the pool as many times as its chance, so a uniform draw from
        // the pool is a weighted one; chances 3 and 1 give the pool 0,0,0,1.
        List<int> perkIndexProbabilities = new List<int>();
        for (int i = 0; i < g.availablePerks.Length; ++i)
        {
            for (int j = 0; j < g.availablePerks[i].chance; ++j)
            {
                perkIndexProbabilities.Add(i);
            }
        }

        // Indices 0 and 1 give no perk, 2 gives one and 3 gives two, so the odds are 7, 2 and 1 in
        // 10. The result is then capped by the pool size.
        int perksCount = GunController.instance.GetRandomIndexWithLinearProbability(4);
        perksCount = Mathf.Clamp(perksCount - 1, 0, 2);
        perksCount = Mathf.Min(perksCount, perkIndexProbabilities.Count);
        
        List<string> perks = new List<string>();
        for (int i = 0; i < perksCount; ++i)
        {
            if (perkIndexProbabilities.Count == 0)
                break;
            int perkIndex = perkIndexProbabilities[Random.Range(0, perkIndexProbabilities.Count)];
            // Removing every copy of the drawn index means a gun never gets the same perk twice.
            perkIndexProbabilities.RemoveAll(innerIndex => innerIndex == perkIndex);

            string perk = g.availablePerks[perkIndex].name;
            perks.Add(perk);
        }

        SpecificGun result = new SpecificGun();
        result.prototype = gun;
        result.perks = perks.ToArray();
        result.uniqueId = GunController.GetUniqueID();
       
        Prototype  p = GunController.instance.PickPrototype(g, result.perks);

        // The index divided by range minus one gives a fraction from 0 to 1, with low values
        // likelier; with range 5, indices 0 to 4 over 4 step by quarters. A range of 0 or 1 gives
        // 0, which is the minimum.
        float clipSizeCoff = GunController.instance.GetRandomIndexWithLinearProbability(p.clipSizeRange) / Mathf.Max(1f, p.clipSizeRange - 1);
        float damageCoff = GunController.instance.GetRandomIndexWithLinearProbability(p.damageRange) / Mathf.Max(1f, p.damageRange - 1);
        float reloadTimeCoff = GunController.instance.GetRandomIndexWithLinearProbability(p.reloadTimeRange) / Mathf.Max(1f, p.reloadTimeRange - 1);

		// The cast truncates, so clip bounds 10 and 13 with a coefficient of 0.5 lerp to 11.5, and
		// the clip holds 11.
		result.clipSize 	= (int)Mathf.Lerp(p.clipSizeMin, p.clipSizeMax, clipSizeCoff);
		result.damage 		= Mathf.Lerp(p.damageMin, p.damageMax, damageCoff);
		result.reloadTime 	= Mathf.Lerp(p.reloadTimeMin, p.reloadTimeMax, reloadTimeCoff);

        return result;
    }
    
    public static GunSettings GetGunSetting(string gun)
    {
        return GunController.instance.GetGunSettings(gun);
    }

    GunSettings GetGunSettings(string gun)
    {
        foreach (GunSettings g in guns)
        {
            if (g.name == gun)
                return g;
        }
        
        return null;
    }
    
    /// <summary>
    /// Custom prototypes are checked in array order and the first match wins, so an earlier,
    /// broader perk set shadows a later one; the default prototype takes the rest.
    /// </summary>
    Prototype PickPrototype(GunSettings gun, string[] perks)
    {
        foreach (var p in gun.customPrototypes)
        {
            if (p.IsMatched(perks))
                return p;
        }
        return gun.defaultPrototype;
    }
    
    Prototype PickPrototype(string prototype, string[] perks)
    {
        foreach (GunSettings g in guns)
        {
            if (g.name == prototype) 
                return PickPrototype(g, perks);
        }
        Debug.LogError("Failed to find gun prototype: " + prototype);
        return null;
    }

    public static Prototype GetGunPrototype(SpecificGun gun)
    {
        return GunController.instance.PickPrototype(gun.prototype, gun.perks);
    }

    public static void AddGun(SpecificGun gun)
    {
        GunController.instance.myGuns.Add(gun);
    }

    /// <summary>
    /// The return right after Remove matters, because going on with the foreach over the changed
    /// list would throw. Only the first gun with the id is removed, and an unknown id does nothing.
    /// </summary>
    public static void RemoveGun(string uniqueId)
    {
        foreach (var gun in GunController.instance.myGuns)
        {
            if(gun.uniqueId == uniqueId)
            {
                GunController.instance.myGuns.Remove(gun);
                return;
            }
        }
    }

    public static SpecificGun GetGun(string id)
    {
        foreach (var gun in GunController.instance.myGuns)
        {
            if (gun.uniqueId == id)
                return gun;
        }
        return null;
    }

    /// <summary>
    /// Flat string form: perksCount comes first, then one key per perk, so two perks give
    /// perksCount 2, perks0 and perks1.
    /// </summary>
    public static Dictionary<string, string> SaveGun(SpecificGun gun)
    {
        var dict = new Dictionary<string, string>();
        dict["id"] = gun.uniqueId;
        dict["prototype"] = gun.prototype;
        dict["damage"] = gun.damage.ToString();
        dict["clipSize"] = gun.clipSize.ToString();
        dict["reloadTime"] = gun.reloadTime.ToString();
        int perksCount = gun.perks == null ? 0 : gun.perks.Length;
        dict["perksCount"] = perksCount.ToString();
        for (int i = 0; i < perksCount; ++i)
        {
            dict["perks" + i] = gun.perks[i];
        }
        return dict;
    }

    public static void LoadGuns(List<Dictionary<string, string>> guns)
    {
        // This format holds no unlock flags, so they go back to their inspector values.
        foreach (var guntype in GunController.instance.guns)
        {
            guntype.unlocked = guntype.defaultUnlocked;
        }
        GunController.instance.myGuns.Clear();
        foreach (var gun in guns)
        {
            // A missing key or a number that won't parse skips only that gun, after logging; the
            // other guns still load.
            try
            {
                SpecificGun spGun = new SpecificGun();
                spGun.uniqueId = gun["id"];
                spGun.prototype = gun["prototype"];
                spGun.damage = float.Parse(gun["damage"]);
                spGun.clipSize = (int)Mathf.Floor(float.Parse(gun["clipSize"]));
                spGun.reloadTime = float.Parse(gun["reloadTime"]);
                int count = int.Parse(gun["perksCount"]);
                spGun.perks = new string[count];
                for (int i = 0; i < count; ++i)
                {
                    spGun.perks[i] = gun["perks" + i];
                }
                GunController.instance.myGuns.Add(spGun);
            }
            catch (System.Exception exc)
            {
                Debug.LogError("can't load gun! " + exc);
            }
        }
    }

    /// <summary>
    /// Parses like one LoadGuns entry but does not add the gun to the owned list, and returns null
    /// after logging when parsing fails.
    /// </summary>
    public static GunController.SpecificGun ParceSpecific(Dictionary<string, string> data)
    {
        try
        {
            SpecificGun spGun = new SpecificGun();
            spGun.uniqueId = data["id"];
            spGun.prototype = data["prototype"];
            spGun.damage = float.Parse(data["damage"]);
            spGun.clipSize = (int)Mathf.Floor(float.Parse(data["clipSize"]));
            spGun.reloadTime = float.Parse(data["reloadTime"]);
            int count = int.Parse(data["perksCount"]);
            spGun.perks = new string[count];
            for (int i = 0; i < count; ++i)
            {
                spGun.perks[i] = data["perks" + i];
            }
            return spGun;
        }
        catch (System.Exception exc)
        {
            Debug.LogError("can't load gun! " + exc);
        }
        return null;
    }

    /// <summary>
    /// Each unlock flag goes under its gun's name at the top level, beside count and gun0, gun1 and
    /// so on; each of those holds a nested dictionary for one owned gun, with its perks array
    /// stored as it is.
    /// </summary>
    public static void Save(Dictionary<string, object> dict)
    {
        foreach (var gun in GunController.instance.guns)
        {
            dict[gun.name] = gun.unlocked;
        }
        dict["count"] = GunController.instance.myGuns.Count;
        int index = 0;
        foreach (var gun in GunController.instance.myGuns) 
        {
            var gunsave = new Dictionary<string, object>();
            gunsave["id"] = gun.uniqueId;
            gunsave["prototype"] = gun.prototype;
            gunsave["damage"] = gun.damage;
            gunsave["clipSize"] = gun.clipSize;
            gunsave["reloadTime"] = gun.reloadTime;
            gunsave["perks"] = gun.perks;
            dict["gun" + index] = gunsave;
            index++;
        }
    }

    public static void Load(Dictionary<string, object> dict)
    {
        // A gun with no saved flag gets back its inspector value, as recorded in Awake.
        foreach (var gun in GunController.instance.guns)
        {
            if (dict.ContainsKey(gun.name))
            {
                gun.unlocked = (bool)dict[gun.name];
            }
            else
            {
                gun.unlocked = gun.defaultUnlocked;
            }
        }
        GunController.instance.myGuns.Clear();
        if (dict.ContainsKey("count"))
        {
            // Convert accepts any boxed numeric type, so values stored as long or double still
            // load.
            int count = System.Convert.ToInt32(dict["count"]);
            for (int i = 0; i < count; ++i)
            {
                // An index with no entry is skipped, so a gap does not stop the later guns from
                // loading.
                if (dict.ContainsKey("gun" + i))
                {
                    var gunsave = dict["gun" + i] as Dictionary<string, object>;
                    SpecificGun spGun = new SpecificGun();
                    spGun.uniqueId = gunsave["id"] as string;
                    spGun.prototype = gunsave["prototype"] as string;
                    spGun.damage = System.Convert.ToSingle(gunsave["damage"]);
                    spGun.clipSize = System.Convert.ToInt32(gunsave["clipSize"]);
                    spGun.reloadTime = System.Convert.ToSingle(gunsave["reloadTime"]);
                    // A null perks entry leaves perks null, as for a default gun.
                    var perkslist = gunsave["perks"] as List<object>;
                    spGun.perks = perkslist == null ? null : new string[perkslist.Count];
                    for (int j = 0; perkslist != null && j < perkslist.Count; ++j)
                    {
                        spGun.perks[j] = perkslist[j] as string;
                    }
                    GunController.instance.myGuns.Add(spGun);
                }
            }
        }
    }
}
