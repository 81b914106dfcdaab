/*
 * Tutorial step that applies the flagged changes to the local player, in a fixed order: movement,
 * firing, auto-fire, rage bar, respawn, health, abilities, rage amount, unlimited rage, position
 * and immortality.
 */
using UnityEngine;

public class TutoriAction_PlayerControlls : TutorialAction {
	
	/// <summary>
	/// For each enable/disable pair, enable wins when both are ticked, and ticking neither leaves
	/// that setting unchanged.
	/// </summary>
	public bool enableMovment;
	public bool disableMovment;
	public bool enableFiring;
	public bool disableFiring;
	public bool enableAutoFiring;
	public bool disableAutoFiring;
	public bool enableRageBar;
	public bool disableRageBar;
	public bool unlimitRage;
	public bool forceRespawn;
	public bool restoreHealth;
	public bool setRage;
	public float rageCount;
	public bool setAbilities;
	public System.Collections.Generic.List<string> abilitiesToSet = new System.Collections.Generic.List<string>();
	public bool teleportTo;
	public Transform teleportPos;
	public bool setImmortal;
	public bool immortal;

	public override void StartAction () {
		if(enableMovment){
			EnableMovement(true);
		}else if(disableMovment){
			EnableMovement(false);
		}
		
		if(enableFiring){
			EnableFiring(true);
		}else if(disableFiring){
			EnableFiring(false);
		}

		if(enableAutoFiring){
			EnableAutoFiring(true);
		}else if(disableAutoFiring){
			EnableAutoFiring(false);
		}

		if(enableRageBar){
			EnableRageBar(true);
		}else if(disableRageBar){
			EnableRageBar(false);
		}

		if(forceRespawn){
			Player.localPlayer.ForceRespawn();
		}

		if(restoreHealth){
			Player.localPlayer.unit.RestoreHealth();
		}

		if(setAbilities){
			SetAbility();
		}

		if(setRage){
			Player.localPlayer.rage = rageCount;
		}

		// Not gated by a flag, so every run writes this value, and a step with unlimitRage
		// unticked turns unlimited rage off.
		TutorialSystemCtrl.playerUnlimitRage = unlimitRage;

		if(teleportTo){
			// teleportPos must be assigned whenever teleportTo is ticked.
			Player.localPlayer.transform.position = teleportPos.position;
		}

		if(setImmortal){
			Player.localPlayer.health.immortal = immortal;
		}
	}

	/// <summary>
	/// Does nothing when no NGUISelectAbilities instance exists. The list is assigned by reference,
	/// and the ability controller is then re-initialised so that it picks up the new selection.
	/// </summary>
	private void SetAbility(){
		if(NGUISelectAbilities.instance != null){
			NGUISelectAbilities.instance.selectedAbilities = abilitiesToSet;
			NGUIAbilityController.Init();
		}
	}

	private void EnableMovement(bool enable){
		// Relies on SendMessage reaching an EnableMovement method on a component of the player's
		// GameObject.
		Player.localPlayer.SendMessage("EnableMovement", enable);
	}

	/// <summary>
	/// Only calls ResumeAttack or StopAttack when the stopped state actually differs, so neither is
	/// called twice in a row.
	/// </summary>
	private void EnableFiring(bool enable){
		PlayerBehaviourController controller = Player.localPlayer.GetComponent<PlayerBehaviourController>();
		
		if (enable && controller.AttackIsStoped)
			controller.ResumeAttack();
		
		if (!enable && !controller.AttackIsStoped)
			controller.StopAttack();
	}

	private void EnableAutoFiring(bool enable){
		Player.localPlayer.enableAutoFiring = enable;
	}

	/// <summary>
	/// Finds the health bar registered for the local player's GameObject and toggles its rage bar.
	/// </summary>
	private void EnableRageBar(bool enable){
		var hbp = NGUIHealthBarsController.This.FindHealthBar(Player.localPlayer.gameObject);
		(hbp as NGUIHealthBoxPlayer).EnableRageBar(enable);
	}
}
