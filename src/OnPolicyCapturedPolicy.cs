/*
 * Base hook with empty virtual handlers that CapturePoint calls on a team's action object when
 * that team captures or loses a point.
 */
using UnityEngine;

public class OnPolicyCapturedPolicy : MonoBehaviour {

	public virtual void	OnPointCaptured(int team)
	{
	}

	public virtual void OnPointLost(int team)
	{
	}

}
