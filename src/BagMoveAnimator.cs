/*
 * Makes a detached object trail a target bone like a dragged bag. It is unparented at start,
 * pulled back to within maxDistance of the bone each frame, and turned to face the bone. When the
 * owner dies it is reparented to the bone, stops following and loses its shadow object, or it is
 * destroyed outright if there is no bone. Fog-of-war visibility switches its child projectors on
 * and off.
 */
using UnityEngine;
using System;


public class BagMoveAnimator : MonoBehaviour, IInvisible
{
	public float maxDistance;
	public GameObject targetBone;
	public Health ownerHealth;
	public GameObject shadowObject;
	
	bool _disabled;
	
	int _invisibleCounter = 0;
	
	bool _fogOfWarInvisible = false;
	
	// Use this for initialization
	void Start () 
	{
		// Unparenting lets it lag behind the owner instead of moving rigidly with it.
		transform.SetParent(null);
        ownerHealth.onDeathDelegat += OnDeath;
	}

    void OnDeath(GameObject killer, GameObject self, bool isSynchDeath = false )
    {
        if (targetBone != null)
        {
            transform.SetParent(targetBone.transform);
            _disabled = true;
            NavMeshAgent agentForDestroy = GetComponent<NavMeshAgent>();
            if (agentForDestroy != null)
            {
                agentForDestroy.enabled = false;
            }

            Destroy(shadowObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
	
	// Update is called once per frame
	void Update () 
	{
		if(_disabled) return;
		Vector3 direction = targetBone.transform.position - transform.position;
        if (direction.magnitude > maxDistance) {
			direction.Normalize();
			direction = direction * maxDistance;
			// Example: with the bone at the origin, the bag 5 units away and maxDistance 2, the
			// bag moves to 2 units from the bone on the same line; a bag that is closer is not
			// moved.
			transform.position = targetBone.transform.position - direction;
		}
		transform.LookAt(targetBone.transform.position);
	}

    public void MakeInvisible(bool invisible, bool ignoreCounter = false)
    {
    }


    public bool isInvisible
    {
        get
        {
            return false;
        }
    }


    public void MakeFogOfWarInvisible(bool invisible)
    {
        _fogOfWarInvisible = invisible;
        UpdateVisibility();
    }


    public bool isFogOfWarInvisible
    {
        get
        {
            return _fogOfWarInvisible;
        }
    }


    void UpdateVisibility()
    {
        if (isFogOfWarInvisible)
        {
            Projector[] r = GetComponentsInChildren<Projector>();
            foreach (Projector mr in r)
            {
                mr.enabled = false;
            }
        }
        else
        {
            Projector[] r = GetComponentsInChildren<Projector>();
            foreach (Projector mr in r)
            {
                mr.enabled = true;
            }
        }
    }

}
