/*
 * Waypoint node for the bot nets. In Awake each node joins a list shared by every node with the
 * same netName: defaultNet for an empty name, or an entry in the static nets table created on
 * first use. It also makes its links two-way and snaps navmeshPos to the NavMesh within 10 units.
 * OnDestroy removes the node and drops a named net once it is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerAINet : MonoBehaviour
{
	public string netName;
	/// <summary>
	/// A negative value means the node is open to all teams; PlayerAI skips nodes of other teams.
	/// </summary>
	public int team = -1;
	
	[HideInInspector]
	public Vector3 navmeshPos;

	protected List<PlayerAINet> _myNet;
	
	public List<PlayerAINet> links = new List<PlayerAINet>();
	
	public static List<PlayerAINet> defaultNet = new List<PlayerAINet>();
	public static Hashtable nets = new Hashtable();
	
	public static List<PlayerAINet> GetNet(string netName)
	{
		if (nets.ContainsKey(netName))
		{
			return nets[netName] as List<PlayerAINet>;
		}
		
		Debug.LogError ("Can't find net: " + netName);
		return null;
	}
	
	void OnDrawGizmos()
	{
		for (int i=0; i<links.Count; ++i)
		{
			if (links[i] == null)
			{
				continue;
			}
			
			Gizmos.color = Color.green;
			Gizmos.DrawLine (transform.position, links[i].transform.position);
		}

		Gizmos.color = team < 0 ? Color.green : (team == 0 ? Color.blue : Color.yellow);
		Gizmos.DrawSphere(transform.position, 0.5f);
	}
	
	
	void Awake()
	{
		if (string.IsNullOrEmpty(netName))
		{
			_myNet = defaultNet;
		}
		else if (nets.ContainsKey(netName))
		{
			_myNet = nets[netName] as List<PlayerAINet>;
		}
		else
		{
			_myNet = new List<PlayerAINet>();
			nets[netName] = _myNet;
		}
		
		_myNet.Add(this);
		
		foreach (PlayerAINet link in links)
		{
			// A link into a different net is only logged; it is still made two-way.
			if (link.netName != netName)
			{
				Debug.LogError ("Linked differents nets!: " + link.netName + " " + netName + " " + gameObject);
			}
			if (link.links.Contains(this) == false)
			{
				link.links.Add(this);
			}
		}
		
		NavMeshHit hit = new NavMeshHit();
		if (NavMesh.SamplePosition(transform.position, out hit, 10f, -1))
		{
			navmeshPos = hit.position;
		}
		else
		{
			navmeshPos = transform.position;
		}
	}
	
	void OnDestroy()
	{
		_myNet.Remove(this);
		
		if (_myNet.Count == 0 && _myNet != defaultNet)
		{
			nets.Remove(netName);
		}
	}
}
