/*
 * Spawns scripted AI players for a tutorial step and then configures them through four inspector
 * lists, processed in a fixed order: creation, guns, options, control. Each created AI is stored
 * in a static table under its token. Every later entry finds its target by that token, so it can
 * refer to an AI created earlier in the same step or by another action object. An entry whose
 * token is not in the table logs an error and is skipped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialAction_PlayerAICtrl : TutorialAction
{
	[System.Serializable]
	public struct CreateAIAction
	{
		public string token;
		
		public string name;
		public int team;
		
		public Transform position;
		
		public bool manualMode;
	}
	
	[System.Serializable]
	public struct SetOptionAction
	{
		public string aiToken;
		
		public bool autofiring;
		public bool canCast;
		public bool immortal;
		
		public bool setDamageModifer;
		public float damageModifer;
			
		public bool moveOnNet;
		public string netName;
		
		public bool setManualMode;
		public bool manualMode;
		
		public bool setAbilities;
		public string[] abilities;
	}
	
	[System.Serializable]
	public struct AddGunAction
	{
		public string aiToken;
		
		public GunController.SpecificGun gun;
		public bool select;
	}
	
	[System.Serializable]
	public struct ControllAction
	{
		public string aiToken;
		
		public bool moveToPos;
		public bool teleportToPos;
		public Transform pos;
		
		public bool holdCurrentPosition;
		
		public bool addFx;
		public GameObject fxPrefab;
		public FXOptionsBank.PositionType fxPos;
	}
	
	public List<CreateAIAction> crateActions = new List<CreateAIAction>();
	public List<AddGunAction> addGuns = new List<AddGunAction>();
	public List<SetOptionAction> options = new List<SetOptionAction>();
	public List<ControllAction> controlls = new List<ControllAction>();
	
	/// <summary>
	/// Each created AI takes the next id from here, starting at 900. The counter is shared by all
	/// actions, so AIs created by different objects get distinct ids.
	/// </summary>
	protected static int idCounter = 900;
	
	/// <summary>
	/// Token-to-PlayerAI table shared by all instances. Creating a second AI with a token already
	/// in use replaces the earlier entry, so later lookups reach only the newer AI.
	/// </summary>
	protected static Hashtable units = new Hashtable();
	
	public override void StartAction ()
	{
		foreach(CreateAIAction action in crateActions)
		{
			// Post-increment: the first AI gets 900, the next 901, and so on.
			int playerId = idCounter++;
			// Only while PlayFabCtrl reports a login, the local player's leveling is looked up and
			// passed to LevelingSystem.Load together with the new AI's id.
			if(PlayFabCtrl.isLogged)
			{
				LevelingSystem.Load(LevelingSystem.GetPlayerLeveling(Player.localPlayer.playerId), playerId);
			}
			
			GameObject createdAI = Player.CreateRemotePlayer(action.position.position, action.position.rotation, action.team, PhotonNetwork.AllocateViewID(), playerId, action.name);
			createdAI.GetComponent<Player>().InitAI();
			createdAI.GetComponent<Player>().name = action.name;
			createdAI.GetComponentInChildren<PlayerAI>().manualMoveMode = action.manualMode;
			
			units[action.token] = createdAI.GetComponentInChildren<PlayerAI>();
		}
		
		foreach(AddGunAction action in addGuns)
		{
			PlayerAI ai = GetAI(action.aiToken);
			if(ai == null){continue;}
			
			ai.AddGun(action.gun, action.select);
		}
		
		foreach(SetOptionAction action in options)
		{
			PlayerAI ai = GetAI(action.aiToken);
			if(ai == null){continue;}
			
			//set autofire
			ai.player.enableAutoFiring = action.autofiring;
			//set casting
			ai.GetComponent<PlayerAIAbilities>().canCast = action.canCast;
			//set immortal
			ai.player.health.immortal = action.immortal;
			
			// Autofire, casting and immortality above are written for every entry. The damage
			// multiplier, net, manual mode and abilities below change only when their own flag is
			// on.
			if(action.setDamageModifer)
			{
				//set damage multiplyer
				ai.player.damageMultiplier = action.damageModifer;
			}
			if(action.moveOnNet)
			{
				List<PlayerAINet> net = PlayerAINet.GetNet(action.netName);
				// A net name with no match leaves the AI's current net unchanged, and nothing is
				// logged.
				if(net != null)
				{
					//set net
					ai.SetAINet(net);
				}
			}
			if(action.setManualMode)
			{
				//setManual mode
				ai.manualMoveMode = action.manualMode;
			}
			if(action.setAbilities)
			{
				//set abilities
				ai.GetComponent<PlayerAIAbilities>().SetAbilities(action.abilities);
			}
			
			
			
			
		}//options cycle
		
		foreach(ControllAction action in controlls)
		{
			PlayerAI ai = GetAI(action.aiToken);
			if(ai == null){continue;}
			
			
			
			// The three movement flags are independent. If several are set, they all run, in the
			// order move, teleport, hold.
			if(action.moveToPos)
			{
				ai.GetMoveCtrl().MoveToPoint(action.pos.position, true);
			}
			
			if(action.teleportToPos)
			{
				ai.GetMoveCtrl().TeleportToPoint(action.pos.position);
			}
			
			if(action.holdCurrentPosition)
			{
				// Holding is a move order to the spot the player already occupies.
				ai.GetMoveCtrl().MoveToPoint(ai.player.transform.position, true);
			}
			
			if(action.addFx)
			{
				// The FX is placed at the player's anchor for the chosen position type and
				// parented to it, so it follows the player.
				Transform parentTransform = FXOptionsBank.FindTypedPosition(action.fxPos, ai.player.GetComponent<AffectorsReceiver>().fxPositions, ai.player.transform);
				GameObject createdFx = Object.Instantiate(action.fxPrefab, parentTransform.position, parentTransform.rotation) as GameObject;
				
				createdFx.transform.parent = parentTransform;
				createdFx.GetComponent<ParticleSystem>().Play();
				
			}
		}//controll cycle
		
		
	}
	
	/// <summary>
	/// Hashtable returns null for a missing key, and the as cast yields null for a value that is
	/// not a PlayerAI. Both cases log an error and return null.
	/// </summary>
	private PlayerAI GetAI(string token)
	{
		PlayerAI ai = units[token] as PlayerAI;
		if(ai == null)
		{
			Debug.LogError("Can't find ai player: " + token);
			return null;
		}
		
		return ai;
	}
}//end class
