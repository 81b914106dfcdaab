/*
 * Tutorial step that toggles which camera modes are available, moves the camera to a point and can
 * lift or restore the camera constraint.
 */
using UnityEngine;

public class TutorialAction_Camera : TutorialAction {
	public bool enablePlayerMode;
	public bool disablePlayerMode;
	public bool enableTacticMode;
	public bool disableTacticMode;
	public bool lookAt;
	public bool instantLookAt;
	public Transform lookAtPoint;
	public Vector3 lookAtPos;
	public bool removeConstaint;
	public bool restoreConstaint;

	public override void StartAction () {
		// For each mode, enable wins over disable when both are ticked.
		if(enablePlayerMode){
			CameraManager.playerModeAvailable = true;
		}else if (disablePlayerMode) {
			CameraManager.playerModeAvailable = false;
		}

		if(enableTacticMode){
			CameraManager.tacticModeAvailable = true;
		}else if (disableTacticMode) {
			CameraManager.tacticModeAvailable = false;
		}

		if(lookAt){
			if(instantLookAt){
				// An assigned lookAtPoint takes precedence over lookAtPos; instantLookAt teleports
				// the camera instead of calling LookAtWorldPos.
				CameraManager.TeleportTo(lookAtPoint != null ? lookAtPoint.position : lookAtPos);
			}else{
				CameraManager.LookAtWorldPos(lookAtPoint != null ? lookAtPoint.position : lookAtPos);
			}
		}

		if(removeConstaint){
			// Only the first non-null constraint is saved. A second removal therefore finds the
			// saved value already set and keeps it, rather than overwriting it with the null the
			// first removal left behind.
			if(_savedConstrain == null){
				_savedConstrain = CameraManager.This.constaint;
			}

			CameraManager.This.constaint = null;
		}

		// Restores only when the camera has no constraint, so one set elsewhere is not replaced.
		// The saved value lives on this component, so only the same component that removed the
		// constraint can restore it.
		if(restoreConstaint){
			if(CameraManager.This.constaint == null){
				CameraManager.This.constaint = _savedConstrain;
			}
		}
	}

	private GameObject _savedConstrain;

}
