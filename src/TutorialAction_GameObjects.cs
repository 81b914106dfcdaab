/*
 * Tutorial step that activates or deactivates objects given directly or by name. Objects found by
 * name are cached, because GameObject.Find only returns active objects, so an object that a later
 * step must re-enable stays reachable after it is hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialAction_GameObjects : TutorialAction {

	[System.Serializable]
	public struct GameObjectActions{
		public GameObject targetGameObject;
		public string gameObjectName;
		public bool activate;
		public bool deactivate;
	}

	public GameObjectActions[] objects;

	/// <summary>
	/// Static, so it is shared by every instance and persists across scenes; destroyed entries are
	/// skipped by the null check in FindInSaved.
	/// </summary>
	public static List<GameObject> savedObjects = new List<GameObject>();

	public override void StartAction () {
		foreach (var item in objects) {
			ActivateGameObject(item);	
		}
	}

	public void ActivateGameObject(GameObjectActions action){
		GameObject go = action.targetGameObject;
		// Lookup order is the direct reference, then the cache, then GameObject.Find, and each
		// newly found object is added to the cache.
		if(go == null){
			go = FindInSaved(action.gameObjectName);
			if(go == null && !string.IsNullOrEmpty(action.gameObjectName)){
				go = GameObject.Find(action.gameObjectName);
				if(go == null){
					Debug.LogError("can't find object: " + action.gameObjectName);
					return;
				}else{
					savedObjects.Add(go);
				}
			}
		}

		// Activate wins when both flags are ticked.
		if(action.activate){
			go.SetActive(true);
		}else if(action.deactivate){
			go.SetActive(false);
		}
	}


	private GameObject FindInSaved(string goName){
		foreach (var item in savedObjects) {
			if(item != null && item.name == goName) return item;
		}

		return null;
	}
}
