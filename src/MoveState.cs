using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Follows the enemy's route waypoint by waypoint, with an idle priority that drops back to the
/// default for timeForIdle seconds after damage.
/// </summary>
public class MoveState : AIState
{
	public int idlePriority = 10;
	public bool idleMode = false;
	public float timeForIdle = 5.0f;
	
	public bool flying = false;
	public float stoppingDistance = 1.0f;
	public int loopWpIndex = -1;
	
	public bool debugDrawPath = false;

	public int onLeaveAvoidancePriority = 50;
	public int onEnterAvoidancePriority = 50;
	
	protected NavMeshAgent agent;
	protected Route route;
	protected Health health;
	protected AIController controller;

	protected int currentWp = -1;
	protected int lastReachedWayPoint = -1;

	Vector3 offset;
	bool continueRoute = false;

	float height = 0.0f;

	private int defaultPriority = 0;
	private float startIdleTime = -1.0f;

	public static bool HasReached(NavMeshAgent agent)
	{
		if(!agent.enabled) return false;
		
		// Infinity means the remaining distance is not known yet, for example while the path is
		// pending, so that does not count as arrived.
		if(agent.remainingDistance == Mathf.Infinity) return false;		
		return agent.remainingDistance <= agent.stoppingDistance;
    }

	void OnDrawGizmos()
	{
		if(debugDrawPath && agent != null && agent.path != null && agent.path.status != NavMeshPathStatus.PathInvalid )
		{
			Gizmos.color = Color.green;
			for(int i = 1; i < agent.path.corners.Length; i++)
			{
				Gizmos.DrawLine(agent.path.corners[i] + new Vector3(0, 1, 0), agent.path.corners[i-1] + new Vector3(0, 1, 0));
			}
		}
	}

	void OnDamage(GameObject who, float damage, Hashtable custom)
	{		
		priority = defaultPriority;	
		// startIdleTime holds the time when idling may resume, not the time idling started.
		startIdleTime = Time.time + timeForIdle;
	}

    public override void Init()
    {
        Wave.Enemy enemy = WaveController.FindEnemy(gameObject);
		health = Health.FindHealth(gameObject);

		if(idleMode == true)
		{
			defaultPriority = priority;
			health.onDamage += OnDamage;
			priority = idlePriority;
		}

		// WaveController.FindEnemy must return an entry for this object; route and offset come
		// from it.
		route = enemy.route;
		offset = enemy.offset;
		agent = GetComponent<NavMeshAgent>();
		continueRoute = true;
		height = transform.position.y;	
    }

	public override bool Enter(AIController ctrl)
	{
		if(!agent.enabled)
		{
			return false;
		}
		controller = ctrl;
		lastTimeEntered = Time.time;
		if(continueRoute == true)
		{
			//как обычно продолжаем с того места, где остановилися
			if(currentWp < lastReachedWayPoint)
			{
				currentWp = lastReachedWayPoint;
			}
			//Вычисляем путь до конечной точки по навигационной сетке от АИ до .. 
			NavMeshPath p = new NavMeshPath();
			agent.CalculatePath(route.GetDestination().transform.position, p);
			// The route search looks along the overall direction of the path to the destination,
			// so a unit pulled aside keeps heading forward instead of back to a closer, earlier
			// point.
			if(p.corners.Length >= 2)
			{
				//определяем направление
				Vector3 dir = (p.corners[p.corners.Length - 1] - p.corners[0]);
				dir.Normalize();
                //До тех пор, пока не найдем первую же точку маршрута в данном направлении, начиная с последней достигнутой....
				if(route.FindClosestInDir(transform.position, ref currentWp, dir) == null)
				{
                    //если не получилось, то обычный поиск
					route.FindClosest(transform.position, ref currentWp);
				}				
			}
			else
			{
                //обычный поиск
				route.FindClosest(transform.position, ref currentWp);
			}
		}
		else
		{
			//если почему-то решили, что нужно начать с самого начала маршрута
			currentWp = 0;
			lastReachedWayPoint = 0;
		}
		GoTo(currentWp);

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
		if(agent.enabled)
		{
			agent.Stop();
		}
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
		if(!agent.enabled)
		{
			return false;
		}
		if(vetoState >= 0.0f && Time.time - lastTimeLeft < vetoState)
		{
			return false;
		}
		return true;
    }
	public override void GotDamageFrom(GameObject go)
	{
	}

	Waypoint PickNext()
	{
		Waypoint w = route.Get(currentWp);
		if(w == null)
		{
			return null;
		}
		currentWp ++;
		Waypoint next = route.Get(currentWp);
		return next;
	}

	public virtual void Update()
	{
		if(idleMode == true && Time.time >= startIdleTime)
		{
			priority = idlePriority;
		}

		if(!entered)
		{
			return;
		}
		if(PhotonNetwork.isMasterClient && continueState >= 0.0f && Time.time - lastTimeEntered > continueState)
		{
			controller.OnLeave(this);
			Leave();
			return;
		}

		if(HasReached(agent)== true)
		{
			Waypoint w = route.Get(currentWp);
			if(w != null)
			{		
				float d = MathFS.Distance2D(transform.position, w.transform.position + offset);
				//если (мы не можем добраться до нужной точки маршрута) или (мы еще не достигли цели, но не двигаемся - скорость нуль) и 
				//при этом до точки осталось менее двойной остановочной дистанции
				if(d < stoppingDistance || 
					((agent.velocity.magnitude == 0.0f) &&  (d < stoppingDistance * 2)))
				{
					//если дошли до точки, то обновляем наибольшую из достигнутых дистанций
					lastReachedWayPoint = currentWp;
					//если это не финиш
					if(w != route.GetDestination())
					{
						//то выбираем следующую точку
						w = PickNext();
						//если не кончились точки маршрута - начинаем следующую итерацию
						if(w != null)
						{
							GoTo(currentWp);
							return;
						}
						//если у нас есть зацикленный маршрут
						if(loopWpIndex >= 0)
						{
							//заставляем нас по нему группироваться
							currentWp = loopWpIndex;		
						}
					}
					else //если финиш
					{
						//и у нас есть зацикленный маршрут
						if(loopWpIndex >= 0)
						{				
							//заставляем нас по нему группироваться
							currentWp = loopWpIndex;		
						}	
						// в противном случае ничего не делаем
					}
				}
				else //если до заветной точки маршрута еще далеко и не достигнут стоппинг дистанции
				{
					if(!agent.pathPending) //и если мы не ждем построение пути
					{
						//то отправляем
						GoTo(currentWp);	
					}
				}
			}
			else //если что-то пошло не так, то ругаемся
			{
				Debug.LogError(name + " - Oyyyy currentWp its null!!!");
			}
		}
	}

	public override void Synch()
	{
	}


	private void GoTo(int wpIndex)
	{
		Vector3 point = route.Get(wpIndex).transform.position + offset;
		point.y += height;
		// The last waypoint gets a zero stopping distance and no offset, so every unit goes to the
		// exact destination.
		if(route.GetWaypointsCount() - 1  <= wpIndex)
		{
			agent.stoppingDistance = 0.0f;
			point -= offset;
		}
		else
		{
			agent.stoppingDistance = stoppingDistance;
		}     
		agent.SetDestination(point);
		agent.Resume();
	}
}
