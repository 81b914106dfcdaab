/*
 * Keeps named boolean tutorial flags in a static list that any code can set or read by name. On
 * Awake the list is reset and seeded with every TutorialGlobalEvents name set to false. Each
 * frame, Update then rewrites the global flags from live game state: gameplay flags in the
 * Tutorial state and equipment flags in the Tutorial_Menu state. Other flags are written only
 * through SetEvent. Keys are the enum member names, so the enum numbers play no part in lookup.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialEventsCtrl : MonoBehaviour
{
	public enum TutorialGlobalEvents
	{
		GlobalEvent_NaN = 0,
		
		GlobalEvent_PlayerMoveInput = 100,
		GlobalEvent_PlayerFireInput = 200,
		GlobalEvent_PlayerIsDead = 300,
		
		GlobalEvent_Ability1_isCoolDown = 400,
		
		GlobalEvent_CPMiddleIsCaptured_T0 = 499,
		GlobalEvent_CPMiddleIsCaptured = 500,
		GlobalEvent_CPBottomIsCaptured = 501,
		GlobalEvent_CPTopIsCaptured = 502,
		
		GlobalEvent_CPMiddleIsLocked = 600,
		GlobalEvent_CPBottomIsLocked = 601,
		GlobalEvent_CPTopIsLocked = 602,
		
		GlobalEvent_BridgeCP_T0_M_Opened = 700,
		GlobalEvent_BridgeCP_T0_R_Opened = 701,
		GlobalEvent_BridgeCP_M_R_Opened = 702,
		
		GlobalEvent_MatchGamePanelActive = 800,
		
		GlobalEvent_NewGunCrafted = 900,
		
		GlobalEvent_EquipmentAllAbilitySelected = 1000,
		GlobalEvent_EquipmentAllTalentsSelected = 1100,
		GlobalEvent_EquipmentAllCommonSelected = 1200
		
	}
	
	protected class EventStatus
	{
		public string eventName;
		public bool active;
		
		public EventStatus(string eventName, bool active)
		{
			this.eventName = eventName;
			this.active = active;
		}
	}
	
	/// <summary>
	/// Searched by a linear scan of names; an entry, once added, stays until the next Awake.
	/// </summary>
	protected static List<EventStatus> events = new List<EventStatus>();
	
	public static void SetEvent(string eventName, bool active)
	{
		if(string.IsNullOrEmpty(eventName))
		{
			Debug.LogError(">Bad event name: " + eventName);
			return;
		}
		
		EventStatus status = GetEventStatus(eventName);
		status.active = active;
	}
	
	public static bool GetEvent(string eventName)
	{
		if(string.IsNullOrEmpty(eventName))
		{
			Debug.LogError(">Bad event name: " + eventName);
			return false;
		}
		
		// Reading an unknown name also registers it as false, so a condition checked before
		// anything sets that flag reads false.
		EventStatus status = GetEventStatus(eventName);
		return status.active;
		
	}
	
	/// <summary>
	/// Returns the first entry with this exact name, or appends a new inactive one. Entries are
	/// added only here and in Awake, with distinct enum names, so each name appears once.
	/// </summary>
	protected static EventStatus GetEventStatus(string eventName)
	{
		foreach(EventStatus status in events)
		{
			if(status.eventName == eventName)
			{
				return status;
			}
		}
		
		EventStatus createdEvent = new EventStatus(eventName, false);
		events.Add(createdEvent);
		return createdEvent;
	}
	
	void Awake()
	{
		// The list is static, so a fresh list drops flags left from any earlier instance.
		events = new List<EventStatus>();
		
		foreach(var value in System.Enum.GetValues(typeof(TutorialGlobalEvents)))
		{
			events.Add(new EventStatus(value.ToString(), false));
		}
		
	}
	
	void Update()
	{
		UpdateGlobalEvents();
	}
	
	private void UpdateGlobalEvents()
	{
		if(GameState.activeState == GameState.State.Tutorial)
		{
			SetEvent(TutorialGlobalEvents.GlobalEvent_PlayerMoveInput.ToString(), Player.localPlayer.inputController.isMoving);
			SetEvent(TutorialGlobalEvents.GlobalEvent_PlayerFireInput.ToString(), Player.localPlayer.inputController.isFiring);
			SetEvent(TutorialGlobalEvents.GlobalEvent_PlayerIsDead.ToString(), Player.localPlayer.IsRespawning());
			SetEvent(TutorialGlobalEvents.GlobalEvent_Ability1_isCoolDown.ToString(), NGUIAbilityController.AbilityIsCooldown(0) );		
			
			//check capture points;
			foreach(CapturePoint cp in CapturePoint.allPoints)
			{
				// Capture points are matched by uniqueName; a point whose name is not listed here
				// updates no flag.
				if(cp.uniqueName == "Capture_Point-Top")
				{
					SetEvent(TutorialGlobalEvents.GlobalEvent_CPTopIsLocked.ToString(), cp.IsLocked() );		
					SetEvent(TutorialGlobalEvents.GlobalEvent_CPTopIsCaptured.ToString(), cp.IsCaptured() );		
				}
				else
				if(cp.uniqueName == "Capture_Point-Middle")
				{
					SetEvent(TutorialGlobalEvents.GlobalEvent_CPMiddleIsLocked.ToString(), cp.IsLocked() );		
					SetEvent(TutorialGlobalEvents.GlobalEvent_CPMiddleIsCaptured.ToString(), cp.IsCaptured() );
					// True only while the middle point is captured and the capturing team is 0.
					SetEvent(TutorialGlobalEvents.GlobalEvent_CPMiddleIsCaptured_T0.ToString(), cp.IsCaptured() && cp.IsCapturedByTeam(0));		
				}
				else
				if(cp.uniqueName == "Capture_Point-Bottom")
				{
					SetEvent(TutorialGlobalEvents.GlobalEvent_CPBottomIsLocked.ToString(), cp.IsLocked() );		
					SetEvent(TutorialGlobalEvents.GlobalEvent_CPBottomIsCaptured.ToString(), cp.IsCaptured() );
				}
				else
				if(cp.uniqueName == "BridgeCP_T0-M")
				{
					SetEvent(TutorialGlobalEvents.GlobalEvent_BridgeCP_T0_M_Opened.ToString(), cp.IsCaptured() );		
				}
				else
				if(cp.uniqueName == "BridgeCP_T0-R")
				{
					SetEvent(TutorialGlobalEvents.GlobalEvent_BridgeCP_T0_R_Opened.ToString(), cp.IsCaptured() );		
				}
				else
				if(cp.uniqueName == "BridgeCP_M-R")
				{
					SetEvent(TutorialGlobalEvents.GlobalEvent_BridgeCP_M_R_Opened.ToString(), cp.IsCaptured() );		
				}
			}//end cycle
			
			// Bridge points in removedPoints count as opened. This loop runs after the one above,
			// so true wins for a point listed in both.
			foreach(CapturePoint cp in CapturePoint.removedPoints)
			{
				if(cp.uniqueName == "BridgeCP_T0-M")
				{
					SetEvent(TutorialGlobalEvents.GlobalEvent_BridgeCP_T0_M_Opened.ToString(), true );		
				}
				else
				if(cp.uniqueName == "BridgeCP_T0-R")
				{
					SetEvent(TutorialGlobalEvents.GlobalEvent_BridgeCP_T0_R_Opened.ToString(), true );		
				}
				else
				if(cp.uniqueName == "BridgeCP_M-R")
				{
					SetEvent(TutorialGlobalEvents.GlobalEvent_BridgeCP_M_R_Opened.ToString(), true );		
				}
			}//end cycle
		}
		
		// The equipment flags need SelectEquipment.instance; without it they keep their last
		// value.
		if(GameState.activeState == GameState.State.Tutorial_Menu && SelectEquipment.instance != null)
		{
			// A group counts as complete once its selections reach its slot count. For example, 3
			// abilities for 3 slots gives true.
			SetEvent(TutorialGlobalEvents.GlobalEvent_EquipmentAllAbilitySelected.ToString(), 
			         SelectEquipment.instance.GetSelectedAbilities().Length >= SelectEquipment.instance.abilitySlots.Length) ;
			SetEvent(TutorialGlobalEvents.GlobalEvent_EquipmentAllTalentsSelected.ToString(), 
			         SelectEquipment.instance.GetSelectedTalents().Length >= SelectEquipment.instance.talentSlots.Length) ;
			// Common slots are filled by reinforcements, towers and weapons together. For example,
			// 1 + 2 + 1 selections against 4 slots gives true.
			SetEvent(TutorialGlobalEvents.GlobalEvent_EquipmentAllCommonSelected.ToString(), 
			         (SelectEquipment.instance.GetSelectedReinforcement().Length+
			 SelectEquipment.instance.GetSelectedTowers().Length+
			 SelectEquipment.instance.GetSelectedWeapons().Length) >= SelectEquipment.instance.commonSlots.Length) ;
		}
		
	}//end update
	
}//end class
