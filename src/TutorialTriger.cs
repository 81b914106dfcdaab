/*
 * Turns collider contacts and on-screen visibility into named tutorial events. Trigger enter and
 * exit set the event true or false and run the enter or leave action lists. This happens when the
 * other collider is an accepted player, a Wolf-tagged object or a Tower-tagged object. With the
 * camera check on, Update sets the event every frame from this object's distance to the screen
 * centre.
 */
using UnityEngine;

public class TutorialTriger : MonoBehaviour {
	public string eventName;
    public bool detectPlayer = true;
    public string detectOnlyPlayerName;
    public bool detectOnlyLocalPlayer;
    public bool detectMonsters;
    public bool detectTowers;
	public bool detectCamera;
	/// <summary>
	/// Distance limit from the screen centre, in viewport units where the screen spans 0 to 1 on
	/// each axis.
	/// </summary>
	public float maxCameraRelativeDist = 0.2f;

	public TutorialAction[] actionsOnEnter;
	public TutorialAction[] actionsOnLeave;
	
	public bool reactOnEnter = true;
	public bool reactOnLeave = true;

    void Update()
    {
		if(this.detectCamera) {
			Vector3 cameraViewPos = Camera.main.WorldToViewportPoint(this.transform.position);
			// Centring the viewport point and dropping depth gives a 2D distance from the screen
			// centre. For example, viewport (0.6, 0.6) becomes (0.1, 0.1), with magnitude about
			// 0.14, which is inside the default 0.2.
			cameraViewPos.x -= 0.5f;
			cameraViewPos.y -= 0.5f;
			cameraViewPos.z = 0f;
			
			if(cameraViewPos.magnitude > this.maxCameraRelativeDist) {
				if(this.reactOnLeave) {
					TutorialEventsCtrl.SetEvent(this.eventName, false);
				}
			} else {
				if(this.reactOnEnter) {
					TutorialEventsCtrl.SetEvent(this.eventName, true);
				}
			}
		}
    }
	
	void OnTriggerEnter(Collider other) {
		if(!this.reactOnEnter) {
			return;
		}

        if (this.IsPlayer(other.gameObject))
        {
            TutorialEventsCtrl.SetEvent(this.eventName, true);
			this.OnActions(true);
		}

        if (this.detectMonsters && other.gameObject.tag == "Wolf")
        {
            TutorialEventsCtrl.SetEvent(this.eventName, true);
			this.OnActions(true);
		}

        if (this.detectTowers && other.gameObject.tag == "Tower")
        {
            TutorialEventsCtrl.SetEvent(this.eventName, true);
			this.OnActions(true);
		}
	}
	
	void OnTriggerExit(Collider other) {
		if(!this.reactOnLeave) {
			return;
		}

        if (this.IsPlayer(other.gameObject))
        {
            TutorialEventsCtrl.SetEvent(this.eventName, false);
			this.OnActions(false);
		}

        if (this.detectMonsters && other.gameObject.tag == "Wolf")
        {
            TutorialEventsCtrl.SetEvent(this.eventName, false);
			this.OnActions(false);
		}

        if (this.detectTowers && other.gameObject.tag == "Tower")
        {
            TutorialEventsCtrl.SetEvent(this.eventName, false);
			this.OnActions(false);
		}
	}

    /// <summary>
    /// When a player name is set, it alone decides the result, so detectOnlyLocalPlayer is not
    /// checked in that case.
    /// </summary>
    private bool IsPlayer(GameObject obj)
    {
        if (!this.detectPlayer || obj.tag != "Player")
        {
            return false;
        }

        if (!string.IsNullOrEmpty(this.detectOnlyPlayerName))
        {
            return obj.GetComponent<Player>().name == this.detectOnlyPlayerName;
        }

        if (this.detectOnlyLocalPlayer && !Player.IsLocalPlayer(obj))
        {
            return false;
        }

        return true;
    }
	
	/// <summary>
	/// Null arrays are skipped, and actions run in array order.
	/// </summary>
	void OnActions(bool value) {
		if(value) {
			if(this.actionsOnEnter != null) {
				foreach(TutorialAction action in this.actionsOnEnter) {
					action.StartAction();
				}
			}
		} else {
			if(this.actionsOnLeave != null) {
				foreach(TutorialAction action in this.actionsOnLeave) {
					action.StartAction();
				}
			}
		}
	}
}
