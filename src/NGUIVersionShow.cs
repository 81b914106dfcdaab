using UnityEngine;

public class NGUIVersionShow : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		// Needs a UILabel on the same object.
		GetComponent<UILabel>().text = "v " + PhotonNet.PhotonGameVersion;
	}
}
