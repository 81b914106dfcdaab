/*
 * Moves a ranged unit along its wave route, shifted by its per-enemy offset, then on to a free
 * range stand point, called a nest. Waypoints are walked until one flagged rangeBreakHere or the
 * route's end. The master then claims the nearest unoccupied stand point in the team's RoutesNet
 * coverage array and sends its index to other clients by RPC, and they apply it in their own
 * Update. On the master the state leaves through the controller once the nest is reached or
 * continueState expires.
 */
using UnityEngine;

[RequireComponent(typeof(NavMeshAgent))]
class RangeMoveState : AIState
{
	AIController controller = null;
	NavMeshAgent agent;
	Route route;
	Vector3 offset;


	bool continueRoute = false;

	/// <summary>
	/// Kept across Leave and Enter, so re-entering resumes from the same waypoint.
	/// </summary>
	protected int currentWp = 0;
	
	Waypoint nest = null;
	int nestIndex = -1;
	public float stoppingDistance = 1;


	public int onLeaveAvoidancePriority = 50;
	public int onEnterAvoidancePriority = 50;

	/// <summary>
	/// Stays -1 until RangeMoveState_ChangeNest delivers the master's chosen stand point.
	/// </summary>
	protected int syncNestWp = -1;


	public override void Init()
	{
		Wave.Enemy my = WaveController.FindEnemy(gameObject);
		route = my.route;
		offset = my.offset;
		agent = GetComponent<NavMeshAgent>();

		continueRoute = false;
	}

	public override bool Enter(AIController ctrl)
	{
		controller = ctrl;
		lastTimeEntered = Time.time;

		if(nest == null)
		{
			agent.stoppingDistance = stoppingDistance;
			agent.SetDestination(route.Get(currentWp).transform.position + offset);
			agent.Resume();
		}
		else
		{
			agent.stoppingDistance = stoppingDistance;
			agent.SetDestination(nest.transform.position);
			agent.Resume();			

			// With a nest already reached, entry is refused and the agent stays stopped.
			if(agent.remainingDistance <= agent.stoppingDistance)
			{
				agent.Stop();
				return false;
			}
		}

		enabled = true;			
		continueRoute = true;
		entered = true;

		agent.avoidancePriority = onEnterAvoidancePriority;

		return true;
	}

	public override void Leave()
	{
		controller = null;
		lastTimeLeft = Time.time;
		agent.Stop();

		enabled = false;
		entered = false;

		agent.avoidancePriority = onLeaveAvoidancePriority;
	}

	public override bool IsLocked()
	{
		return false;
	}

	public override bool CanEnter()
	{
		if (vetoState >= 0 && Time.time - lastTimeLeft < vetoState)
			return false;
		return true;
	}

	public override void GotDamageFrom(GameObject go)
	{
	}

	/// <summary>
	/// Returns null without advancing when the current waypoint is missing or is a range break. At
	/// the route's end the index is stepped back: with 3 waypoints and currentWp 2, it becomes 3,
	/// Get returns null, and it returns to 2.
	/// </summary>
	Waypoint PickNext()
	{
		Waypoint wp = route.Get(currentWp);
		if (wp == null)
			return null;
		if (wp.rangeBreakHere)
			return null;
		currentWp += 1;
		Waypoint next = route.Get(currentWp);
		if (next == null)
			currentWp -= 1;
		return next;
	}

	public override void Synch()
	{
	}


	void Update()
	{
		if (!entered)
			return;


		if (PhotonNetwork.isMasterClient && continueState >= 0 && Time.time - lastTimeEntered > continueState)
		{
			controller.OnLeave(this);
			Leave();
			return;
		}

		bool leave = false;

		// The route is followed only while no nest is known, either locally or through the RPC.
		if (nest == null && syncNestWp == -1)
		{
			bool checkAndMove = true;
			if (checkAndMove && HasReached())
			{
				Waypoint wp = PickNext();
				if (wp == null)
				{
					agent.Stop();
					leave = true;
				}
				else
				{
					agent.SetDestination((route.Get(currentWp).transform.position + offset));
					agent.Resume();
				}
			}
		}
		else if(nest == null)
		{
			// Client side: applies the synced index and marks the coverage slot locally so this
			// stand point also counts as taken here.
			var from = GetComponent<AIEnemy>().teamId;
			nest = RoutesNet.This.RangeStandPoints(from)[syncNestWp];
			nestIndex = syncNestWp;
			RoutesNet.This.RangeStandPointsCoverage(from)[syncNestWp] = gameObject;

			agent.SetDestination(nest.transform.position);
			agent.Resume();
		}

		if (PhotonNetwork.isMasterClient)
		{
			var from = GetComponent<AIEnemy>().teamId;

			//take the nearest free stand point (nest)
			if (nest == null && leave)
			{
				// Nearest free stand point wins; if all are taken, currIndex stays -1 and the unit
				// remains stopped at the route's end.
				float currDistance = float.MaxValue;
				int currIndex = -1;
				for (int i = 0; i < RoutesNet.This.RangeStandPoints(from).Length; i++)
				{
					float distance = Vector3.Distance(RoutesNet.This.RangeStandPoints(from)[i].transform.position, transform.position);
					if (distance < currDistance && RoutesNet.This.RangeStandPointsCoverage(from)[i] == null)
					{
						currDistance = distance;
						currIndex = i;
					}
				}
				if(currIndex >= 0)
				{
					nest = RoutesNet.This.RangeStandPoints(from)[currIndex];
					nestIndex = currIndex;
					RoutesNet.This.RangeStandPointsCoverage(from)[currIndex] = gameObject;

					agent.SetDestination(nest.transform.position);
					agent.Resume();
					photonView.RPC("RangeMoveState_ChangeNest", PhotonTargets.Others, nestIndex);
				}
			}

			if (nest != null)
			{
				// Reaching the nest ends the state; clients wait for the master to leave.
				if (agent.remainingDistance <= agent.stoppingDistance)
				{
					controller.OnLeave(this);
					Leave();
					return;
				}
			}
		}
	}

	[PunRPC] void RangeMoveState_ChangeNest(int index)
	{
		syncNestWp = index;
	}

	private bool HasReached()
	{
		// While a path is still being computed, remainingDistance does not yet describe the new
		// destination.
		if (agent.pathPending)
			return false;

		if (agent.remainingDistance <= agent.stoppingDistance)
		{
			return true;
		}
		return false;
	}
}
