/*
 * Shows a respawn countdown for a player in minutes and seconds on a label, through the last
 * started instance stored in a static field.
 */
using UnityEngine;

public class RespawnTimeVisualCtrl : MonoBehaviour
{
	protected UILabel _myLabel;
	protected static RespawnTimeVisualCtrl This;
	protected Player _targetPlayer;
	
	protected bool disabled = true;
	
	void Start () 
	{
		_myLabel = GetComponent<UILabel>();
		_myLabel.enabled = false;
		This = this;
	}
	
	/// <summary>
	/// This needs Start to have run first, since it uses This and its label.
	/// </summary>
	public static void InitPlayerRespawn(Player player)
	{
		This._targetPlayer = player;
		This._myLabel.enabled = true;
	}
	
	void Update () 
	{
		if(_targetPlayer == null)
		{
			return;
		}
		
		// A negative time ends the countdown and hides the label.
		if(_targetPlayer.currRespawnTime<0)
		{
			_targetPlayer = null;
			_myLabel.enabled = false;
			return;
		}
		
		float sec = _targetPlayer.currRespawnTime;
		int mins = Mathf.FloorToInt(sec/60);
		
		// Example: 125.7 seconds gives 2 minutes and "2 : 05".
		_myLabel.text = mins+" : "+ Mathf.FloorToInt(sec-mins*60).ToString("00");
	}}
