/*
 * Once at start, gives this object's renderer newMaterial when the local player is on playerTeam.
 */
using UnityEngine;

public class MaterialChanger : MonoBehaviour
{

    public int playerTeam;
    public Material newMaterial;

	void Start ()
    {
	    if(Player.localPlayer.teamID == playerTeam)
        {
            GetComponent<Renderer>().material = newMaterial;
        }
	}	
}
