/*
 * At start, turns this object 180 degrees about its up axis if the local player is on playerTeam.
 */
using UnityEngine;

public class CameraConstrainRotate : MonoBehaviour 
{
	public int playerTeam;
	void Start()
	{
		if (Player.localPlayer.teamID == playerTeam)
		{
			transform.Rotate(transform.up, 180.0f);
		}
	}
}
