/*
 * Tutorial step that, for each entry, finds a Health component directly or through a named object,
 * then sets its immortality and can set its value.
 */
using UnityEngine;

public class TutorialAction_Health : TutorialAction {

	[System.Serializable]
	public struct HealthActions{
		public Health targetHealth;
		public string gameObjectName;
		public bool immortal;
		public bool setValue;
		public float value;
	}

	public HealthActions[] objects;

	public override void StartAction () {
		foreach (var item in objects) {
			ActivateGameObject(item);	
		}
	}

	public void ActivateGameObject(HealthActions action){
		Health go = action.targetHealth;
		// A direct reference takes precedence. A name lookup only finds active objects, and then
		// asks Health.FindHealth for that object's Health.
		if(go == null && !string.IsNullOrEmpty(action.gameObjectName)){
			var gameObj = GameObject.Find(action.gameObjectName);
			if(gameObj != null) go = Health.FindHealth(gameObj);
		}

		if(go == null){
			Debug.LogError("can't find health: " + action.gameObjectName);
			return;
		}

		// Written on every entry regardless of flags, so leaving immortal unticked makes the
		// target mortal.
		go.immortal = action.immortal;

		if(action.setValue){
			go.SetHealth(action.value, false);
		}


	}
}
