/*
 * Writes TimeCtrl.time to the label every frame as minutes and zero-padded seconds; for example,
 * 61.9 shows "1 : 01".
 */
using UnityEngine;

public class TimerVisualController : MonoBehaviour {
	protected UILabel _myLabel;
	
	protected bool disabled = true;
	
	void Start () 
	{
		_myLabel = GetComponent<UILabel>();
	}
	
	void Update () 
	{
		float sec = TimeCtrl.time;
		int mins = Mathf.FloorToInt(sec/60);
		
		_myLabel.text = mins+" : "+ Mathf.FloorToInt(sec-mins*60).ToString("00");
	}
}
