/*
 * Makes the enemy follow its owning player, and falls back to MoveState's route movement in boss
 * mode or when no player is found. Init saves the configured priority, so UpdateFarPriority can
 * switch between it and farPriority and add a speed multiplier while the enemy is far away. Update
 * sends the agent to the team respawn position while the player respawns. Otherwise it re-paths to
 * the player when the player has moved or the path is incomplete. FindPlayer also serves
 * AttackPlayerTargetState as its fallback lookup.
 */
using UnityEngine;

public class MoveNearPlayerState : MoveState
{
    public bool bossMode = false; // боссбои и главбоссбои значат что этот стейт часть стейтмашины сделанной на основе патруль-стейта и он не может сам связаться с игроком

    GameObject myPlayerObj;
    Player myPlayer;
    Vector3 playerPosition;

    public float farDistance = 15.0f;
    /// <summary>
    /// Far mode starts beyond farDistance and ends only inside farDistance times this scale; with
    /// 15 and 0.5 it starts past 15 and ends under 7.5.
    /// </summary>
    public float farInerDistanceScale = 0.5f;
    public int farPriority = 10;
    /// <summary>
    /// Passed to the speed modifier as an integer percent, so 2.0 becomes 200.
    /// </summary>
    public float farSpeedMultiplayer = 2.0f;

    protected int _basicPriority;
    protected bool _farMode = false;

    protected BehaviourCtrl bhCtrl;

	public override void Init()
	{
		// See: MoveNearPlayerState.UpdateFarPriority();
		_basicPriority = priority;
		bhCtrl = GetComponent<BehaviourCtrl>();
        base.Init();
        InitPlayer();
    }

    protected void InitPlayer()
    {
        if(bossMode == true) return;
		if(myPlayerObj == null)
		{
			int teamId = Health.FindHealth(gameObject).teamId;
			
			myPlayer = Player.GetPlayer(thisEnemy.playerId);
			if(myPlayer != null)
			{
                myPlayerObj = myPlayer.gameObject;
			}
			if(myPlayerObj == null)
			{
				UnityEngine.Debug.LogError("not found");
				myPlayerObj = FindPlayerGameObject(teamId, transform);
				if(myPlayerObj != null)
				{
					myPlayer = myPlayerObj.GetComponent<Player>();
				}
			}
		}
	}

    public override bool Enter(AIController ctrl)
    {
        // The route setup in MoveState.Enter runs first, and its result is ignored.
        base.Enter(ctrl);
        if(bossMode == true)
        {
            // In boss mode the route's destination object stands in for the player.
            myPlayerObj = route.GetDestination().gameObject;
            return true;
        }
        InitPlayer();
        if(myPlayerObj == null)
        {
            return false;
        }
        // Starting from the enemy's own position makes Update re-path at once if the player is
        // more than half stoppingDistance away.
        playerPosition = transform.position;
        return true;
    }

	/// Изменение приоритетов ИИ.
	/// Позволят заворачивать ИИ если он ушел слишком далеко,
	/// либо возвращать в "колею", если игровая ситуация вынудила
	/// перейти в другой приоритет.
	public bool UpdateFarPriority()
	{	
		/// 1. Предварительная проверка на существование.
		if(myPlayerObj == null)
			return false;

		/// 2. Проверка ИИ на "удаленность"
		/// Определяем находится ли ИИ далеко или нет, если нет, то корректируем приоритеты
		if(Vector3.Distance(myPlayerObj.transform.position, transform.position) < farDistance &&
		   (!_farMode || (Vector3.Distance(myPlayerObj.transform.position, transform.position) < farDistance * farInerDistanceScale)) &&
		   (bossMode || !myPlayer.IsRespawning() || (Vector3.Distance(GameManager.GetRespawnPosition(health.teamId), transform.position) < farDistance)))
		{
			/// Вернули ИИ в приоритет нормалных агентов
			if(_farMode == false)
				return false;

			_farMode = false;
			priority = _basicPriority;
			if(bhCtrl != null)
			{
				// The same integer value and mode used when adding is needed so the matching
				// modifier is removed.
				bhCtrl.RemoveSpeedModifer((int)(farSpeedMultiplayer * 100), SpeedModiferMode.Multiply);
			}
			return true;		
		}
		
		///
		/// 3. Если мы здесь, то это значит, что ИИ оказался "далеко", увеличиваем его приоритет
		///
		if(_farMode == true)
			return false;

		_farMode = true;
		priority = farPriority;
		if(bhCtrl != null)
		{
			// Added only on the switch into far mode, so repeated calls do not stack modifiers.
			bhCtrl.AddSpeedModifer((int)(farSpeedMultiplayer * 100), SpeedModiferMode.Multiply);
		}
		return true;
	}

    public override void Update()
    {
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
        
        // With no player or in boss mode, the plain route-following Update is used.
        if(myPlayerObj == null || bossMode == true)
        {
            base.Update();
            return;
        }
        
        // While respawning, the destination is reset only when it differs, to avoid restarting the
        // path every frame.
        if(bossMode == false && myPlayer.IsRespawning())
        {
            playerPosition = GameManager.GetRespawnPosition(health.teamId);
            if(agent.destination != playerPosition)
			{
				agent.SetDestination(playerPosition);
				agent.Resume();	
			}
        }
        else if(Vector3.Distance(playerPosition, myPlayerObj.transform.position) > stoppingDistance / 2.0f ||
            MathFS.Distance2D(transform.position, myPlayerObj.transform.position) > agent.stoppingDistance * 2 &&
            !agent.pathPending && agent.pathStatus != NavMeshPathStatus.PathComplete)
        {
            // Because && binds tighter than ||, this runs when the player moved more than half
            // stoppingDistance, or when it is more than twice the agent's stopping distance away
            // and a finished path did not complete.
            playerPosition = myPlayerObj.transform.position;
            agent.SetDestination(playerPosition);
            agent.Resume();
        }    
    }



	/// <summary>
	/// Returns the nearest player of the team by 3D distance, or null when none matches.
	/// </summary>
	public static Player FindPlayer(int team, Transform transform)
	{
		float nearest = float.MaxValue;
		Player player = null;

		foreach(GameObject p in Player.allPlayers)
		{
			Player pl = p.GetComponentInChildren<Player>();
			if(pl != null && pl.teamID == team)
			{
				float d = Vector3.Distance(transform.position, p.transform.position);
				if(d < nearest)
				{
					nearest = d;
					player = pl;
				}
			}
		}    
		return player;
	}

	public static GameObject FindPlayerGameObject(int team, Transform transform)
	{
		Player pl = FindPlayer(team, transform);
		if(pl != null)
		{
			return pl.gameObject;
		}
		return null;
	}
}
