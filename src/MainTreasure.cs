/*
 * Marks this treasure as the main one when its teamId equals the local network team id, or
 * whenever no network instance exists; the flags are private and not read again here.
 */
using UnityEngine;

public class MainTreasure : MonoBehaviour
{
	bool mainTreasure;
	bool treasureDestroyed;
	
	public int teamId = -1;
	
	void Start ()
	{
		treasureDestroyed = false;
		mainTreasure = false;
		
		int myTeamIdCheck = -1;
		if(PhotonNet.This != null)
			myTeamIdCheck = PhotonNet.This.teamID;
		
		if(teamId == myTeamIdCheck || PhotonNet.This == null)
			mainTreasure = true;
	}
	
	void Update () {
	
	}
}
