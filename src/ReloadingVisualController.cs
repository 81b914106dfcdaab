/*
 * Shows the local player's ranged reload progress or melee stamina as radial fills next to its
 * health box. It deactivates itself when the box belongs to another player. Each frame at most one
 * indicator is shown, and Show fades the back sprites only when visibility changes.
 */
using UnityEngine;

public class ReloadingVisualController : MonoBehaviour 
{
	public NGUIHealthBoxPlayer healthBoxPlayer;
	
	public UISprite backSprite_range;
	public UISprite activSprite_range;
	
	public UISprite backSprite_meele;
	public UISprite activSprite_meele;
	
	/// <summary>
	/// These start true so that the Show(false,false) call in Start actually fades both out.
	/// </summary>
	protected bool _active_range = true;
	protected bool _active_meele = true;
	
	void Start () 
	{
		if( Player.localPlayer != healthBoxPlayer.targetHealth.GetComponentInChildren<Player>())
		{
			gameObject.SetActive(false);
			return;
		}
		Show(false,false);
	}
	
	void Update () 
	{
		if(Player.localPlayer != null && Player.localPlayer.fireController != null)
		{
			// A stamina controller never shows the ranged indicator; its bar appears only while
			// stamina is below full.
			if(Player.localPlayer.fireController is FireCtrlMeleStamina)
			{
				float staminaPersent = (Player.localPlayer.fireController as FireCtrlMeleStamina).GetStaminaPersent();
				if(staminaPersent < 1.0f)
				{
					Show(false, true);
					activSprite_meele.fillAmount = staminaPersent;
					return;
				}
			}
			else if(Player.localPlayer.fireController.IsReloading())
			{
				Show(true,false);
				activSprite_range.fillAmount = Player.localPlayer.fireController.ReloadingPercent();
				return;
			}
		}
		Show(false,false);
	}
	
	/// <summary>
	/// Tweens run only on a state change: fade-in takes 0.2 s and fade-out 0.5 s. Only the back
	/// sprites are tweened.
	/// </summary>
	void Show(bool range,bool meele)
	{
		if(range)
		{
			if(!_active_range)
			{
				_active_range = true;
				TweenAlpha.Begin(backSprite_range.gameObject,0.2f,1.0f);
			}
		}
		else
		{
			if(_active_range)
			{
				_active_range = false;
				TweenAlpha.Begin(backSprite_range.gameObject,0.5f,0f);
			}			
		}
		if(meele)
		{
			if(!_active_meele)
			{
				_active_meele = true;
				TweenAlpha.Begin(backSprite_meele.gameObject,0.2f,1.0f);
			}
		}
		else
		{
			if(_active_meele)
			{
				_active_meele = false;
				TweenAlpha.Begin(backSprite_meele.gameObject,0.5f,0f);
			}			
		}
	}
}
