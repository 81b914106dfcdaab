/*
 * Drives a bot player. Start gives it a random gun, selects that gun and turns on auto-firing, and
 * each LateUpdate picks a movement goal for PlayerAIMoveCtrl.MoveToPoint. Movement is skipped in
 * manual mode, while the player is firing, and while it stands inside an unlocked capture point
 * its team has not captured. Otherwise it goes to the nearest bonus closer than 10 units, or else
 * walks a net of PlayerAINet waypoints, choosing at random among unvisited linked points open to
 * its team. While respawning, the current waypoint and the visited set are reset.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent (typeof(PlayerAIMoveCtrl))]
public class PlayerAI : MonoBehaviour
{
	[HideInInspector]
	public Player player;
	
	protected bool _manualMoveMode;
	protected PlayerAIMoveCtrl moveCtrl;
	
	protected List<PlayerAINet> _myNet = null;
	private PlayerAINet point = null;
	
	/// <summary>
	/// Does nothing if the player already has a PlayerAI below it. Otherwise it spawns the prefab
	/// at the player, parents it, hands it the player, and then initialises the unit as local with
	/// the player's team.
	/// </summary>
	public static void InitAI(GameObject playerAiPrefab, Player toPlayer)
	{
		if (toPlayer.GetComponentInChildren<PlayerAI>() != null)
		{
			return;
		}
		
		GameObject obj = Instantiate(playerAiPrefab, toPlayer.transform.position, toPlayer.transform.rotation) as GameObject;
		obj.transform.parent = toPlayer.transform;
		obj.GetComponent<PlayerAI>().player = toPlayer;
		
		toPlayer.unit.InitLocalPlayer(toPlayer.teamID);
	}
	
	public bool manualMoveMode
	{
		get { return _manualMoveMode; }
		set { _manualMoveMode = value; }
	}
	
	public PlayerAIMoveCtrl GetMoveCtrl()
	{
		return moveCtrl;
	}
	
	/// <summary>
	/// A net set through SetAINet before Start is kept; otherwise defaultNet is used. moveCtrl is
	/// fetched here, so it is null until Start has run.
	/// </summary>
	void Start ()
	{
		if (_myNet == null)
		{
			SetAINet(PlayerAINet.defaultNet);
		}
		
		string gunName = GunController.PickAIRandomGun();
		// A "Sword" pick is replaced by one draw from PickRandomGun, and that result is used as
		// drawn.
		if (gunName == "Sword")
		{
			gunName = GunController.PickRandomGun();
		}
		player.gunController.AddGun(GunController.RandomizeGun(gunName));
		player.gunController.ChooseGun(0);
		
		
		
		player.enableAutoFiring = true;
		moveCtrl = GetComponent<PlayerAIMoveCtrl>();
	}
	
	/// <summary>
	/// Always selects the gun just added, which is the last entry in the gun list.
	/// </summary>
	public void AddGun(GunController.SpecificGun gun, bool select = true)
	{
		player.gunController.AddGun(gun);
		player.gunController.ChooseGun(player.gunController.guns.Count - 1);
	}
	
	void LateUpdate ()
	{
		if (player.IsRespawning())
		{
			point = null;
			visitedPoints.Clear();
			return;
		}
		
		UpdateAutoMovment();
	}

	private void UpdateAutoMovment()
	{
		if (manualMoveMode)
		{
			return;
		}
		
		if (player.fireController != null && player.fireController.IsFiring())
		{
			return;
		}

		// Returns as soon as any point is unlocked, within its capturingRadius and not yet
		// captured by this team, so the bot stands still to capture it.
		foreach (CapturePoint capturePoint in CapturePoint.allPoints)
		{
			if (capturePoint.IsLocked())
			{
				continue;
			}
			
			if (Vector3.Distance(transform.position, capturePoint.transform.position) > capturePoint.capturingRadius)
			{
				continue;
			}
			
			if (capturePoint.IsCapturedByTeam(player.teamID))
			{
				continue;
			}
			
			return;
		}
		
		// Finds the nearest bonus; on a tie the earlier bonus in the list wins. It moves there
		// only if it is strictly under 10 units away.
		if (Bonus.allBonuses.Count > 0)
		{
			Bonus bon = Bonus.allBonuses[0];
			float dist = Vector3.Distance(bon.transform.position, transform.position);
			for (int i=1; i<Bonus.allBonuses.Count; ++i)
			{
				float d = Vector3.Distance(transform.position, Bonus.allBonuses[i].transform.position);
				if (d < dist)
				{
					bon = Bonus.allBonuses[i];
					dist = d;
				}
			}

			if (dist < 10)
			{
				// PositionChanged returning false means the bot looks stuck, so the path is
				// recalculated by force.
				moveCtrl.MoveToPoint(bon.transform.position, PositionChanged() == false);
				return;
			}
		}
		
		UpdateMoveOnNet();
	}
	
	/// <summary>
	/// Clearing point makes the next update pick the nearest point of the new net. visitedPoints is
	/// kept.
	/// </summary>
	public void SetAINet(List<PlayerAINet> net)
	{
		_myNet = net;

		point = null;
	}
	
	private Vector3 _savedLastPos;
	private float _posSavingTime;

	private List<PlayerAINet> visitedPoints = new List<PlayerAINet>();
	
	private void UpdateMoveOnNet()
	{
		// The waypoint counts as reached within 2 units of its NavMesh-snapped position.
		if (point == null) // Find nearest point
		{
			point = FindNearestPoint();
		}
		else if (Vector3.Distance(transform.position, point.navmeshPos) < 2f)
		{
			visitedPoints.Add(point);
			
			PlayerAINet nextPoint = GetNextPoint();
			
			// At a dead end the visited set is emptied but point stays the same. On the next frame
			// the bot is still within 2 units, so the point is added again and its links are tried
			// against an empty visited set.
			if (nextPoint == null)
			{
				visitedPoints.Clear();
			}
			else
			{
				point = nextPoint;
			}
		}
		
		moveCtrl.MoveToPoint(point.navmeshPos, PositionChanged() == false);
	}

	/// <summary>
	/// Returns false only when the bot has moved 1 unit or less for more than 5 seconds, and then
	/// restarts the timer. Example: saved at t=0 and then stuck, it returns true until about t=5,
	/// false once after that, then true again until about t=10.
	/// </summary>
	private bool PositionChanged()
	{
		if (Vector3.Distance(transform.position, _savedLastPos) > 1)
		{
			_savedLastPos = transform.position;
			_posSavingTime = Time.time;
			
			return true;
		}
		else if (Time.time - _posSavingTime > 5)
		{
			_savedLastPos = transform.position;
			_posSavingTime = Time.time;
			
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Points with a negative team are open to every team, and points of another team are skipped.
	/// If no point is allowed, the first point of the net is used, so the net must hold at least
	/// one point.
	/// </summary>
	private PlayerAINet FindNearestPoint()
	{
		PlayerAINet nearest = null;
		float dist = float.MaxValue;
		
		foreach (PlayerAINet point in _myNet)
		{
			if (point.team >= 0 && point.team != player.teamID)
			{
				continue;
			}
			
			float newdist = Vector3.Distance(transform.position, point.navmeshPos);
			if (newdist < dist)
			{
				nearest = point;
				dist = newdist;
			}
		}
		
		if (nearest == null)
		{
			nearest = _myNet[0];
		}
		
		return nearest;
	}
	
	/// <summary>
	/// Picks uniformly at random among the links that are not yet visited and are open to this
	/// team, or returns null when none qualify.
	/// </summary>
	private PlayerAINet GetNextPoint()
	{
		PlayerAINet nextPoint = null;
		
		List<PlayerAINet> acceptedPoints = new List<PlayerAINet>();
		for (int i=0; i<point.links.Count; ++i)
		{
			if (visitedPoints.Contains(point.links[i]))
			{
				continue;
			}
			
			if (point.links[i].team >= 0 && point.links[i].team != player.teamID)
			{
				continue;
			}
			acceptedPoints.Add(point.links[i]);
		}
		
		if (acceptedPoints.Count > 0)
		{
			int r = Random.Range(0, acceptedPoints.Count);
			nextPoint = acceptedPoints[r];
		}
		
		return nextPoint;
	}
}
