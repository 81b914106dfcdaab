/*
 * Tutorial step that moves each listed object, given directly or by name, either to a target
 * transform's position or to a fixed position.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialAction_MoveObject : TutorialAction {
	
	[System.Serializable]
	public struct MoveAction{
		public GameObject obj;
		public string objName;
		public Transform moveTo;
		public Vector3 moveToPos;
	}

	public List<MoveAction> objectsForMove = new List<MoveAction>();

	public override void StartAction () {
		foreach (var item in objectsForMove) {
			// Each move runs in its own try block, so an entry whose object can't be found is
			// logged and the remaining entries still move.
			try{

				// A moveTo transform takes precedence over moveToPos, and a direct obj takes
				// precedence over the name lookup.
				var position = item.moveTo != null ? item.moveTo.position : item.moveToPos;
				var objToMove = item.obj != null ? item.obj : FindObject(item.objName);
				objToMove.transform.position = position;
			}catch(System.Exception ex){
				Debug.LogError(ex);
			}

		}
	}

	private GameObject FindObject(string objName){
		GameObject go = null;
		go = GameObject.Find(objName);

		if(go == null){
			Debug.LogError("can't find Object for move: " + objName);
		}

		return go;
	}

}
