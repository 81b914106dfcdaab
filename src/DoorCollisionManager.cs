/*
 * Once, in Start, puts the door on layerForTeammates when the local team matches teamId, and on
 * layerForEnemy otherwise. The local team comes from PhotonNet.This when present, else from
 * Player.localPlayer.
 */
using UnityEngine;

public class DoorCollisionManager : MonoBehaviour {

	public int teamId = -1;
	public int layerForTeammates = 9;
	public int layerForEnemy;

	void Start()
	{
		if (PhotonNet.This != null) {
			if (PhotonNet.This.teamID == teamId) {
				gameObject.layer = layerForTeammates;
			}
			else {
				gameObject.layer = layerForEnemy;
			}
		}
		else {
			if (Player.localPlayer.teamID == teamId) {
				gameObject.layer = layerForTeammates;
			}
			else {
				gameObject.layer = layerForEnemy;
			}
		}
	}
}
