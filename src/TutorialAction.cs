/*
 * Base for tutorial steps; subclasses override StartAction, which does nothing by default.
 */
using UnityEngine;

public abstract class TutorialAction : MonoBehaviour {

	public virtual void StartAction () {
	}
}
