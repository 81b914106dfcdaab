/*
 * Shows the victory points left for one team's MonsterKiller and pops up a floating "+n" or "-n"
 * text whenever the value changes. The value is checked every 0.25 seconds of real time. Each
 * popup drifts by speedVector every frame, grows from 0.5 to 1.25 scale over one second, fades out
 * during its second half and is then destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIMonsterKillerText : MonoBehaviour {
	
	class WarningInfo {
		public GameObject	obj;
		public Vector3		speed;
		public 	float		startDuration;
		public float		duration;
		public Vector3		targetScale;
	}
	
	
	public 	int						team;
	List<WarningInfo>	myInfos = new List<WarningInfo>();
	public Vector3 		speedVector;
	public Vector3	 	offcet;
	public 	GameObject 	warningTextPrefab;
	
	public 	Color		positiveColor;
	public 	Color		negativeColor;
	
	float 				nextUpdateTime;
	float 				updateTime = 0.25f;
	
	UILabel				monsterCounter;
	
	MonsterKiller 		mc;
		
	int 				lastValue;
	
	void Start() {
		if (Player.localPlayer.teamID == 1)
			team = 1 - team;

		monsterCounter = GetComponent<UILabel>();
		
		if (team == 0) {
			mc = MonsterKiller.Find (0);
		} else {
			mc = MonsterKiller.Find (1);
		}
		
		// Starting from the current value means no popup appears at startup.
		lastValue = mc != null ? mc.VictoryPointsLeft : 0;
		
		if (mc != null) {
			monsterCounter.text = mc.VictoryPointsLeft.ToString();
		} else {
			monsterCounter.text = "**";
		}
	}
	
	void Update() {
		for (int i = 0; i < myInfos.Count; i++) {
			// Uses unscaled real time rather than game time.
			myInfos[i].duration -= RealTime.deltaTime;
			if (myInfos[i].duration <= 0) {
				NGUITools.Destroy(myInfos[i].obj);
				myInfos.RemoveAt(i);
				// Steps back after removing so the next entry is not skipped.
				i--;
				continue;
			}
				
			myInfos[i].obj.transform.localPosition += myInfos[i].speed;
			// With 0.4 of 1.0 seconds left, t is 0.6, scale is 0.5 + 0.75 × 0.6 = 0.95 and alpha
			// is 1 − 0.1/0.5 = 0.8.
			float t = (myInfos[i].startDuration - myInfos[i].duration) / myInfos[i].startDuration;
			myInfos[i].obj.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f) + 
				( myInfos[i].targetScale - new Vector3(0.5f, 0.5f, 0.5f     )  ) * t;
			
			Color c = myInfos[i].obj.GetComponent<UILabel>().color;
			
			if (t < 0.5f) {
				c.a = 1.0f;
			} else {
				c.a = 1.0f - (t - 0.5f) / 0.5f;
			}
			
			myInfos[i].obj.GetComponent<UILabel>().color = c;
				
				
			
		}
		
		if (mc != null) {
			if (RealTime.time >= nextUpdateTime) {
				nextUpdateTime = RealTime.time + updateTime;
				
				
				
				if (lastValue != mc.VictoryPointsLeft) {
					monsterCounter.text = mc.VictoryPointsLeft.ToString();
				
			
					WarningInfo info = new WarningInfo();
					info.obj = NGUITools.AddChild(gameObject, warningTextPrefab);
					info.obj.transform.localPosition = this.offcet;
					info.obj.transform.localScale = new Vector3(.5f, .5f, .5f);
					info.speed = speedVector;
					info.startDuration = info.duration = 1.0f;
					info.targetScale = new Vector3(1.25f, 1.25f, 1.25f);
					
					myInfos.Add(info);
					
					info.obj.transform.parent = transform;
					
					// A drop from 10 to 7 gives -3, so the popup uses negativeColor and reads
					// "-3".
					int delta = mc.VictoryPointsLeft - lastValue;
					
					info.obj.GetComponent<UILabel>().color = delta >= 0 ? positiveColor : negativeColor;
					info.obj.GetComponent<UILabel>().text = (delta >= 0 ? "+" : "") + delta.ToString();
					
					lastValue = mc.VictoryPointsLeft;
				}
			}
		} else {
			// "**" shows while there is no MonsterKiller.
			monsterCounter.text = "**";
		}
	}
	
	

}
