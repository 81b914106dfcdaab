/*
 * Makes this object the tutorial arrow's target while enabled; disabling clears the target only if
 * it is still this object.
 */
using UnityEngine;

public class NGUIArrowAnchor : MonoBehaviour {

	void OnEnable(){
		NGUITutorialCtrl.arrowTargetPos = transform;
	}

	void OnDisable(){
		if(NGUITutorialCtrl.arrowTargetPos == transform) NGUITutorialCtrl.arrowTargetPos = null;
	}

}
