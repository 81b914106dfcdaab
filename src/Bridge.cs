/*
 * Opens or closes a bridge by checking, every frame, the capture state of the points it depends
 * on. When any condition becomes true, Activate disables the collider, nav obstacle and renderer,
 * plays the effects and can hide the bridge. When no condition holds, Deactivate restores them.
 * With openOnce, opening also removes the object's own capture point and freezes the state. Save
 * and Load carry the opened and active flags.
 */
using UnityEngine;

public class Bridge : OnPolicyCapturedPolicy, IInvisible
{
	public BridgeInvisibleCtrl bridgeInvisCtrl;
	/// <summary>
	/// With openOnce set, Activate sets opened, and Update then stops re-evaluating until
	/// Deactivate clears it through Start or Load.
	/// </summary>
	public bool openOnce;
	bool opened;

	[SerializeField]
	public bool hideWhenOpened = true;
	[System.Serializable]
	public class DependentPoint
	{
		public CapturePoint point;
		public bool isCaptured;
		public int team;

	};
	/// <summary>
	/// Condition per entry: team &gt;= 0 with isCaptured means held by that team, negative team
	/// with isCaptured means held by any team, and isCaptured false means not captured at all,
	/// whatever the team.
	/// </summary>
	public DependentPoint[] dependsOn;

	[System.Serializable]
	public class BridgeParticle
	{
		public GameObject fxPrefab;
		public Transform spawnPosition;
		[HideInInspector]
		public GameObject fx;
	}
	public BridgeParticle[] fxsForActivation;

	[HideInInspector]
	public bool isActive;
	void Start()
	{
		// Start forces the closed state, so every bridge begins blocking whatever isActive was
		// serialized as.
		isActive = false;
		Deactivate();
	}

	void Activate()
	{

			
		if (GetComponent<Collider>() != null) GetComponent<Collider>().enabled = false;
		
		NavMeshObstacle no = GetComponent<NavMeshObstacle>();
		
		if (no != null) no.enabled = false;

 		if (GetComponent<Renderer>() != null)
 			GetComponent<Renderer>().enabled = false;
		
		if(hideWhenOpened)
		{
			bridgeInvisCtrl.MakeInvisible(true);
		}
		// Effects are not played while fog of war hides the bridge.
		if(!this.isFogOfWarInvisible)
		{
			foreach (BridgeParticle fx in fxsForActivation)
			{
				// Each effect instance is created on first use and reused afterwards; Stop, Clear
				// and Play restart it from the beginning.
				if (fx.fx == null) fx.fx = Instantiate(fx.fxPrefab, fx.spawnPosition.position, fx.spawnPosition.rotation) as GameObject;
				
				fx.fx.GetComponent<ParticleSystem>().Stop();
				fx.fx.GetComponent<ParticleSystem>().Clear();
				fx.fx.GetComponent<ParticleSystem>().Play();
			}
		}
		if (this.openOnce)
		{
			CapturePoint cpoint = GetComponent<CapturePoint>();
			if(cpoint != null)
			{
				cpoint.RemoveCapturePoint();
			}
			opened = true;
		}
	}

	void Deactivate()
	{
		if (GetComponent<Collider>() != null) GetComponent<Collider>().enabled = true;

		NavMeshObstacle no = GetComponent<NavMeshObstacle>();

		if (no != null) no.enabled = true;	
		
		if (GetComponent<Renderer>() != null)
			GetComponent<Renderer>().enabled = true;
		
		// Deactivate also runs from Start, so bridgeInvisCtrl must be assigned whenever
		// hideWhenOpened is true.
		if(hideWhenOpened)
		{
			bridgeInvisCtrl.MakeInvisible(false);
		}
		if (this.openOnce)
		{
			CapturePoint cpoint = GetComponent<CapturePoint>();
			if(cpoint != null)
			{
				cpoint.RestoreCapturePoint();
			}
			opened = false;
		}
	}
	
	void Update()
	{
		if (this.opened) return;
		// isActive is recomputed each frame from the dependent points; tmp
		// holds the previous state to detect the edge.
		bool tmp = isActive;
		isActive = false;
		// The result is an OR over all entries; for example, two entries with one satisfied gives
		// true. An empty dependsOn leaves it false, so the bridge stays closed.
		foreach (DependentPoint dp in dependsOn)
		{
			if (dp.team >= 0)
			{
				if (dp.isCaptured)
					isActive |= dp.point.IsCapturedByTeam(dp.team);
				else
					isActive |= !dp.point.IsCaptured();
			}
			else
			{
				if (dp.isCaptured)
					isActive |= dp.point.IsCaptured();
				else
					isActive |= !dp.point.IsCaptured();
			}
		}
		// Activate and Deactivate run only on a change of state, not again every frame.
		if (isActive && !tmp)
		{
			Activate();
		}
		else if (!isActive && tmp)
		{
			Deactivate();
		}
	}
	#region IInvisible
	public void MakeInvisible (bool invisible, bool ignoreCounter = false)
	{
		this.bridgeInvisCtrl.MakeInvisible(invisible, ignoreCounter);
	}
	public bool isInvisible
	{
		get
		{
			// A missing controller reports visible here, but MakeInvisible and
			// MakeFogOfWarInvisible use it without a check.
			if(this.bridgeInvisCtrl == null) return false;
			return this.bridgeInvisCtrl.isInvisible;
		}
	}
	public void MakeFogOfWarInvisible (bool invisible)
	{
		this.bridgeInvisCtrl.MakeFogOfWarInvisible(invisible);
	}
	public bool isFogOfWarInvisible
	{
		get
		{
			if(this.bridgeInvisCtrl == null) return false;
			return this.bridgeInvisCtrl.isFogOfWarInvisible;
		}
	}
#endregion
#region saving
	public object[] Save()
	{
		// Slot 0 is opened and slot 1 is isActive; Load reads them in this order.
		object[] ret = new object[2];
		ret[0] = this.opened;
		ret[1] = this.isActive;

		return ret;
	}
	
	public void Load(object[] data)
	{
		// An array of any other length is ignored and leaves the state unchanged.
		if(data.Length != 2) return;
		
		this.opened = (bool)data[0];
		
		bool act = (bool)data[1];
		// The setup is reapplied only when the saved active flag differs. With openOnce, Activate
		// or Deactivate then overwrites the opened value just loaded.
		if(this.isActive != act)
		{
			this.isActive = act;
			if(this.isActive)
			{
				this.Activate();
			}
			else
			{
				this.Deactivate();
			}
		}
				
	}
#endregion
}
