/*
 * Places, tracks and synchronises player-built towers across Photon clients. Buildable ground
 * comes from two sources: tower layers, whose meshes are raycast into grids of TowerNode cells,
 * and fixed TowerSeed points. Drag-and-drop, AI, tutorial or direct calls pick a free slot, get a
 * shell from TowersStore, wrap it in a BuiltTower and register it in builtTowers and towersTable.
 * Each local build, upgrade, sale or cancel is sent to the other clients by slot index, and their
 * handlers replay it without charge, settling double bookings by build time. The static This, set
 * in Start, backs every static entry point, and per-tower messages are batched through rpcStream.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class TowersController : Photon.MonoBehaviour
{
  /// <summary>
  /// Set in Start; static members that read it before then either return an empty result or throw.
  /// </summary>
  private static TowersController This;
  /// <summary>
  /// Seconds between batched sends of rpcStream to the other clients.
  /// </summary>
  public float rpcPeriod = 0.5f;

  /// <summary>
  /// Who may build on a layer, judged against the layer's teamId; UpdateMeshColor and
  /// PlaceOnNodesNet apply the same rule.
  /// </summary>
  public enum LayerPermission 
  {
   everybody = 0,
   nobody = 10,
   teammates = 20,
   enemy = 30,
   /// <summary>
   /// Alias with the same value as nobody, so every comparison against nobody also matches it.
   /// </summary>
   HIDDEN = nobody
  }
  /// <summary>
  /// One buildable surface; BuildNodesNet turns its mesh bounds into the towersNet grid.
  /// </summary>
  [Serializable]
  public class TowerLayer
  {
    public GameObject layerMesh;
    public int teamId;
    public LayerPermission permission;
    /// <summary>
    /// Grid of cells laid out column by column (index = i * fy + j); it is rebuilt from scratch
    /// whenever BuildNodesNet runs.
    /// </summary>
    [HideInInspector]
    public TowerNode[] towersNet = null;
    /// <summary>
    /// Numbered 1..n by BuildNodesNet in list order, skipping layers without a mesh, and sent over
    /// the network as the layer id, so peers must hold the same layers in the same order.
    /// </summary>
    [HideInInspector]
    public int uniqueId = 0;
    public bool visible;

    /// <summary>
    /// Tints every renderer under the mesh to show the local player's rights: white for nobody,
    /// green when the local team may build, red otherwise, with alpha 0.5 when visible and 0 when
    /// hidden.
    /// </summary>
    public void UpdateMeshColor()
    {
      float a = 0;
      if (visible)
        a = 0.5f;

      Color color = new Color(1, 0, 0, a);
      if (permission == LayerPermission.nobody)
      { 
        color = new Color(1, 1, 1, a);
      } else if (permission == LayerPermission.everybody || 
                 (permission == LayerPermission.teammates && Player.localPlayer.teamID == teamId) || 
                 (permission == LayerPermission.enemy && Player.localPlayer.teamID != teamId))
      {
        color = new Color(0, 1, 0, a);
      }
      // Renderer.material gives each renderer its own material instance, so the tint does not leak
      // into shared assets.
      Renderer[] renderers = layerMesh.GetComponentsInChildren<Renderer>();
      foreach (Renderer r in renderers)
      {
        r.material.color = color;
      }
    }
  }

  public List<TowerLayer> towerLayers = new List<TowerLayer>();

  /// <summary>
  /// A grid cell; exists and taken together decide whether a tower may go here.
  /// </summary>
  public class TowerNode // cell with pos
  {
    public bool exists = false; // if there is no actual terrain - we cant build
    public BuiltTower taken = null; // taken by player (player + tower)
    public Vector3 pos;
    public int index = 0;
    public int layerUniqyeId = 0; // layer unique id for multiple layers
    /// <summary>
    /// PhotonNetwork.time at which the cell was claimed; incoming build RPCs compare against it to
    /// pick the earlier claim.
    /// </summary>
    public double takenTime = 0;
    /// <summary>
    /// Only free cells with terrain match, on x and z only, with inclusive edges; e.g. a 2x2 cell
    /// at (5,y,5) accepts (6,0,4). A point exactly on a shared edge matches both neighbours, and
    /// the caller takes the first.
    /// </summary>
    public bool IsInside(Vector3 testPos, Vector2 cellSize)
    {
      if (!exists || taken != null)
        return false;
      return Mathf.Abs(pos.x - testPos.x) <= cellSize.x * 0.5f &&
             Mathf.Abs(pos.z - testPos.z) <= cellSize.y * 0.5f;
    } 
  }

  /// <summary>
  /// A fixed build point backed by a scene TowerSeedPoint; index is its place in seedPoints and is
  /// what the network messages carry.
  /// </summary>
  public class TowerSeed
  {
    public BuiltTower taken = null;
    /// <summary>
    /// Read live from the transform, so a moved seed object moves its snap point.
    /// </summary>
    public Vector3 pos { get { return seed.transform.position; } }
    public TowerSeedPoint seed;
    public int index;
    public double takenTime = 0;
  }

  /// <summary>
  /// Bookkeeping for one placed tower; grid and seed builds set towerNode or towerSeed, while point
  /// builds set neither.
  /// </summary>
  public class BuiltTower
  {
    public GameObject towerShell;
    public Tower tower;
    public TowerHealth towerHealth;
    public UnitBase unit;
    public TowerSeed towerSeed = null;
    public TowerNode towerNode = null;
    /// <summary>
    /// Stays at int.MinValue until a build path assigns the owner, so it matches no player in the
    /// meantime.
    /// </summary>
    public int playerId = int.MinValue;
  }

  /// <summary>
  /// Maps a tower's uniqueId to its shell; used by FindTower and to route incoming batched
  /// per-tower messages.
  /// </summary>
  private Hashtable towersTable = new Hashtable(); 
  private List<BuiltTower> builtTowers = new List<BuiltTower>();
  /// <summary>
  /// Per-type totals of the local player's towers only; other players' builds are not counted.
  /// </summary>
  private List<CountByType> countByType = new List<CountByType>();
  /// <summary>
  /// Queues per-tower RPCs so SendCoroutine can send them in one batch.
  /// </summary>
  private RPCStream rpcStream;

  private class CountByType
  {
    public Tower.Type towerType;
    public int count;
  }

     
  /// <summary>
  /// Linear search by uniqueId; returns null when no layer carries it.
  /// </summary>
  private TowerLayer GetTowerLayer(int uniqueId)
  {
    foreach (TowerLayer l in towerLayers)
    {
      if (l.uniqueId == uniqueId)
        return l;
    }

    return null;
  }

  /// <summary>
  /// Resolves a network (layer id, index) pair, returning null for an unknown layer, a layer with
  /// no grid yet, or an index outside the array.
  /// </summary>
  private TowerNode GetTowerNode(int layerId, int index)
  {
    TowerLayer layer = GetTowerLayer(layerId);
    if (layer == null || layer.towersNet == null || index < 0 || index >= layer.towersNet.Length)
      return null;
    return layer.towersNet[index];
  }

  /// <summary>
  /// Bounds-checked lookup; also returns null while seedPoints is unassigned.
  /// </summary>
  private TowerSeed GetTowerSeed(int index)
  {
    if (seedPoints == null || index < 0 || index >= seedPoints.Length)
      return null;
    return seedPoints[index];
  }


  private void AddBuiltTower(BuiltTower bt)
  {
    // a teleport pad and the player's previous pad lead to each other
    TowerTeleport pad = bt.towerShell.GetComponentInChildren<TowerTeleport>();
    // Searched before bt is added, so the new tower never pairs with itself.
    BuiltTower last = builtTowers.FindLast(t => t.playerId == bt.playerId && t.towerShell.GetComponentInChildren<TowerTeleport>() != null);
    if (pad != null && last != null)
    {
      pad.otherSide = last.towerShell;
      // Relinks the previous pad to the new one. Any older pad keeps pointing at the previous pad,
      // so with pads A, B and C the links end as A->B, B->C and C->B.
      last.towerShell.GetComponentInChildren<TowerTeleport>().otherSide = bt.towerShell;
    }
    builtTowers.Add(bt);
    // Only the local player's towers feed countByType; the teleport linking above applies to every
    // owner.
    if (bt.playerId != Player.localPlayer.playerId)
      return;
    foreach (CountByType c in countByType)
    {
      if (c.towerType == bt.tower.towerType)
      {
        c.count++;
        return;
      }
    }
    CountByType newC = new CountByType();
    newC.towerType = bt.tower.towerType;
    newC.count = 1;
    countByType.Add(newC);
  }

  private void RemoveBuiltTower(BuiltTower bt)
  {
    builtTowers.Remove(bt);
    if (bt.playerId != Player.localPlayer.playerId)
      return;
    foreach (CountByType c in countByType)
    {
      if (c.towerType == bt.tower.towerType)
      {
        // Clamped at zero so an extra removal cannot drive a count negative.
        c.count = Mathf.Clamp(c.count - 1, 0, int.MaxValue);
        return;
      }
    }
  }

  /// <summary>
  /// Returns 0 before Start has set This, and for types never built.
  /// </summary>
  public static int GetCountByType(Tower.Type towerType)
  {
    if (This == null)
      return 0;
    foreach (CountByType c in This.countByType)
    {
      if (c.towerType == towerType)
      {
        return c.count;
      }
    }
    return 0;
  }


  /// <summary>
  /// Matches the GameObject holding the Tower component, not the shell, so passing a shell finds
  /// nothing unless the two are the same object.
  /// </summary>
  public static BuiltTower GetBuiltTower(GameObject obj)
  {
    foreach (BuiltTower bt in This.builtTowers)
    {
      if (bt.tower.gameObject == obj)
      {
        return bt;
      }
    }
    return null;
  }

  /// <summary>
  /// Percentage added to each tower's damage through its BehaviourCtrl; AddDamageMultiplier applies
  /// it as each tower is built.
  /// </summary>
  private int damageAddPercent = 0;

  public void AddDamageMultiplier(GameObject tower)
  {
    BehaviourCtrl a = tower.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
    if (a != null)
    {
      a.AddDamageModifer(damageAddPercent, DamageModiferMode.Add);
    }
  }

  public void RemoveDamageMultiplier(GameObject tower)
  {
    BehaviourCtrl a = tower.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
    if (a != null)
    {
      a.RemoveDamageModifer(damageAddPercent, DamageModiferMode.Add);
    }   
  }

  /// <summary>
  /// Removes the old percentage first, because RemoveDamageMultiplier reads damageAddPercent;
  /// changing the field first would remove the wrong amount. Going from 10 to 25 removes 10 from
  /// every tower and then adds 25.
  /// </summary>
  public static void SetDamageModifier (int addPercent)
  {
    foreach (BuiltTower bt in towers)
    {
      This.RemoveDamageMultiplier(bt.towerShell);
    }
    This.damageAddPercent = addPercent;
    foreach (BuiltTower bt in towers)
    {
      This.AddDamageMultiplier(bt.towerShell);
    }
  }


  public float buildFrequence = 4f;


  public static float BuildFrequence 
  { 
    get
    {
      return This.buildFrequence;
    }
  }


  public static List<TowerLayer> GetTowerLayers()
  {
    return This.towerLayers;
  }

  /// <summary>
  /// Hides each mesh before dropping the list; the node grids go with their layers.
  /// </summary>
  public static void ClearTowerLayers()
  {
    foreach(TowerLayer l in This.towerLayers)
    {
      l.layerMesh.SetActive(false);
    }
    This.towerLayers.Clear();
  }

  /// <summary>
  /// The error is only logged and the layer is still added; the peers get no message about it.
  /// </summary>
  public static void AddNewTowerLayer(GameObject layerMesh, int teamId, LayerPermission permission, bool visible = false)
  {

    if (GameState.activeState != GameState.State.Tutorial)
    {
      Debug.LogError("ITS FUNCCIONALITY NOT FOR GAMEPLAY - has'nt synch");
    }
    TowerLayer newLayer = new TowerLayer();
    layerMesh.SetActive(true);
    newLayer.layerMesh = layerMesh;
    newLayer.teamId = teamId;
    newLayer.permission = permission;
    newLayer.visible = visible;
    This.towerLayers.Add(newLayer);

    // Rebuilds every layer: ids are renumbered and fresh node arrays created, so occupancy held in
    // the old nodes is not carried over.
    This.BuildNodesNet();
  }

  /// <summary>
  /// Returns the live list, not a copy, and null before Start.
  /// </summary>
  public static List<BuiltTower> towers
  {
    get
    {
      return This != null ? This.builtTowers : null;
    }
  }

  public static TowerSeed[] seeds
  {
    get
    {
      return This.seedPoints;
    }
  }

  /// <summary>
  /// The Hashtable indexer yields null for an unknown id, and the as cast keeps that null.
  /// </summary>
  public static GameObject FindTower(int uniqueId)
  {
    return This.towersTable[uniqueId] as GameObject;
  }

  public bool autoSeedPoints = false;
  public GameObject autoSeedPointPrefab;
  private TowerSeed[] seedPoints;
  private TowerSeed currentlySelected;

  /// <summary>
  /// Cell width (x) and depth (z); Awake rescales it once, and grid building and hit tests use the
  /// rescaled value.
  /// </summary>
  public Vector2 cellSize;
  /// <summary>
  /// A free seed snaps only when it lies strictly closer than this.
  /// </summary>
  public float snapDistance;
  /// <summary>
  /// Screen-space shift added to the pointer, so the ghost sits offset from the finger or cursor.
  /// </summary>
  public Vector2 draggingOffset;

  /// <summary>
  /// Scene objects that become seedPoints in this order; the order must match on every client
  /// because seeds travel by index.
  /// </summary>
  public GameObject[] SeedPoints;

  public AudioClip towerPlasedSound;
  public string[] visibilityLayers;
  private int _visibilityLayer;

  public static int visibilityLayer { get { return This._visibilityLayer; } }

  /// <summary>
  /// Per-client counter that AllocTowerId combines with the player id.
  /// </summary>
  private int nextTowerId;

  // Use this for initialization
  void Awake () 
  {
    // Both axes are multiplied by the same factor in Awake, before Start builds the grids; e.g.
    // (10,10) becomes about (3.94,3.94).
    cellSize.x *= 0.393701f;
    cellSize.y *= 0.393701f;
  }

  void Start ()
  {
    // Everything static depends on this assignment.
    This = this;
    rpcStream = new RPCStream();
    // The send loop starts here and keeps running while sending is true.
    StartCoroutine(SendCoroutine(rpcPeriod));

    _visibilityLayer = 0;
    foreach (string layer in visibilityLayers)
    {
      // Masking keeps the shift within 0..31; a name NameToLayer cannot resolve comes back as -1
      // and sets bit 31. Layers 8 and 9 give 0x300.
      _visibilityLayer = _visibilityLayer | (1 << (LayerMask.NameToLayer(layer) & 0x1f));
    }

    BuildNodesNet();
    BuildSeeds();
  }

  private bool sending = true;

  /// <summary>
  /// Waits first and then sends, so the first batch leaves one period after Start.
  /// </summary>
  IEnumerator SendCoroutine (float period)
  {
    while (sending)
    {
      yield return new WaitForSeconds(period);
      rpcStream.Dispatch("TCSyncIncome", photonView, PhotonTargets.Others);      
    }
  }


  private void BuildSeeds()
  {
    if (autoSeedPoints)
      return;
    // Skipped entirely when autoSeedPoints is set, which leaves seedPoints unassigned.
    seedPoints = new TowerSeed[SeedPoints.Length];
    for (int i = 0; i < SeedPoints.Length; ++i)
    {
      TowerSeed tNode = new TowerSeed();
      tNode.seed = SeedPoints[i].GetComponent<TowerSeedPoint>();
      tNode.taken = null;
      tNode.index = i;
      seedPoints[i] = tNode;
    }
  }

  private TowerSeed AddTowerSeed(Vector3 pos, int team)
  {
    GameObject newSeedPoint = Instantiate(autoSeedPointPrefab, pos, Quaternion.identity) as GameObject;
    TowerSeed seed = new TowerSeed();
    seed.seed = newSeedPoint.GetComponent<TowerSeedPoint>();
    seed.taken = null;
    return seed;
  }

  /// <summary>
  /// For each layer, divides the renderer bounds into cells, drops a ray onto the collider at each
  /// cell centre, and marks cells with a hit as buildable at the hit height.
  /// </summary>
  private void BuildNodesNet()
  {
    int s = 0;
    foreach (TowerLayer l in towerLayers)
    {
      l.UpdateMeshColor();
      if (l.layerMesh != null)
      {
        // Pre-increment makes ids start at 1, and layers without a mesh get no new id.
        l.uniqueId = ++s;
        Collider c = l.layerMesh.GetComponent<Collider>();
        Vector3 min = l.layerMesh.GetComponent<Renderer>().bounds.min;
        Vector3 max = l.layerMesh.GetComponent<Renderer>().bounds.max;
        float dx = max.x - min.x;
        float dz = max.z - min.z;
        // Ceil adds a partial cell at the edge: a 10 x 6 area with 4 x 4 cells gives fx=3 and
        // fy=2, six nodes.
        int fx = Mathf.CeilToInt(dx / cellSize.x);
        int fy = Mathf.CeilToInt(dz / cellSize.y);
        l.towersNet = new TowerNode[fx * fy];
        for (int i = 0; i < fx; i++)
        {
          for (int j = 0; j < fy; ++j)
          {
            TowerNode tNode = new TowerNode();
            tNode.exists = false;
            tNode.taken = null;
            // Cell centre on the floor of the bounds; in the example above, i=2, j=1 lands at min
            // + (10, 0, 6) with index 5.
            Vector3 nodePos = min + new Vector3((float)i * cellSize.x + cellSize.x * 0.5f, 0, (float)j * cellSize.y + cellSize.y * 0.5f);
            tNode.pos = nodePos;
            RaycastHit hit = new RaycastHit();
            // Starts 5 above the bounds floor and reaches 10, so only surface within 5 units above
            // or below it counts.
            Ray ray = new Ray(nodePos + Vector3.up * 5f, -Vector3.up);
            if (c.Raycast(ray, out hit, 10))
            {
              tNode.exists = true;
              tNode.pos.y = hit.point.y;
            } 
            // Column-major index; peers decode it the same way only if their bounds and cellSize
            // match.
            l.towersNet[i * fy + j] = tNode;
            tNode.index = i * fy + j;
            tNode.layerUniqyeId = l.uniqueId;
          }
        }
      }
    }
  }

  /// <summary>
  /// Returns true only for a hit on a tower layer; hits on physics layer 8 still give a point but
  /// return false, and a miss gives zero. Callers here use the point and ignore the flag.
  /// </summary>
  private bool GetDnDPos(out Vector3 outPos, Vector2 screenPos)
  {
    Ray ray = Camera.main.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y));
    RaycastHit hitInfo = new RaycastHit();
    if (towerLayers != null && towerLayers.Count > 0)
    {
      // The first layer in list order that is hit wins, not the nearest one.
      foreach (TowerLayer l in towerLayers)
      {
        if (l.layerMesh != null)
        {
          Collider c = l.layerMesh.GetComponent<Collider>();
          // raycast in available area
          if (c.Raycast(ray, out hitInfo, 100))
          {
            outPos = hitInfo.point;
            return true;
          }
        }
      }
    }
    // raycast over layer 8 only
    int layerMask = 1 << 8;
    // Fallback so the ghost still follows the pointer over ordinary ground.
    if (Physics.Raycast(ray, out hitInfo, 100, layerMask))
    {
      outPos = hitInfo.point;
      return false;
    }

    outPos = Vector3.zero;
    return false;
  }

  /// <summary>
  /// Skips layers the given team may not use, then returns the first free cell containing the
  /// point, scanning every cell.
  /// </summary>
  private TowerNode PlaceOnNodesNet(Vector3 layerPos, int team)
  {
    if (towerLayers == null || towerLayers.Count == 0)
      return null;
    foreach (TowerLayer l in towerLayers)
    {
      if (l.permission == LayerPermission.nobody ||
         ((l.permission == LayerPermission.teammates) && (team != l.teamId)) ||
         ((l.permission == LayerPermission.enemy) && (team == l.teamId))
      ) // layer does not have permission to build towers
        continue;
      // Assumes each remaining layer already has a grid from BuildNodesNet.
      foreach (TowerNode node in l.towersNet)
      {
        if (node.IsInside(layerPos, cellSize)) 
        {
          return node;
        }
      }
    }
    return null;
  }

  /// <summary>
  /// Picks the nearest free seed strictly inside snapDistance; with snapDistance 2 and seeds at 1.5
  /// and 0.8, the 0.8 one is chosen, and a seed at exactly 2.0 never is.
  /// </summary>
  private TowerSeed PlaceOnSeeds(Vector3 layerPos)
  {
    int index = -1;
    float minDist = float.MaxValue;
    for (int i = 0; i < seedPoints.Length; i++)
    {
      if (seedPoints[i].taken != null)
        continue;
      float dist = Vector3.Distance(seedPoints[i].seed.transform.position, layerPos);
      if (dist < minDist && dist < snapDistance)
      {
        index = i;
        minDist = dist;
      }
    }
    if (index >= 0)
    {
      return seedPoints[index];
    }
    return null;
  }

  private void PaintTower (GameObject tower, Color color)
  {
    Renderer[] renderers = tower.GetComponentsInChildren<Renderer>();
    foreach (Renderer r in renderers)
    {
      r.material.color = color;
    }
  }


  /// <summary>
  /// Moves the ghost to the pointer and returns the slot it would occupy: a TowerNode if one fits,
  /// else a TowerSeed, else null. Red means no slot and green means a valid one.
  /// </summary>
  private object PlaceGhost(GameObject ghost)
  {

    Vector3 pos = new Vector3();
    // get current touch pos check for towerNodes
    Vector2 dndPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y) + draggingOffset;
    // The position is used whatever the return value says, so the ghost tracks the pointer off the
    // layers too.
    GetDnDPos(out pos, dndPos);
    ghost.transform.position = pos;
    PaintTower(ghost, Color.red);

    // check if ghost trapping units
    if (!WaveController.CheckIfPassable()) // cannot build
      return null;

    // Grid cells take priority over seeds.
    TowerNode onNode = PlaceOnNodesNet(pos, Player.localPlayer.teamID);
    if (onNode != null)
    {
      ghost.transform.position = onNode.pos;
      PaintTower(ghost, Color.green);
      return onNode;
    }
    // check if the building point is already taken
    TowerSeed onSeed = PlaceOnSeeds(pos);
    if (onSeed != null)
    {
      ghost.transform.position = onSeed.pos;
      PaintTower(ghost, Color.green);
      return onSeed;
    }

    // no avaliable points, sorry
    return null;
  }

  /// <summary>
  /// The ghost being dragged; Update keeps it under the pointer until the drop builds or destroys
  /// it.
  /// </summary>
  GameObject pendingTower = null;

  public static bool OnTowerDrag(Tower.Type tower)
  {
    return This.OnTowerDragImpl(tower);
  }

  /// <summary>
  /// Fails when the store gives no ghost; on success shows every layer so the player can see where
  /// building is allowed.
  /// </summary>
  private bool OnTowerDragImpl(Tower.Type tower)
  {
    // check if player has enough money
    pendingTower = TowersStore.BuyTowerAsGhost(tower);
    if (pendingTower == null)
      return false;
    // load ghost for player
    PlaceGhost(pendingTower);

    foreach(TowerLayer l in towerLayers)
    {
      l.visible = true;
      l.UpdateMeshColor();
    }
    return true;
  }

  /// <summary>
  /// Combines player and counter so ids from different players differ while the counter stays below
  /// 10000; player 3's eighth tower gets 30007.
  /// </summary>
  private int AllocTowerId()
  {
    int id = Player.localPlayer.playerId * 10000 + nextTowerId++;
    return id;
  }

  public static void OnTowerDrop()
  {
    This.OnTowerDropImpl();
  }


  /// <summary>
  /// Hides the layers even when no drag is active.
  /// </summary>
  private void OnTowerDropImpl()
  {
    foreach(TowerLayer l in towerLayers)
    {
      l.visible = false;
      l.UpdateMeshColor();
    }
    
    if (pendingTower == null)
      return;
    // check if ghost is active
    object shouldBuild = PlaceGhost(pendingTower);
    if (shouldBuild == null)
    {
      // cancel
      Destroy(pendingTower);
      pendingTower = null;
      return;
    }
    // build; the ghost is dropped when the tower can no longer be bought
    if (!TowersStore.ReplaceGhostWithTower(pendingTower))
    {
      Destroy(pendingTower);
      pendingTower = null;
      return;
    }
    if (FogOfWarUnit.IsVisible(pendingTower.transform.position, 1))
    {
      GuiSoundsController.PlayClip(towerPlasedSound, GuiSoundsController.Chanel.Main);
    }
    // Built by hand rather than through BuildTowerImpl because the store has already turned the
    // ghost into the real tower.
    BuiltTower builtTower = new BuiltTower();
    builtTower.towerShell = pendingTower;
    builtTower.tower = pendingTower.GetComponentInChildren<Tower>();
    builtTower.towerHealth = pendingTower.GetComponentInChildren<TowerHealth>();
    builtTower.unit = UnitBase.Find(pendingTower);
    builtTower.playerId = Player.localPlayer.playerId;
    // The id is shared with peers through the RPCs below and is the key in towersTable.
    int towerUniqueId = AllocTowerId();
    builtTower.tower.InitPersonal(true, -1, -1);
    builtTower.tower.uniqueId = towerUniqueId;
    AddDamageMultiplier(pendingTower);


    // add tower to node
    if (shouldBuild is TowerSeed)
    {
      TowerSeed seedPoint = shouldBuild as TowerSeed;
      seedPoint.taken = builtTower;
      // Network time lets peers settle two claims on the same slot, the earlier one winning.
      seedPoint.takenTime = PhotonNetwork.time;
      builtTower.towerSeed = seedPoint;
      photonView.RPC("RPCBuiltOnSeed", PhotonTargets.Others, 
          PhotonNetwork.time, 
          Player.localPlayer.playerId, 
          Player.localPlayer.teamID, 
          towerUniqueId, 
          seedPoint.index, 
          (int)builtTower.tower.towerType);
      // send info abut build on node
    }
    else if (shouldBuild is TowerNode)
    {
      TowerNode node = shouldBuild as TowerNode;
      node.taken = builtTower;
      node.takenTime = PhotonNetwork.time;
      builtTower.towerNode = node;
      photonView.RPC("RPCBuiltOnNode", PhotonTargets.Others, 
          PhotonNetwork.time, 
          Player.localPlayer.playerId, 
          Player.localPlayer.teamID,
          towerUniqueId, 
          node.index, 
          node.layerUniqyeId,
          (int)builtTower.tower.towerType);
      // send info abut build on node
    } 

    // Registration happens after the RPC is queued and is the same for both slot kinds.
    towersTable[towerUniqueId] = pendingTower;
    // add to list of built
    AddBuiltTower(builtTower);
    pendingTower = null;
  }

  /// <summary>
  /// Finds the free cell under a screen point without building; null when blocked or when no cell
  /// matches.
  /// </summary>
  public static TowerNode TouchTowerLayer(Vector2 touchPos) 
  {
    Vector3 pos = new Vector3();
    This.GetDnDPos(out pos, touchPos);

    if (!WaveController.CheckIfPassable()) // cannot build
      return null;

    return This.PlaceOnNodesNet(pos, Player.localPlayer.teamID);
  }

  /// <summary>
  /// Free point build with no RPC, so it stays on this client; the tower is set up for the given
  /// team.
  /// </summary>
  public static BuiltTower TutorialBuildTower(Tower.Type tower, Vector3 atPoint, int team, int playerId)
  {
    BuiltTower bt = This.BuildTowerImpl(tower, atPoint, playerId, Player.localPlayer.teamID == team, true);
    if (bt == null)
      return null;
    int towerUniqueId = This.AllocTowerId();

    bt.tower.InitOther(team);
    
    bt.tower.uniqueId = towerUniqueId;

    This.towersTable[towerUniqueId] = bt.towerShell;
    
    return bt;
  }

  /// <summary>
  /// Free build for a given player and team on the grid cell at pos, announced to peers; returns
  /// null when no permitted free cell contains pos.
  /// </summary>
  public static BuiltTower AIBuiltTower(Tower.Type tower, Vector3 pos, int playerId, int team)
  {
    TowerNode onNode = This.PlaceOnNodesNet(pos, team);
    if (onNode == null)
      return null;

    if (onNode.taken != null)
      return null;

    BuiltTower bt = This.BuildTowerImpl(tower, onNode, playerId, Player.localPlayer.teamID == team, true);
    if (bt == null)
      return null;

    int towerUniqueId = This.AllocTowerId();
    bt.tower.InitOther(team);
    bt.tower.uniqueId = towerUniqueId;
    onNode.taken = bt;
    onNode.takenTime = PhotonNetwork.time;
    bt.towerNode = onNode;

    This.photonView.RPC("RPCBuiltOnNode", PhotonTargets.Others, 
        PhotonNetwork.time, 
        playerId, 
        team,
        towerUniqueId, 
        onNode.index, 
        onNode.layerUniqyeId,
        (int)bt.tower.towerType);

    This.towersTable[towerUniqueId] = bt.towerShell;

    return bt;
  }

  /// <summary>
  /// Charged point build for the local player; peers receive the position and rebuild there for
  /// free.
  /// </summary>
  public static BuiltTower BuildTower(Tower.Type tower, Vector3 atPoint )
  {
    BuiltTower bt = This.BuildTowerImpl(tower, atPoint, Player.localPlayer.playerId, true);
    if (bt == null)
      return null;

    int towerUniqueId = This.AllocTowerId();
    bt.tower.InitPersonal(true, -1, -1);
    bt.tower.uniqueId = towerUniqueId;

    This.photonView.RPC("RPCBuiltOnPoint", PhotonTargets.Others, 
        PhotonNetwork.time, 
        Player.localPlayer.playerId, 
        Player.localPlayer.teamID, 
        towerUniqueId, 
        atPoint, 
        (int)bt.tower.towerType);

    This.towersTable[towerUniqueId] = bt.towerShell;

    return bt;
  }

  /// <summary>
  /// Charged build on a given cell for the local player, claimed with network time and announced by
  /// cell index and layer id.
  /// </summary>
  public static BuiltTower BuildTower(Tower.Type tower, TowerNode onNode)
  {
    BuiltTower bt = This.BuildTowerImpl(tower, onNode, Player.localPlayer.playerId, true);
    if (bt == null)
      return null;

    int towerUniqueId = This.AllocTowerId();

    bt.tower.InitPersonal(true, -1, -1);
    bt.tower.uniqueId = towerUniqueId;

    onNode.taken = bt;
    onNode.takenTime = PhotonNetwork.time;
    bt.towerNode = onNode;
    This.photonView.RPC("RPCBuiltOnNode", PhotonTargets.Others, 
        PhotonNetwork.time, 
        Player.localPlayer.playerId, 
        Player.localPlayer.teamID,
        towerUniqueId, 
        onNode.index, 
        onNode.layerUniqyeId,
        (int)bt.tower.towerType);

    This.towersTable[towerUniqueId] = bt.towerShell;

    return bt;
  }

  /// <summary>
  /// Charged build on a given seed; the seed claim itself is made in BuildTowerImpl.
  /// </summary>
  public static BuiltTower BuildTower(Tower.Type tower, TowerSeed onSeed)
  {
    BuiltTower bt = This.BuildTowerImpl(tower, onSeed, Player.localPlayer.playerId, true);
    if (bt == null)
      return null;
    int towerUniqueId = This.AllocTowerId();
 
    bt.tower.InitPersonal(true, -1, -1);
    bt.tower.uniqueId = towerUniqueId;
    This.photonView.RPC("RPCBuiltOnSeed", PhotonTargets.Others, 
        PhotonNetwork.time, 
        Player.localPlayer.playerId, 
        Player.localPlayer.teamID, 
        towerUniqueId, 
        onSeed.index, 
        (int)tower);

    This.towersTable[towerUniqueId] = bt.towerShell;

    return bt;
  }

  
  /// <summary>
  /// Shared core for point builds: get a shell, place it, wrap and register it. It returns null
  /// when the store gives no shell; free skips the charge.
  /// </summary>
  public BuiltTower BuildTowerImpl(Tower.Type tower, Vector3 atPoint, int playerId, bool friendly, bool free = false )
  {
    // init new shell
    GameObject towerShell = TowersStore.BuyTower(tower, free);
    if (towerShell == null)
      return null;

    // The placement sound plays only for the owner and only where fog of war shows the spot.
    if (playerId == Player.localPlayer.playerId && FogOfWarUnit.IsVisible(atPoint, 1))
    {
      GuiSoundsController.PlayClip(towerPlasedSound, GuiSoundsController.Chanel.Main);
    }

    towerShell.transform.position = atPoint;
    BuiltTower builtTower = new BuiltTower();
    builtTower.towerShell = towerShell;
    builtTower.tower = towerShell.GetComponentInChildren<Tower>();
    builtTower.towerHealth = towerShell.GetComponentInChildren<TowerHealth>();
    builtTower.unit = UnitBase.Find(towerShell);
    builtTower.playerId = playerId;
    AddDamageMultiplier(builtTower.towerShell);
    
    AddBuiltTower(builtTower);

    return builtTower;
  }

  public BuiltTower BuildTowerImpl(Tower.Type tower, TowerSeed onSeed, int playerId, bool friendly, bool free = false)
  {
    GameObject towerShell = TowersStore.BuyTower(tower, free);
    if (towerShell == null)
      return null;
    if (playerId == Player.localPlayer.playerId && FogOfWarUnit.IsVisible(onSeed.pos, 1))
    {
      GuiSoundsController.PlayClip(towerPlasedSound, GuiSoundsController.Chanel.Main);
    }
    towerShell.transform.position = onSeed.seed.transform.position;
    BuiltTower builtTower = new BuiltTower();
    builtTower.towerShell = towerShell;
    builtTower.tower = towerShell.GetComponentInChildren<Tower>();
    builtTower.towerHealth = towerShell.GetComponentInChildren<TowerHealth>();
    builtTower.unit = UnitBase.Find(towerShell);
    builtTower.towerSeed = onSeed;
    builtTower.playerId = playerId;
    AddDamageMultiplier(builtTower.towerShell);
    onSeed.taken = builtTower;
    onSeed.takenTime = PhotonNetwork.time;

    AddBuiltTower(builtTower);
    return builtTower;
  }

  public BuiltTower BuildTowerImpl(Tower.Type tower, TowerNode onNode, int playerId, bool friendly, bool free = false)
  {
    // An occupied cell is refused before anything is bought.
    if (onNode.taken != null)
      return null;
    GameObject towerShell = TowersStore.BuyTower(tower, free);
    if (towerShell == null)
      return null;
    if (playerId == Player.localPlayer.playerId && FogOfWarUnit.IsVisible(onNode.pos, 1))
    {
      GuiSoundsController.PlayClip(towerPlasedSound, GuiSoundsController.Chanel.Main);
    }
    towerShell.transform.position = onNode.pos;
    BuiltTower builtTower = new BuiltTower();
    builtTower.towerShell = towerShell;
    builtTower.tower = towerShell.GetComponentInChildren<Tower>();
    builtTower.towerHealth = towerShell.GetComponentInChildren<TowerHealth>();
    builtTower.unit = UnitBase.Find(towerShell);
    builtTower.towerNode = onNode;
    builtTower.playerId = playerId;
    AddDamageMultiplier(builtTower.towerShell);
    onNode.taken = builtTower;
    onNode.takenTime = PhotonNetwork.time;

    AddBuiltTower(builtTower);
    return builtTower;
  }

  /// <summary>
  /// Frees the slot, forgets the id and list entry, then destroys the shell; it sends nothing to
  /// peers.
  /// </summary>
  private void RemoveTower(BuiltTower tower)
  {
    if (tower.towerNode != null)
      tower.towerNode.taken = null;
    if (tower.towerSeed != null)
      tower.towerSeed.taken = null;

    towersTable.Remove(tower.tower.uniqueId);
    RemoveBuiltTower(tower);
    Destroy(tower.towerShell);
  }

  private void RemoveAllTowers()
  {
    // Always removes the first entry because RemoveTower shrinks the same list.
    while (towers.Count > 0)
    {
      RemoveTower(towers[0]);
    }
  }

  public static void SellTower(BuiltTower tower)
  {
    This.SellTowerImpl(tower);
  }

  /// <summary>
  /// Peers are told first by slot, then the store handles the sale and the tower is removed
  /// locally.
  /// </summary>
  private void SellTowerImpl(BuiltTower tower)
  {
    if (tower.towerNode != null)
    {
      photonView.RPC("RPCCancelOnNode", PhotonTargets.Others, tower.towerNode.index, tower.towerNode.layerUniqyeId);
    }
    else
    {
      photonView.RPC("RPCCancelOnSeed", PhotonTargets.Others, tower.towerSeed.index);
    }
    TowersStore.SellTower(tower.towerShell);
    RemoveTower(tower);
  }

  /// <summary>
  /// Also called when resolving a build conflict; it tells the other clients to drop the slot, then
  /// removes the tower locally through the store's cancel path.
  /// </summary>
  public static void CancelTower(BuiltTower tower)
  {
    if (tower.towerNode != null)
    {
      This.photonView.RPC("RPCCancelOnNode", PhotonTargets.Others, tower.towerNode.index, tower.towerNode.layerUniqyeId);
    }
    else
    {
      This.photonView.RPC("RPCCancelOnSeed", PhotonTargets.Others, tower.towerSeed.index);
    }
    This.CancelTowerImpl(tower);
  }

  private void CancelTowerImpl(BuiltTower tower)
  {
    TowersStore.CancelTower(tower.towerShell);
    RemoveTower(tower);
  }

  /// <summary>
  /// Checks affordability, upgrades locally, then asks peers to upgrade whatever occupies the same
  /// slot.
  /// </summary>
  public static void UpgradeTower(BuiltTower tower)
  {
    if (!TowersStore.CanBuyUpgrade(tower.towerShell))
      return;
    This.UpgradeTowerImpl(tower, Player.localPlayer.playerId);
    
    // update it at another side
    if (tower.towerNode != null)
    {
      This.photonView.RPC("RPCUpdateOnNode", PhotonTargets.Others,
        tower.towerNode.index,
        tower.towerNode.layerUniqyeId,
        Player.localPlayer.playerId);
    }
    else
    {

      This.photonView.RPC("RPCUpdateOnSeed", PhotonTargets.Others, tower.towerSeed.index, Player.localPlayer.playerId);
    }
  }

  /// <summary>
  /// The store swaps in a new shell; the second argument is true when the upgrade belongs to
  /// another player. The id, team and teleport link are carried over to the new shell.
  /// </summary>
  private void UpgradeTowerImpl(BuiltTower tower, int playerId)
  {
    int uid = tower.tower.uniqueId;
    int teamId = tower.tower.teamId;
    TowerTeleport pad = tower.towerShell.GetComponentInChildren<TowerTeleport>();
    GameObject newShell = TowersStore.BuyUpgrade(tower.towerShell, playerId != Player.localPlayer.playerId);
    // the upgraded pad leads where the old one did
    if (pad != null)
      newShell.GetComponent<TowerTeleport>().otherSide = pad.otherSide;
    // The node or seed keeps referring to this same BuiltTower, so only its component fields are
    // refreshed.
    tower.tower = newShell.GetComponent<Tower>();
    tower.towerHealth = newShell.GetComponent<TowerHealth>();
    tower.unit = UnitBase.Find(newShell);

    Tower t = newShell.GetComponent<Tower>();
    t.InitPersonal(playerId == Player.localPlayer.playerId, teamId, playerId);
    t.uniqueId = uid;
    AddDamageMultiplier(newShell);
    if (FogOfWarUnit.IsVisible(newShell.transform.position, 1))
    {
      GuiSoundsController.PlayClip(towerPlasedSound, GuiSoundsController.Chanel.Main);
    }
  }

  public static bool IsTower (GameObject obj)
  {
   return obj.GetComponentInChildren<Tower>() != null;
  }

 
  /// <summary>
  /// Looks up by shell and returns false for shells not registered here.
  /// </summary>
  public static bool IsMineTower(GameObject towerShell)
  {
    foreach (BuiltTower bt in This.builtTowers)
    {
      if (bt.towerShell == towerShell)
      {
        return bt.playerId == Player.localPlayer.playerId;
      }
    }
    return false;
  }

  // Update is called once per frame
  void Update () 
  {
    // keep the pending ghost under the pointer
    if (pendingTower != null)
    {
      PlaceGhost(pendingTower);
    }

    // Sweeps out towers whose health is missing or dead; the index advances only when nothing was
    // removed, since removal shifts the list.
    int i = 0;
    while(i < towers.Count)
    {
      Health h = towers[i].towerHealth;
      if (h == null || h.IsDead())
      {
        RemoveTower(towers[i]);
      } else {
        ++i;  
      }
    }
  }

  /// <summary>
  /// Prepends the target tower id and method name so the receiver can route the call: RPC("Fire",
  /// 30007, a, b) queues [30007, "Fire", a, b].
  /// </summary>
  public static void RPC (string method, int objId, params object[] parameters)
  {
    object[] out_params = new object[parameters.Length + 2];
    out_params[0] = objId;
    out_params[1] = method;
    for (int i = 0; i < parameters.Length; i++)
    {
      out_params[i + 2] = parameters[i];
    }
    This.rpcStream.RPC(method, out_params);
  }
    
  /// <summary>
  /// Unpacks each batched call, drops ones that are malformed or whose tower id is unknown here,
  /// and broadcasts the method to the tower and its children.
  /// </summary>
  [PunRPC]
  void TCSyncIncome (byte[] data, long dataLength)
  {
    rpcStream.HandleIncome(data, dataLength, (singleRpc) => 
             {
               object[] parameters = singleRpc.parameters;
               if (parameters == null || parameters.Length < 2 || !(parameters[0] is int))
                 return;
               int objId = (int) parameters[0];
               string method = parameters[1] as string;
               if (string.IsNullOrEmpty(method))
                 return;
               GameObject obj = towersTable [objId] as GameObject;
               if (obj == null)
                 return;
               // Arguments after the id and name arrive as one object[] argument, so [30007,
               // "Fire", a, b] becomes BroadcastMessage("Fire", [a, b]).
               object[] outParameters = new object[parameters.Length - 2];
               if (outParameters.Length == 0)
               {
                 obj.BroadcastMessage(method);
               } else {
                 for (int i = 0; i < outParameters.Length; i++)
                 {
                   outParameters[i] = parameters[i + 2];
                 }                             
                 obj.BroadcastMessage(method, outParameters);
               }
             }
             );
  }

  // "towerUniqueId" is combination of photonId and several local unique ids
 
  [PunRPC]
  void RPCBuiltOnPoint(double time, int playerId, int teamId, int uniqueId, Vector3 atPoint, int iType)
  {
    // Remote or restored point build: free here because the sender already paid, and initialised
    // for the sender's player and team.
    Tower.Type tType = (Tower.Type) iType;
    bool friendly = Player.localPlayer.teamID == teamId;
    BuiltTower bt = BuildTowerImpl(tType, atPoint, playerId, friendly, true);
    bt.tower.InitPersonal(playerId == Player.localPlayer.playerId, teamId, playerId);
    bt.tower.uniqueId = uniqueId;

    towersTable[uniqueId] = bt.towerShell;
  }

  /// <summary>
  /// When the seed is free, the build is replayed locally; when it is taken, the earlier claim
  /// wins. A claim earlier than the local takenTime cancels the occupant everywhere and builds;
  /// otherwise only the sender is told to cancel theirs.
  /// </summary>
  [PunRPC]
  void RPCBuiltOnSeed(double time, int playerId, int teamId, int uniqueId, int index, int iType)
  {
    Tower.Type tType = (Tower.Type) iType;
    TowerSeed seed = GetTowerSeed(index);
    if (seed == null)
      return;

    // cancel own tower
    if (seed.taken != null)
    {
      // Example: local claim at 100.2 and incoming claim at 100.0 cancel the local tower; at equal
      // times the local claim stays.
      if (time < seed.takenTime)
      {
        CancelTower(seed.taken);
      } else {
        // Maps the game player id to a Photon player so the cancel goes to the sender alone.
        foreach (PhotonNet.PlayerInfo p in PhotonNet.players)
        {
          if (p.playerID == playerId)
          {
            photonView.RPC("RPCCancelOnSeed", PhotonPlayer.Find(p.photonPlayerID), index);
          }
        }
        return;
      }
    }

    bool friendly = Player.localPlayer.teamID == teamId;
    BuiltTower bt = BuildTowerImpl(tType, seed, playerId, friendly, true);
    if (bt == null)
      return;
    bt.tower.InitPersonal(playerId == Player.localPlayer.playerId, teamId, playerId);
    bt.tower.uniqueId = uniqueId;

    towersTable[uniqueId] = bt.towerShell;
  }

  /// <summary>
  /// Grid version of the seed handler: the same earlier-claim rule, keyed by cell index and layer
  /// id.
  /// </summary>
  [PunRPC]
  void RPCBuiltOnNode(double time, int playerId, int teamId, int uniqueId, int index, int layerId, int iType)
  {
    Tower.Type tType = (Tower.Type) iType;
    TowerNode node = GetTowerNode(layerId, index);
    if (node == null)
      return;
    //canceling own tower if time is smaller
    if (node.taken != null)
    {
      if (time < node.takenTime)
      {
        CancelTower(node.taken);
      } else {
        foreach (PhotonNet.PlayerInfo p in PhotonNet.players)
        {
          if (p.playerID == playerId)
          {
            photonView.RPC("RPCCancelOnNode", PhotonPlayer.Find(p.photonPlayerID), index, layerId);
          }
        }
        return;
      }
    }
    bool friendly = Player.localPlayer.teamID == teamId;
    BuiltTower bt = BuildTowerImpl(tType, node, playerId, friendly, true);
    if (bt == null)
      return;
    bt.tower.InitPersonal(playerId == Player.localPlayer.playerId, teamId, playerId);
    bt.tower.uniqueId = uniqueId;

    towersTable[uniqueId] = bt.towerShell;
  }

  /// <summary>
  /// Upgrades whatever occupies the cell; an empty or unknown cell is ignored.
  /// </summary>
  [PunRPC]
  void RPCUpdateOnNode(int index, int layerId, int playerId)
  {
    TowerNode node = GetTowerNode(layerId, index);
    if (node == null || node.taken == null)
      return;
    UpgradeTowerImpl(node.taken, playerId);
  }

  /// <summary>
  /// Seed version of the upgrade handler, with the same ignore rules.
  /// </summary>
  [PunRPC]
  void RPCUpdateOnSeed(int index, int playerId)
  {
    TowerSeed seed = GetTowerSeed(index);
    if (seed == null || seed.taken == null)
      return;
    UpgradeTowerImpl(seed.taken, playerId);
  }

  /// <summary>
  /// Removes the occupant locally without a store call and without forwarding.
  /// </summary>
  [PunRPC]
  void RPCCancelOnNode(int index, int layerId)
  {
    TowerNode node = GetTowerNode(layerId, index);
    if (node == null || node.taken == null)
      return;
    RemoveTower(node.taken);
  }

  /// <summary>
  /// Seed version of the cancel handler.
  /// </summary>
  [PunRPC]
  void RPCCancelOnSeed(int index)
  {
    TowerSeed seed = GetTowerSeed(index);
    if (seed == null || seed.taken == null)
      return;
    RemoveTower(seed.taken);
  }

  // for tutorial only!
  public static object[] Save()
  {
    // Snapshot of all towers as nested object arrays for LoadImpl.
    return This.SaveImpl();
  }

  /// <summary>
  /// Replaces the current towers with a snapshot from Save.
  /// </summary>
  public static void Load(object[] data)
  {
    This.LoadImpl(data);
  }

  public object[] SaveImpl()
  {
    object[] param = new object[towers.Count];
    for (int i = 0; i < towers.Count; i++)
    {
      // Layout: owner, team, id, node or seed index or position, layer id (nodes only, otherwise
      // null), and type.
      object[] singleTower = new object[6];
      singleTower[0] = towers[i].tower.playerId;
      singleTower[1] = towers[i].tower.teamId;
      singleTower[2] = towers[i].tower.uniqueId;
      // a tower on a seed keeps its seed index, one on a free point its position
      if (towers[i].towerNode != null)
      {
        singleTower[3] = towers[i].towerNode.index;
        singleTower[4] = towers[i].towerNode.layerUniqyeId;
      }
      else if (towers[i].towerSeed != null)
        singleTower[3] = towers[i].towerSeed.index;
      else
        singleTower[3] = towers[i].towerShell.transform.position;
      singleTower[5] = (int)towers[i].tower.towerType;
      param[i] = singleTower;
    }
    return param;
  }

  /// <summary>
  /// Rebuilds each saved tower through the RPC handlers with time 0 and clears its building time
  /// base value.
  /// </summary>
  public void LoadImpl(object[] data)
  {
    // Clearing first leaves every slot free, so the time-0 claims meet no conflict.
    RemoveAllTowers();
    foreach (object[] b in data)
    {

      // A layer id marks a node; otherwise an int in slot 3 means a seed and anything else a
      // position.
      if (b[4] != null)
        RPCBuiltOnNode(
          0, 
          (int)b[0], 
          (int)b[1], 
          (int)b[2], 
          (int)b[3], 
          (int)b[4], 
          (int)b[5]);      
      else if (b[3] is int)
        RPCBuiltOnSeed(0, (int)b[0], (int)b[1], (int)b[2], (int)b[3], (int)b[5]);
      else
        RPCBuiltOnPoint(0, (int)b[0], (int)b[1], (int)b[2], (Vector3)b[3], (int)b[5]);

      // Relies on the handler above having registered the saved id in towersTable.
      GameObject ba = FindTower((int)b[2]);
      ba.GetComponentInChildren<Tower>().buildingTime.baseValue = 0f;
    }
  }

}
