#define ENABLE_PLAYER
#if ENABLE_PLAYER

using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public class Player : Photon.MonoBehaviour, IInvisible
{
    public static List<GameObject> remotePlayers = new List<GameObject>();
    public static List<GameObject> allPlayers = new List<GameObject>();
    public static Player localPlayer = null;

    public bool remotePlayer = false;
    public GameObject remotePlayerPrefab;
    //если установить эту галку, то для каждого клиента камера будет мирована относительно позиции базы игрока
    public bool rotateCameraByTeam = false;

    float respawnStartingTime = 0;
    public AudioClip[] respawnSounds;

    public Vector2 addRespByTime;
    public Vector2 addRespByTime_time;

    public Vector2 addRespByLastDeath;
    public Vector2 addRespByLastDeath_time;

    public float addRespByVictoryPoint;
    public Vector2 addRespByVictoryPointsMinMax;

    [System.Serializable]
    public class AutoAimingGroup
    {
        public GroupCtrl.Group group;
        public float priorityMyltiply = 1.0f;
    }
    public AutoAimingGroup[] autoAimingGroups;

    private GameObject autoAimingCurentTarget = null;

    public GameObject curentTarget
    {
        get
        {
            return autoAimingCurentTarget;
        }
    }

    #region Diactivation
    [HideInInspector]
    public bool win = false; // for respawn

    [HideInInspector]
    private bool _disabled = false;
    public bool disabled
    {
        set
        {
            if (_disabled == value)
                return;
            _disabled = value;
            if (_disabled)
                OnDisable();
            else
                OnEnable();
        }

        get
        {
            return _disabled;
        }
    }
    #endregion

    public GameObject playerAIPrefab;
    #region Leveling/rage
    public LevelingFloat maxRage = new LevelingFloat(50);
    float currentRage = 0; //never Serialised

    //время в секундах, спустя которое будет включен штраф за не выполнение условия для поднятия ярости
    public float ragePenaltyTime = 2.0f;
    public float CurrentRage()
    {
        return currentRage;
    }

    //процент "заполнености ярости" локального игрока
    public static float ragePercent
    {
        get
        {
            return localPlayer.currentRage / localPlayer.maxRage;
        }
    }
    public float rage
    {
        get
        {
            return currentRage;
        }
        set
        {
            currentRage = Mathf.Clamp(value, 0, maxRage);
            lastRangeChange = Time.time;
        }
    }
    //штраф будет вычтен из текущей ярости, если в течении промежутка времени установленного в ragePenaltyTime
    //ярость не изменялась
    public float ragePenaltyPerSecond = 2.0f;
    float lastRangeChange = 0;
    #endregion

    #region Interface bindings
    [HideInInspector]
    public bool aiming = false;
    protected float lastRespawnTime = 0;
    #endregion
    #region Fields
    #region Startup fields
    [HideInInspector]
    public int playerId;
    #endregion
    #region Respawn
    [HideInInspector]
    public float currRespawnTime = -1;
    #endregion
    #region Hit receiver
    [HideInInspector]
    public UnitBase unit;
    protected CapsuleCollider myCollider;
    #endregion
    #region Movement
    bool inited = false;

    protected PlayerInputController inputCtrl;

    protected PlayerMovementController moveCtrl;
    #endregion
    #region Firing
    private FireCtrlBase fireCtrl;
    private PlayerGunController gunCtrl;
    private float _damageMultiplier = 1.0f;
    public float damageMultiplier
    {
        set
        {
            _damageMultiplier = value;
            if (fireCtrl != null)
                fireCtrl.damageMultiplier = _damageMultiplier;
        }
        get
        {
            return _damageMultiplier;
        }
    }
    //магнетит: для того, чтобы игрок имел автонаведение во время простоя, должно пройти это кол-во секунд
    public bool enableAutoFiring = true;
    public float autoFireDelay = 2.0f;
    //кулдаун между последним выстрелом игрока и временем, когда в его сторону будет определяться цель
    private float idleStartedAt = -1;
    private float _lastFireTime = -1;
    public float clingTime = 0.3f;
    //магнетит: дальность для поиска автонаведения
    public float autoAimingSector = 45.0f;
    public float autoAimingDistance = 20.0f;
    public float autoAimingAngleWeight = 0.5f;
    public float autoAimingDistWeight = 0.5f;
    public float autoAimingPriorityDifferent = 0.025f;

    private float autoAimingCurentTargetPriority = float.MinValue;
    #endregion
    //время респавна
    public float respawnTime = 5.0f;

    #endregion

    public int teamID = -1;
    public Health health
    {
        get
        {
            return unit.health;
        }
    }
    public FireCtrlBase fireController
    {
        set
        {
            if (fireCtrl != null && fireCtrl.IsFiring())
            {
                fireCtrl.OnTouchEnd();
            }

            fireCtrl = value;
            fireCtrl.owner = gameObject;
            fireCtrl.damageMultiplier = _damageMultiplier;
            fireCtrl.Init();

            if (!remotePlayer && SettingsCtrl.showWeaponRange && GameState.AnyIngameState())
                fireCtrl.showRange = true;

            // HERE WE FORBID FIRE CONTROLLER TO CHECK MAGAZINE PARAMETER FOR REMOTE PLAYERS. 
            // IF BUG WILL HAPPEN - LOOK FOR USAGES OF THIS PROPERTY IN ALL PROJECT
            if (remotePlayer && !unit.IsLocalPlayer)
                fireCtrl.UnlimitedMagazine = true;
            else
                fireCtrl.UnlimitedMagazine = false;

            autoAimingDistance = fireCtrl.shootingDistance * fireCtrl.autoAimingFactor;
        }
        get
        {
            return fireCtrl;
        }

    }

    public PlayerGunController gunController
    {
        get
        {
            return gunCtrl;
        }
    }
    public PlayerMovementController moveController
    {
        get
        {
            return moveCtrl;
        }
    }
    public PlayerInputController inputController
    {
        get
        {
            return inputCtrl;
        }
    }
    public float walkingSpeed
    {
        get
        {
            return moveCtrl.walkingSpeed;
        }
    }

    public static bool IsPlayer(GameObject go)
    {
        if (go == null)
            return false;
        return go.GetComponent<Player>() != null;
    }

    public static bool IsLocalPlayer(GameObject go)
    {
        return localPlayer.gameObject == go;
    }

    static public bool isMasterPlayer
    {
        get
        {
            return PhotonNetwork.isMasterClient;
        }
    }

    /// <summary>
    /// Получить игрока по его ID
    /// </summary>
    public static Player GetPlayer(int id)
    {
        foreach (var iter in allPlayers)
        {
            var px = iter.GetComponent<Player>();
            if (px.playerId == id)
                return px;
        }
        return null;
    }

    protected string _manualName = string.Empty;

    public string name
    {
        get
        {
            if (!string.IsNullOrEmpty (_manualName))
                return _manualName;
            foreach (PhotonPlayer px in PhotonNetwork.playerList)
            {
                if (px.ID == playerId)
                    return px.name;
            }
            return "unknown";
        }
        set
        {
            _manualName = value;
        }
    }

    #region Invisibility
    [HideInInspector]
    public int invisibleAffector;
    int _invisibleCounter = 0;
    bool _fogOfWarInvisible = false;

    public void MakeInvisible(bool invisible, bool ignoreCounter = false)
    {
        if (invisible)
        {
            ++_invisibleCounter;
            UpdateVisibility();
        }
        else
        {
            --_invisibleCounter;
            if (_invisibleCounter <= 0 || ignoreCounter)
            {
                _invisibleCounter = 0;
                UpdateVisibility();
            }
        }
    }

    public bool isInvisible
    {
        get
        {
            return _invisibleCounter > 0;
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

    bool _needUpdateVisibility = false;
    public void UpdateVisibility()
    {
        if (enabled)
            _needUpdateVisibility = true;
        else
            UpdateVisibilityImpl();
    }
    void UpdateVisibilityImpl()
    {
        _needUpdateVisibility = false;
        if (isInvisible || isFogOfWarInvisible)
        {
            Renderer[] renders = GetComponentsInChildren<Renderer>();
            if (teamID != localPlayer.teamID || isFogOfWarInvisible || IsRespawning())
            {
                if (GetComponent<FogOfWarFader>() != null)
                    GetComponent<FogOfWarFader>().fade = true;
                Projector[] projectors = GetComponentsInChildren<Projector>();
                foreach (Projector current in projectors)
                {
                    current.enabled = false;
                }
                ShowMinimapAndHealth(false);
                IInvisibleChild[] invisibles = GetComponentsInChildren<IInvisibleChild>(/*includeDisabled*/ true);
                if (invisibles != null)
                {
                    foreach (IInvisibleChild invisible in invisibles)
                    {
                        invisible.MakeInvisible(true);
                    }
                }
            }
            else
            {
                if (invisibleAffector > 0)
                {
                    if (GetComponent<FogOfWarFader>() != null)
                        GetComponent<FogOfWarFader>().fade = true;
                }
            }


        }
        else
        {
            if (GetComponent<FogOfWarFader>() != null)
                GetComponent<FogOfWarFader>().fade = false;
            Projector[] projectors = GetComponentsInChildren<Projector>();
            foreach (Projector current in projectors)
            {
                current.enabled = true;
            }
            ShowMinimapAndHealth(true);
            IInvisibleChild[] invisibles = GetComponentsInChildren<IInvisibleChild>(/*includeDisabled*/ true);
            if (invisibles != null)
            {
                foreach (IInvisibleChild invisible in invisibles)
                {
                    invisible.MakeInvisible(false);
                }
            }
        }
    }

    void ShowMinimapAndHealth(bool show)
    {
        if (NGUIHealthBarsController.This == null)
            return;
        if (show && IsRespawning())
            return;
        NGUIHealthBox bar = NGUIHealthBarsController.This.FindHealthBar(gameObject);
        if (bar != null)
            bar.gameObject.SetActive(show);
        MinimapObjectShower shower = GetComponentInChildren<MinimapObjectShower>();
        if (shower.sprite != null)
            shower.sprite.gameObject.SetActive(show);
    }

    #endregion

    void OnDestroy()
    {
        allPlayers.Remove(gameObject);
        remotePlayers.Remove(gameObject);
    }

    void OnDisable()
    {
        if (fireCtrl != null && fireCtrl.IsFiring())
        {
            fireCtrl.OnTouchEnd();
        }
        moveCtrl.movementDirection = Vector3.zero;

        moveCtrl.playerDisabled = true;
        if (_needUpdateVisibility)
            UpdateVisibilityImpl();
    }

    void WhenAllInited()
    {
        disabled = false;
    }

    void OnEnable()
    {
        if (inited)
        {
            // This part is disabling menu behavior
            moveCtrl.playerDisabled = false;
            return;
        }
        inited = true;

        if (PhotonNet.This == null)
        {
            PhotonNetwork.offlineMode = true;
        }
        // local player
        if (!remotePlayer)
        {
            teamID = PhotonNet.This != null ? PhotonNet.This.teamID : 0;
            playerId = AllocatePlayerID();
            localPlayer = this;
            allPlayers.Add(gameObject);

            int viewId = AllocateViewID();
            GetComponent<PhotonView>().viewID = viewId;
        }

        unit = UnitBase.Find(gameObject);
        if (!remotePlayer)
        {
            unit.InitLocalPlayer(teamID);
        }

        InitLeveling();

        if (!remotePlayer)
        {
            disabled = !PhotonNet.isPlayingSingle;
        }
    }

    private void InitLeveling()
    {
        maxRage.playerId = playerId;
    }

    void Awake()
    {
        inputCtrl = GetComponent<PlayerInputController>();
        moveCtrl = GetComponent<PlayerMovementController>();
        gunCtrl = GetComponent<PlayerGunController>();
        myCollider = GetComponent<CapsuleCollider>();
    }

    int AllocateViewID()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PlayFabCtrl.PlayFabId))
        {
            int resultId = (int)PhotonNetwork.room.customProperties[PlayFabCtrl.PlayFabId];
            Debug.Log("Restore old player view id: " + resultId);
            return resultId;
        }


        int viewId = PhotonNetwork.AllocateViewID();
        if (PhotonNetwork.room != null)
        {
            Hashtable hashtable = new Hashtable();
            hashtable[PlayFabCtrl.PlayFabId] = viewId;
            PhotonNetwork.room.SetCustomProperties(hashtable);
        }

        Debug.Log("New player view id: " + viewId);
        return viewId;
    }

    public static int AllocatePlayerID()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey("PID" + PlayFabCtrl.PlayFabId))
        {
            int resultId = (int)PhotonNetwork.room.customProperties["PID" + PlayFabCtrl.PlayFabId];
            Debug.Log("Restore old PlayerID: " + resultId);
            return resultId;
        }


        int playerId = PhotonNetwork.offlineMode ? 0 : PhotonNetwork.player.ID;
        if (PhotonNetwork.room != null)
        {
            Hashtable hashtable = new Hashtable();
            hashtable["PID" + PlayFabCtrl.PlayFabId] = playerId;
            PhotonNetwork.room.SetCustomProperties(hashtable);
        }

        Debug.Log("New PlayerID: " + playerId);
        return playerId;
    }

    public void InitAI()
    {
        PlayerAI.InitAI(playerAIPrefab, this);
    }

    void Start()
    {
        lastRangeChange = Time.time;
        if (!remotePlayer || unit.IsLocalPlayer)
        {
            int viewId = GetComponent<PhotonView>().viewID;
            if (!remotePlayer)
            {
                viewId = AllocateViewID();
                GetComponent<PhotonView>().viewID = viewId;
                if (teamID == 1 && rotateCameraByTeam)
                    ChangeCameraRotation();

            }

            if (!PhotonNetwork.offlineMode)
            {
                EventsHistory.RPC("LoadPlayerLeveling", PhotonNet.This.GetComponent<PhotonView>(), playerId, LevelingSystem.GetPlayerLeveling(0));
                EventsHistory.RPC("CreatePlayer", PhotonNet.This.GetComponent<PhotonView>(), gameObject.transform.position, transform.rotation, teamID, viewId, playerId, name);
            }

        }
        ChangeColorByTeam();


        if (remotePlayer)
        {
            if (teamID == localPlayer.teamID)
            {
                //для союзнических объектов другой слой
                gameObject.layer = 10;
            }

            if (myCollider != null)
            {
                GetComponent<NavMeshObstacle>().radius = myCollider.radius + 0.2f;
            }
        }
    }

    void ChangeColorByTeam()
    {
        float hueValue = GetColorShift(teamID, playerId);

        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        if (renderers != null)
        {
            foreach (Renderer r in renderers)
            {
                if (r.GetComponent<ParticleSystem>() != null || r.name == "shadow" || r.sortingLayerName == "FogOfWarMask")
                    continue;

                if (r.material.HasProperty("_HueShift"))
                {
                    r.material.SetFloat("_HueShift", hueValue);
                }

                foreach (Material m in r.materials)
                {
                    if (m.HasProperty("_HueShift"))
                    {
                        m.SetFloat("_HueShift", hueValue);
                    }
                }
            }
        }
    }

    // функция static, чтобы можно было пользоваться ею во время загрузки, когда нет объектов Player
    public static float GetColorShift(int teamId, int playerId)
    {
        float hueValue = 0;


        if (teamId == 0)
        {
            hueValue = 0;

            if (localPlayer != null && teamId == localPlayer.teamID && playerId != localPlayer.playerId)
            {
                hueValue = 0.93f;
            }
        }

        else if (teamId == 1)
        {
            hueValue = 0.48f;

            if (localPlayer != null && teamId == localPlayer.teamID && playerId != localPlayer.playerId)
            {
                hueValue = 0.55f;
            }
        }

        return hueValue;
    }

    void ChangeCameraRotation()
    {
        Camera.main.transform.RotateAround(Camera.main.transform.position - Camera.main.GetComponent<CameraManager>().cameraOffset, Vector3.up, 180);
        GetComponent<PlayerInputController>().updateMovementSpace();
    }

    public static GameObject CreateRemotePlayer(Vector3 pos, Quaternion rot, int teamIndex, int viewId, int playerId, string name = "")
    {
        PhotonView photonView = PhotonView.Find(viewId);
        if (photonView != null)
            return photonView.gameObject; // it can appears if we missed our create event and hosted back
        //Instantiate remote player
        localPlayer.remotePlayerPrefab.GetComponent<Player>().playerId = playerId;
        GameObject instance = Instantiate(localPlayer.remotePlayerPrefab, pos, rot) as GameObject;
        instance.GetComponent<PhotonView>().viewID = viewId;
        instance.GetComponent<Player>().teamID = teamIndex;
        instance.GetComponent<Player>().name = name;
        UnitBase unit = UnitBase.Find(instance.gameObject);
        unit.InitPlayer(teamIndex, playerId);
        remotePlayers.Add(instance);
        allPlayers.Add(instance);
        return instance;
    }

    public void Respawn()
    {
        if (IsRespawning()) // Если игрок уже респавниться, не обрабатывать новый респавн (это может произойти, если в систему приходят 2 респавна подряд)
            return;

        currRespawnTime = respawnTime;

        respawnStartingTime = Time.time;
        if (GameState.activeState != GameState.State.Tutorial)
        {
            float tmp = Mathf.Clamp(TimeCtrl.time, addRespByTime_time.x, addRespByTime_time.y) - addRespByTime_time.x;
            currRespawnTime += Mathf.Lerp(addRespByTime.x, addRespByTime.y, tmp / (addRespByTime_time.y - addRespByTime_time.x));

            tmp = Mathf.Clamp(TimeCtrl.time - lastRespawnTime, addRespByLastDeath_time.x, addRespByLastDeath_time.y) - addRespByLastDeath_time.x;
            currRespawnTime += Mathf.Lerp(addRespByLastDeath.x, addRespByLastDeath.y, tmp / (addRespByLastDeath_time.y - addRespByLastDeath_time.x));

            MonsterKiller myList = MonsterKiller.Find(teamID);
            MonsterKiller enemyList = MonsterKiller.Find(1 - teamID);

            if (myList.VictoryPointsLeft > enemyList.VictoryPointsLeft)
            {
                currRespawnTime += Mathf.Clamp((myList.VictoryPointsLeft - enemyList.VictoryPointsLeft) * addRespByVictoryPoint, addRespByVictoryPointsMinMax.x, addRespByVictoryPointsMinMax.y);
            }
        }

        currentRage = 0;
        GetComponent<PlayerGunController>().ReloadAllGuns();
        GetComponent<AbilityController>().InterruptPrecast();

        if (!remotePlayer)
        {
            RespawnTimeVisualCtrl.InitPlayerRespawn(this);
            TouchCtrl.StartTacticCamera();
        }

        InGameStatisticCtrl.RecordPlayerDeath(this); // record this event for MVP evaluation.

        //Disable physics
        GetComponent<PlayerAnimationBase>().die = true;
        myCollider.enabled = false;
        GetComponent<Rigidbody>().useGravity = false;

        ShowMinimapAndHealth(false);

        if (GetComponent<FogOfWarFader>() != null)
            GetComponent<FogOfWarFader>().showShadow = false;
    }

    public bool IsRespawning()
    {
        return currRespawnTime >= 0;
    }

    bool UpdateRespawn()
    {
        if (IsRespawning())
        {
            currRespawnTime -= Time.deltaTime;

            if (currRespawnTime < 0)
            {
                photonView.RPC("RPCPlayerRespawned", PhotonTargets.Others);
                Vector3 pos = GameManager.GetRespawnPosition(teamID);
                transform.position = pos;
                transform.rotation = Quaternion.identity;
                //Reset settings
                MakeInvisible(false, true);
                unit.RestoreHealth();
                GetComponent<HealthPlayer>().bonusAndMoneyFlag = true; //for playfab/server reasons
                currentRage = 0;
                lastRespawnTime = TimeCtrl.time;
                if (!remotePlayer)
                {
                    TouchCtrl.EndTacticCamera();
                    if (respawnSounds != null && respawnSounds.Length > 0)
                        GuiSoundsController.PlayClip(respawnSounds[Random.Range(0, respawnSounds.Length)], GuiSoundsController.Chanel.Main, false, false);
                }
                //Enable physics
                GetComponent<PlayerAnimationBase>().die = false;
                myCollider.enabled = true;
                GetComponent<Rigidbody>().useGravity = true;

                ResetTarget();

                if (GetComponent<FogOfWarFader>() != null)
                    GetComponent<FogOfWarFader>().showShadow = true;
            }
            else
            {
                if (Time.time - respawnStartingTime > 1.25f)
                    transform.position -= new Vector3(0, 0.012f, 0); // hide player delayed

                if (respawnStartingTime != 0 && Time.time - respawnStartingTime > 4.5f)
                {
                    respawnStartingTime = 0;
                    transform.position = GameManager.GetRespawnPosition(teamID) + new Vector3(0, 100);
                    MakeInvisible(true, true);
                }

                return true;
            }
        }
        return false;
    }

    public void ForceRespawn()
    {
        if (currRespawnTime > 0)
            currRespawnTime = 0;
    }

    [PunRPC]
    void RPCPlayerRespawned()
    {
        if (currRespawnTime > 0)
            currRespawnTime = 0;
    }

    float GetGroupPriorityMultiply(GroupCtrl.Group group)
    {
        foreach (AutoAimingGroup aag in autoAimingGroups)
        {
            if (aag.group == group)
                return aag.priorityMyltiply;
        }
        return 1.0f;
    }

    // cursorTarget - is target that we are aiming with our mouse or finger
    bool AcceptTarget(GameObject go, ref float closestPriority, ref GameObject closest, ref Vector3 closestAutoDir, bool cursorTarget = false)
    {
        if (go == null)
            return false;
        UnitBase goUnit = UnitBase.Find(go);
        if (!goUnit.CanTargetingFrom(unit))
            return false;

        Collider col = go.GetComponentInChildren<Collider>();
        Vector3 targetPoint = col.bounds.center;
        Vector3 myPoint = myCollider.bounds.center;
        Vector3 point = (targetPoint - myPoint);
        point.y = 0;
        point.Normalize();
        float dot = Vector3.Dot(point, inputCtrl != null ? inputCtrl.firingDirection : moveCtrl.facingDirection);
        if (!cursorTarget && Mathf.Acos(dot) >= Mathf.Deg2Rad * autoAimingSector)
        {
            return false;// player's vector and vector to target are too far apart
        }

        float priority = (1.0f - Mathf.Acos(dot) / (Mathf.Deg2Rad * autoAimingSector)) * autoAimingAngleWeight;

        float distance = Vector3.Distance(go.transform.position, transform.position) - goUnit.radius;
        if (!cursorTarget && distance >= autoAimingDistance)
        {
            return false;//too far away
        }
        priority += (1.0f - distance / autoAimingDistance) * autoAimingDistWeight;

        priority *= GetGroupPriorityMultiply(goUnit.health.group);

        if (priority > closestPriority)
        {
            if (autoAimingCurentTarget != null && autoAimingCurentTarget != go)
            {
                if (priority - autoAimingCurentTargetPriority < autoAimingPriorityDifferent)
                    return false;
            }
            if (!fireCtrl.TryToHit(targetPoint, go))
            {
                return false;
            }
            closestPriority = priority;
            closest = go;
            closestAutoDir = fireCtrl.MakeDirTo(targetPoint);
            return true;
        }
        return false;
    }

    void FindTarget(ref float closestPriority, ref GameObject closest, ref Vector3 closestAutoDir, bool isAutoFiring = false)
    {
        // ищем механим "жажду" в соответствии с направлением взгляда (ближайшие цели)
        // и приоритетными группами (тех, кого нам задали)
        if (!isAutoFiring)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit = new RaycastHit();
            int mask = ~(1 << 2);
            mask = mask & ~(1 << 16); // remove towers radius
            mask = mask & ~(1 << 17); // remove players shield
            mask = mask & ~(1 << 18); // remove tutorials walls
            mask = mask & ~(1 << 19);
            mask = mask & ~(1 << 21); // remove area of vision
            if (Physics.Raycast(ray, out hit, 100.0f, mask))
            {
                Health h = Health.FindHealth(hit.collider.gameObject);
                if (h != null)
                {
                    if (AcceptTarget(h.gameObject, ref closestPriority, ref closest, ref closestAutoDir, true))
                        return;
                }
            }
        }

        // waves
        List<Wave> waves = WaveController.GetWaves();
        foreach (Wave wave in waves)
        {
            List<Wave.Enemy> enemies = wave.GetEnemies();
            foreach (Wave.Enemy e in enemies)
            {
                AcceptTarget(e.go, ref closestPriority, ref closest, ref closestAutoDir);
            }
        }

        // towers
        foreach (var tower in TowersController.towers)
        {
            AcceptTarget(tower.tower.gameObject, ref closestPriority, ref closest, ref closestAutoDir);
        }

        // players
        foreach (GameObject go in allPlayers)
        {
            Player p = go.GetComponentInChildren<Player>();
            if (p.isInvisible)
            {
                continue;
            }
            if (p.IsRespawning())
                continue;
            AcceptTarget(go, ref closestPriority, ref closest, ref closestAutoDir);
        }

        // walls
        foreach (GameObject go in Walls.walls)
        {
            if (go == null) continue;
            AcceptTarget(go, ref closestPriority, ref closest, ref closestAutoDir);
        }
    }

    bool UpdateAutoFiring()
    {
        if (!enableAutoFiring)
            return false;
        if (!remotePlayer)
        {
            if (!inputCtrl.isMoving && !inputCtrl.isFiring)
            {
                // считаем время, сколько ничего не делали
                if (idleStartedAt < 0)
                {
                    idleStartedAt = Time.time;
                }
            }
            else
            {
                // прекращаем стрелять
                if (idleStartedAt >= 0)
                {
                    if (!fireCtrl.IsFiring())
                        fireCtrl.OnTouchEnd();
                    idleStartedAt = -1;
                }
                return false;
            }

            // если долго ничего не делали - предугадываем, куда смотреть
            if (idleStartedAt < 0 || Time.time - idleStartedAt < autoFireDelay)
                return false;
        }

        if (autoAimingCurentTarget != null)
        {
            Player p = autoAimingCurentTarget.GetComponentInChildren<Player>();
            if (p != null && p.isInvisible)
                ResetTarget();
        }

        float savedAutoAimingSector = autoAimingSector;
        autoAimingSector = 360;

        GameObject newTarget = null;
        float priority = float.MinValue;
        Vector3 dir = Vector3.zero;
        FindTarget(ref priority, ref newTarget, ref dir, true);
        autoAimingSector = savedAutoAimingSector;

        Vector3 newDirection = moveCtrl.facingDirection;

        if (newTarget != null)
        {
            newDirection = dir;
            autoAimingCurentTarget = newTarget;
            autoAimingCurentTargetPriority = priority;
            if (gunCtrl.GetGun().realShootDirection)
                fireCtrl.SetForwardShotting();
            else
                fireCtrl.SetForwardShotting(newDirection);
            moveCtrl.facingDirection = newDirection;
            if (!fireCtrl.IsFiring() && Mathf.Abs(moveCtrl.facingAndForwardAngle) < fireCtrl.maxFireAngleDelta && fireCtrl.targetInFireAngle)
            {
                fireCtrl.OnTouchBegin();
            }
        }
        else if (fireCtrl.IsFiring())
        {
            fireCtrl.OnTouchEnd();
            ResetTarget();
        }

        //check if target is outside limited shoot angle
        if (fireCtrl.IsFiring())
        {
            if (Mathf.Abs(moveCtrl.facingAndForwardAngle) > fireCtrl.maxFireAngleDelta || !fireCtrl.targetInFireAngle)
            {
                fireCtrl.OnTouchEnd();
                ResetTarget();
            }
        }
        return true;
    }

    void UpdateFiring()
    {
        if (inputCtrl.isFiring && gunCtrl.afterSwitchDelay)
        {
            _lastFireTime = Time.time;
            TalentsManager.DisableTalent(gameObject, Talent.TalentType.T_Invisible);
            TouchCtrl.EndTacticCamera();
            Vector3 newDirection = inputCtrl.firingDirection;
            if (newDirection.magnitude == 0)
                newDirection = moveCtrl.facingDirection;

            if (autoAimingCurentTarget != null)
            {
                Player p = autoAimingCurentTarget.GetComponentInChildren<Player>();
                if (p != null && p.isInvisible)
                    ResetTarget();
            }

            GameObject newTarget = null;
            float priority = float.MinValue;
            Vector3 dir = Vector3.zero;
            FindTarget(ref priority, ref newTarget, ref dir);

            if (newTarget != null)
            {
                newDirection = dir;
                autoAimingCurentTarget = newTarget;
                autoAimingCurentTargetPriority = priority;
            }
            else
            {
                ResetTarget();
            }

            if (gunCtrl.GetGun().realShootDirection)
                fireCtrl.SetForwardShotting();
            else if (newTarget == null && fireCtrl.orientedSpawnPoint)
                fireCtrl.SetForwardShotting(fireCtrl.spawnPoint.forward);
            else
                fireCtrl.SetForwardShotting(newDirection);

            moveCtrl.facingDirection = newDirection;
            bool targetAvailable = autoAimingCurentTarget == null ? true : fireCtrl.targetInFireAngle;
            if (!fireCtrl.IsFiring() && targetAvailable)
            {
                fireCtrl.OnTouchBegin();
            }
        }
        else
        {
            if (fireCtrl.IsFiring())
            {
                fireCtrl.OnTouchEnd();
            }
            ResetTarget();
        }
        //check if target is outside limited shoot angle
        if (fireCtrl.IsFiring() && autoAimingCurentTarget != null && !fireCtrl.targetInFireAngle)
        {
            fireCtrl.OnTouchEnd();
            ResetTarget();
        }
    }

    void ResetTarget()
    {
        autoAimingCurentTarget = null;
        autoAimingCurentTargetPriority = float.MinValue;
        if (fireCtrl != null)
            fireCtrl.ClearShotPoints();
    }

    void UpdateMovement()
    {
        if (IsRespawning())
        {
            moveCtrl.movementDirection = Vector3.zero;
            return;
        }
        inputCtrl.UpdateMovement();

        if (aiming)
            TouchCtrl.EndTacticCamera();

        moveCtrl.movementDirection = aiming ? Vector3.zero : inputCtrl.movementDirection;
        if (inputCtrl.isMoving)
        {
            TouchCtrl.EndTacticCamera();
            // move direction
            if (Time.time - _lastFireTime >= clingTime)
            {
                moveCtrl.facingDirection = inputCtrl.movementDirection;
            }
        }
    }

    void Update()
    {
        #region Test ifs
        if (Debug.isDebugBuild && !remotePlayer && Input.GetKeyDown(KeyCode.H))
        { // full heal test
            unit.Heal(10000, unit, null);
        }
        if (Debug.isDebugBuild && !remotePlayer && Input.GetKeyDown(KeyCode.F11))
        { // full rage test
            currentRage = maxRage.value;
        }

        if (!remotePlayer && Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.C))
        { // camera rotation test
            CameraManager.This.transform.position = CameraManager.This.cameraOffset;
            ChangeCameraRotation();
            CameraManager.This.Start();
        }
        #endregion

        UpdateRespawn();

        if (!disabled && fireCtrl != null)
        {
            if (!remotePlayer)
            {
                UpdateMovement();
                if (IsRespawning() || aiming)
                {
                    if (fireCtrl.IsFiring())
                        fireCtrl.OnTouchEnd();
                }
                else
                {
                    inputCtrl.UpdateFiring();
                    if (!UpdateAutoFiring())
                    {
                        UpdateFiring();
                    }
                }
            }
            else if (unit.IsLocalPlayer)
            {
                if (IsRespawning())
                {
                    if (fireCtrl.IsFiring())
                        fireCtrl.OnTouchEnd();
                }
                else
                {
                    UpdateAutoFiring();
                }
            }
        }

        if (Time.time - lastRangeChange > ragePenaltyTime)
        {
            currentRage = Mathf.Max(0, currentRage - ragePenaltyPerSecond * Time.deltaTime);
        }
        PlayerFireSynch();
    }

    bool prevRPC_isFiring;
    int prevRPC_targetId = -1;
    int prevRPC_targetType = -1;
    public void PlayerFireSynch(bool force = false)
    {
        if (!remotePlayer || unit.IsLocalPlayer)
        {
            if (GameManager.allPlayerLoaded)
            {
                BehaviourCtrl selectedTarget = null;
                if (autoAimingCurentTarget != null)
                {
                    selectedTarget = autoAimingCurentTarget.GetComponentInChildren<BehaviourCtrl>();
                }
                Vector3 shotDir = fireCtrl.GetPlayerShotDir();
                Vector3 shotPoint = fireCtrl.GetPlayerShotPoint();

                bool isFiring = (fireCtrl.IsFiring() && !fireCtrl.IsReloading() && !fireCtrl.IsDisabled() && !disabled);
                int targetId = -1;
                int targetType = -1;
                if (selectedTarget != null)
                {
                    targetId = selectedTarget.id;
                    targetType = selectedTarget.type;
                }

                if (force || (prevRPC_isFiring != isFiring) || prevRPC_targetId != targetId || prevRPC_targetType != targetType)
                {
                    prevRPC_isFiring = isFiring;
                    prevRPC_targetId = targetId;
                    prevRPC_targetType = targetType;
                    photonView.RPC("RPCPlayerFireSynch", PhotonTargets.Others, shotDir, shotPoint, isFiring, targetId, targetType);
                }

            }
        }
    }

    bool recivedRPC_isFiring;
    int recivedRPC_targetId = -1;
    int recivedRPC_targetType = -1;
    [PunRPC]
    public void RPCPlayerFireSynch(Vector3 shotDir, Vector3 shotPoint, bool isFiring, int targetId, int targetType)
    {
        FireCtrlBase fire = this.GetComponentInChildren(typeof(FireCtrlBase)) as FireCtrlBase;
        ResetTarget();
        if (targetId >= 0 && targetType >= 0)
        {
            autoAimingCurentTarget = BehaviourCtrl.Find(targetId, targetType);
        }
        moveCtrl.targetFacing = autoAimingCurentTarget;
        if (isFiring)
        {
            TalentsManager.DisableTalent(gameObject, Talent.TalentType.T_Invisible);
        }
        if (fire != null)
        {
            fire.ClearShotPoints();
            if (autoAimingCurentTarget != null)
            {
                Collider col = autoAimingCurentTarget.GetComponentInChildren<Collider>();
                Vector3 aimPos = col.bounds.center;
                Vector3 dir = fire.MakeDirTo(aimPos);
                fire.SetForwardShotting(dir);
                fire.AddShotTarget(autoAimingCurentTarget);
            }
            else
            {
                fire.ClearShotPoints();
                fire.SetPlayerShotInfo(shotDir, shotPoint);
            }
            if (isFiring && !fire.IsFiring())
            {
                fire.OnTouchBegin();
            }
            if (!isFiring && fire.IsFiring() && !fireOnThisFrame)
            {
                fire.OnTouchEnd();
            }
        }
        if (isFiring)
        {
            fireOnThisFrame = true;
        }
        recivedRPC_isFiring = isFiring;
        recivedRPC_targetId = targetId;
        recivedRPC_targetType = targetType;
    }

    bool fireOnThisFrame = false;
    void LateUpdate()
    {

        fireOnThisFrame = false;
        if (_needUpdateVisibility)
        {
            UpdateVisibilityImpl();
            _needUpdateVisibility = false;
        }
    }


    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (moveCtrl == null)
            return;
        if (stream.isWriting)
        {
            BehaviourCtrl selectedTarget = null;
            if (autoAimingCurentTarget != null)
            {
                selectedTarget = autoAimingCurentTarget.GetComponentInChildren<BehaviourCtrl>();
            }
            moveCtrl.OnPhotonSerializeViewImpl(stream, info);
            stream.SendNext(fireCtrl != null ? fireCtrl.GetPlayerShotDir() : Vector3.zero);
            stream.SendNext(fireCtrl != null ? fireCtrl.GetPlayerShotPoint() : Vector3.zero);
            if (selectedTarget != null)
            {
                stream.SendNext(selectedTarget.id);
                stream.SendNext(selectedTarget.type);
            }
            else
            {
                stream.SendNext(-1);
                stream.SendNext(-1);
            }

        }
        else if (stream.isReading)
        {
            moveCtrl.OnPhotonSerializeViewImpl(stream, info);

            FireCtrlBase fire = this.GetComponentInChildren(typeof(FireCtrlBase)) as FireCtrlBase;
            Vector3 shotDir = (Vector3)stream.ReceiveNext();
            Vector3 shotPoint = (Vector3)stream.ReceiveNext();
            int targetId = (int)stream.ReceiveNext();
            int targetType = (int)stream.ReceiveNext();

            ResetTarget();
            if (targetId >= 0 && targetType >= 0 && recivedRPC_targetId == targetId && recivedRPC_targetType == targetType)
            {
                autoAimingCurentTarget = BehaviourCtrl.Find(targetId, targetType);
            }
            moveCtrl.targetFacing = autoAimingCurentTarget;
            if (recivedRPC_isFiring)
            {
                TalentsManager.DisableTalent(gameObject, Talent.TalentType.T_Invisible);
            }
            if (fire != null)
            {
                fire.ClearShotPoints();
                if (autoAimingCurentTarget != null)
                {
                    Collider col = autoAimingCurentTarget.GetComponentInChildren<Collider>();
                    Vector3 aimPos = col.bounds.center;
                    Vector3 dir = fire.MakeDirTo(aimPos);
                    fire.SetForwardShotting(dir);
                    fire.AddShotTarget(autoAimingCurentTarget);
                }
                else
                {
                    fire.ClearShotPoints();
                    fire.SetPlayerShotInfo(shotDir, shotPoint);
                }
                if (recivedRPC_isFiring && !fire.IsFiring())
                {
                    fire.OnTouchBegin();
                }
                if (!recivedRPC_isFiring && fire.IsFiring() && !fireOnThisFrame)
                {
                    fire.OnTouchEnd();
                }
            }
            if (recivedRPC_isFiring)
            {
                fireOnThisFrame = true;
            }
        }
    }

    public static object[] SaveAllPlayers()
    {
        object[] result = new object[allPlayers.Count];
        for (int i = 0; i < allPlayers.Count; ++i)
        {
            result[i] = allPlayers[i].GetComponent<Player>().Save();
        }
        return result;
    }

    public static void LoadAllPlayers(object[] data)
    {
        foreach (object dat in data)
        {
            Load(dat as Dictionary<string, object>);
        }
    }

    public Dictionary<string, object> Save()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();

        object[] playerData = new object[] {
            transform.position,
			transform.rotation,
			teamID,
			photonView.viewID,
			playerId,
			currRespawnTime,
			_manualName
        };
        dict["playerData"] = playerData;

        dict["leveling"] = LevelingSystem.GetPlayerLeveling(playerId);

        PlayerGunController ctrl = GetComponent<PlayerGunController>();
        dict["gunInfo"] = ctrl.Save();

        return dict;
    }

    public static void Load(Dictionary<string, object> dict)
    {
        object[] playerData = dict["playerData"] as object[];

        Debug.Log("PLAYER ID: " + localPlayer.playerId + " " + (int)playerData[4]);
        if (localPlayer.playerId != (int)playerData[4])
        {
            LevelingSystem.Load(dict["leveling"] as Dictionary<string, object>, (int)playerData[4]);
            GameObject currentPlayer = CreateRemotePlayer((Vector3)playerData[0], (Quaternion)playerData[1], (int)playerData[2], (int)playerData[3], (int)playerData[4], (string)playerData[6]);
            currentPlayer.GetComponent<Player>().GetComponent<PlayerGunController>().Load(dict["gunInfo"] as Dictionary<string, object>);
            Debug.Log("loaded player: " + (int)playerData[4]);
        }
        if ((float)playerData[5] > 0)
        {
            PhotonView view = PhotonView.Find((int)playerData[3]);
            view.GetComponent<Player>().Respawn();
            view.GetComponent<Player>().currRespawnTime = (float)playerData[5];
        }
    }

}
#endif //#if ENABLE_PLAYER
