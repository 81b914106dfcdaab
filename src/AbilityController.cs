/*
 * Runs a unit's abilities. It instantiates each ability prefab as a child and checks rage, each
 * ability's own cooldown and a shared global cooldown. It then either casts at once or opens a
 * timed precast, which Update completes or movement input interrupts. Each local cast, new
 * precast, interrupt and removal is mirrored to other clients: player objects use Photon RPCs, and
 * AI enemies use AIManager.RPC with a flat parameter array. Receivers act only when the incoming
 * precast id matches the one they hold. Received precasts are marked fake, so they show effects
 * but never fire the ability locally.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbilityController : Photon.MonoBehaviour {
    /// <summary>
    /// Raised by CastImplementation before rage is spent and the ability fires, with localOnly
    /// passed through from the cast request.
    /// </summary>
    public delegate void OnCast(Ability ab, bool localOnly);
    
    public OnCast onCast;
	
	/// <summary>
	/// Copied from AffectorsReceiver in Awake and handed to the FX bank in Start, so Awake must run
	/// first; stays null when no AffectorsReceiver is present.
	/// </summary>
	protected FXOptionsBank.TypedPosition[] fxPositions;
    
    /// <summary>
    /// Describes the precast in progress; at most one is held in currentPrecastInfo at a time.
    /// </summary>
    public class PrecastInfo {
        public string precastId; //Player.localPlayer.id + counter (Player 1 123 -> ((string)123) onlyServerConvert);
        /// <summary>
        /// Shared by all instances and only increases, so the ids one client creates differ; e.g.
        /// player 3's second precast gets "3 2".
        /// </summary>
        private static int IdCounter = 0;
        
        public string abilityId;
        
        public float startTime;
        public float endTime;
        
        public bool localOnly;
        /// <summary>
        /// Set on precasts received from another client; Update skips them, and InterruptPrecast
        /// and InterruptPrecastImpl leave their local state and cooldown alone.
        /// </summary>
        public bool itsFake;
        
        /// <summary>
        /// Builds the id from Player.localPlayer, so a local player must exist whenever a
        /// PrecastInfo is created, including remote ones whose id is then overwritten.
        /// </summary>
        public PrecastInfo() {
            precastId = GetUniqId();
        }
        
        public PrecastInfo(string abilityId, float startTime, float endTime, bool localOnly){
            precastId = GetUniqId();
            this.abilityId = abilityId;
            this.startTime = startTime;
            this.endTime = endTime;
            this.localOnly = localOnly;
        }
        
        private string GetUniqId() {
            return Player.localPlayer.playerId + " " + (++IdCounter);
        }
    }
    /// <summary>
    /// Each template's ability field is filled in Start; lookups made before Start see null
    /// abilities.
    /// </summary>
    public AbilityTemplate[] abilities;
    public SoundsChannel soundsChanel;
    
    /// <summary>
    /// Null when no precast runs; both Cast overloads and PressedToCast refuse new casts while it
    /// is set.
    /// </summary>
    private PrecastInfo currentPrecastInfo;
    /// <summary>
    /// Aim captured when a local precast starts; LateUpdate turns the unit toward it while any
    /// precast exists and the vector is non-zero.
    /// </summary>
    private Vector3 precastDir;
    
    private PlayerInputController playerImpCtrl;
	
	protected FXOptionsBank _visualOptionsBankInstance;
    
    private IInvisible _iinvisible;
	
    public static AbilityController This;
    
    public float globalCoolDown = 1;
    /// <summary>
    /// Time.time at which the shared lockout of globalCoolDown seconds ends.
    /// </summary>
    protected float _nextGlobalCoolDownTime;
    
    public PrecastInfo GetPrecastInfo(){
        return currentPrecastInfo;
    }
    
    /// <summary>
    /// Sends an already computed cast to other clients and does nothing in offline mode. AI enemies
    /// flatten the direction, position and rotation into floats, in the order AIRPCCast reads them
    /// back.
    /// </summary>
    public void RemoteCast(string abilityId, Vector3 castDir, 
                           List<int> enemiesInCircle, List<int> enemyTypesInCircle, 
                           List<int> enemiesInSector, List<int> enemyTypesInSector){
        if (PhotonNetwork.offlineMode) {
            return;
        }
        
        if (Player.IsPlayer(gameObject)) {
            photonView.RPC(
                    "PlayerRPCCast",
                    PhotonTargets.Others,
                    abilityId,
                    castDir,
                    enemiesInCircle.ToArray(),
                    enemyTypesInCircle.ToArray(),
                    enemiesInSector.ToArray(),
                    enemyTypesInSector.ToArray(),
                    transform.position,
                    transform.rotation
                );
        }else{
            int uid = GetComponent<AIEnemy>().uniqueId;
            AIManager.RPC("AIRPCCast", uid,
                          abilityId,
                          castDir.x,
                          castDir.y,
                          castDir.z,
                          enemiesInCircle.ToArray(),
                          enemyTypesInCircle.ToArray(),
                          enemiesInSector.ToArray(),
                          enemyTypesInSector.ToArray(),
                          transform.position.x,
                          transform.position.y,
                          transform.position.z,
                          transform.rotation.x,
                          transform.rotation.y,
                          transform.rotation.z,
                          transform.rotation.w
                         );
        }
    }
    
    
    /// <summary>
    /// Replays a remote cast. It first snaps the unit to the sender's position (through the
    /// Navigator when present) and rotation, then fires the ability with the sender's target lists
    /// between the two cast FX phases.
    /// </summary>
    private void RPCCast(string abilityId, Vector3 castDir, 
                        int[] enemiesInCircle, int[] enemyTypesInCircle,
                        int[] enemiesInSector, int[] enemyTypesInSector,
                        Vector3 pos, Quaternion rot){
        
        Navigator navi = GetComponent<Navigator>();
        if (navi != null) {
            navi.TeleportTo(pos);
        }else{
            transform.position = pos;
        }
        transform.rotation = rot;
        
        Ability ab = Find(abilityId);
        if (ab != null) {
            CastFxNAnimation(ab, AbilityController.FxPhase.BeforeAbilityStart);
            ab.Cast(enemiesInCircle, enemyTypesInCircle, enemiesInSector, enemyTypesInSector, castDir, true);
            CastFxNAnimation(ab, AbilityController.FxPhase.AfterAbilityStart);
        }else{
            Debug.LogError("Failed to find ability to cast " + abilityId);
        }
    }
    
    /// <summary>
    /// Index layout must match RemoteCast's AIManager.RPC call: 0 id, 1–3 direction, 4–7 target
    /// arrays, 8–10 position, 11–14 rotation as x, y, z, w.
    /// </summary>
    private void AIRPCCast(object[] parameters) {
        string abilityId = parameters[0] as string;
        Vector3 castDir = new Vector3((float)parameters[1], (float)parameters[2], (float)parameters[3]);

        int[] enemiesInCircle = (int[])parameters[4];
        int[] enemyTypesInCircle = (int[])parameters[5];
        int[] enemiesInSector = (int[])parameters[6];
        int[] enemyTypesInSector = (int[])parameters[7];
        
        Vector3 pos = new Vector3((float)parameters[8], (float)parameters[9], (float)parameters[10]);
        Quaternion rot = new Quaternion((float)parameters[11], (float)parameters[12], (float)parameters[13], (float)parameters[14]);
        
        RPCCast(abilityId, castDir, enemiesInCircle, enemyTypesInCircle, 
                enemiesInSector, enemyTypesInSector, pos, rot);
    }

    [PunRPC]
    private void PlayerRPCCast(string abilityId, Vector3 castDir, 
                               int[] enemiesInCircle, int[] enemyTypesInCircle,
                               int[] enemiesInSector, int[] enemyTypesInSector,
                              Vector3 pos, Quaternion rot){
        RPCCast(abilityId, castDir, enemiesInCircle, enemyTypesInCircle, 
                enemiesInSector, enemyTypesInSector, pos, rot);
    }

    /// <summary>
    /// Linear search that skips templates whose ability is not yet set; returns null when nothing
    /// matches.
    /// </summary>
    public Ability Find(string abilityId){
        foreach(AbilityTemplate t in abilities) {
            if (t.ability != null && t.ability.abilityId == abilityId){
				return t.ability;
			}
        }
        return null;
    }

    void Awake(){
        AffectorsReceiver ar = GetComponent<AffectorsReceiver>();
        if (ar != null)
        {
            fxPositions = ar.fxPositions;
        }
    }
    
    // Use this for initialization
	void Start () 
		{
		// Each prefab is instantiated under this unit. An ability without an id gets the prefab
		// name, so the ids used by lookups and sent over the network are never empty.
		foreach (AbilityTemplate t in abilities)
			{
			GameObject go = Instantiate(t.abilityPrefab) as GameObject;
			
			go.transform.parent = gameObject.transform;
			
			Ability ab = go.GetComponent<Ability>();
			if (string.IsNullOrEmpty(ab.abilityId))
				{
				Debug.Log("Ability: Hasn't ID: " + t.abilityPrefab.name);
				ab.abilityId = t.abilityPrefab.name;
				}
			ab.abilityOwner = gameObject;

			t.ability = ab;
			}

		// CastFxNAnimation reads isFogOfWarInvisible from this component on every phase.
		_iinvisible = GetComponent(typeof(IInvisible)) as IInvisible;
			
        _visualOptionsBankInstance = GetComponentInChildren<FXOptionsBank>();
        if (_visualOptionsBankInstance != null)
        {
            _visualOptionsBankInstance.InitAbilities(fxPositions, this.transform, this.GetComponentInChildren<Animator>());
        }
        playerImpCtrl = GetComponentInChildren<PlayerInputController>();
    }
    
    /// <summary>
    /// Drives local precasts only. Once Time.time reaches endTime the ability is cast and the
    /// precast removed. Before that, move input interrupts abilities flagged interruptByMove,
    /// unless disableMoveInputOnce suppresses the input.
    /// </summary>
    void Update(){
        if (currentPrecastInfo == null || currentPrecastInfo.itsFake) {
            return;
        }

        if (Time.time >= currentPrecastInfo.endTime){
            Ability ab = GetAbility(currentPrecastInfo.abilityId);

            CastImplementation(ab, currentPrecastInfo.localOnly);
            RemovePrecast();
        }else{
            if (playerImpCtrl != null && playerImpCtrl.hasMoveInput && !playerImpCtrl.disableMoveInputOnce) {
                Ability ab = GetAbility(currentPrecastInfo.abilityId);
                if (ab.interruptByMove) {
                    InterruptPrecast();
                }
            }   
        }
    }
    
    /// <summary>
    /// Runs after Update so the precast facing overrides other rotation set in that frame.
    /// </summary>
    void LateUpdate() {
        if (currentPrecastInfo != null && precastDir.magnitude > 0.0) {
            BehaviourCtrl bCtrl = GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;

            bCtrl.LookAt(precastDir);
        }
    }
    
    /// <summary>
    /// Gives the affector an id derived from the owner's BehaviourCtrl id and adds it to the
    /// receiver. Returns that id, or -1 when the owner has no BehaviourCtrl or the receiver rejects
    /// the affector.
    /// </summary>
    public static long CastAffector(AffectorsReceiver ar, Affector aff, GameObject owner){
        BehaviourCtrl bCtrl = owner.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
        if (bCtrl == null){
            Debug.LogError("Failed to cast affector. Owner doesn't have the BehaviourCtrl");
            return -1;
        }
        aff.id = Ability.GetAffectorId(bCtrl.id);
        if (ar.AddAffector(aff, owner)){//own posibility to have two similar affectors for one plyer...
            return aff.id;
        }else{
            return -1;
        }
    }
    
    /// <summary>
    /// Unlike Find, reads every template's ability without a null check, so it belongs after Start;
    /// returns null when no id matches.
    /// </summary>
    public Ability GetAbility(string id){
        foreach(AbilityTemplate t in abilities) {
            if (t.ability.abilityId == id){
                return t.ability;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Ignored while a precast runs. A press is forwarded only when CanCast passes, while a release
    /// is always forwarded so the ability sees the button go up.
    /// </summary>
    public void PressedToCast(string id, bool pressed)
    {
        if (currentPrecastInfo != null)
        {
            return;
        }
        var ability = GetAbility(id);
        if (CanCast(ability) || !pressed)
            ability.OnEventPressed(pressed);
    }
    
    /// <summary>
    /// Local cast entry: also refuses abilities with presedWhenCoolDown set, and always passes
    /// localOnly as false.
    /// </summary>
    public void Cast(string abilityId){
        if (currentPrecastInfo != null){
            return;
        }
        Ability ab = GetAbility(abilityId);

        if (CanCast(ab) && !ab.presedWhenCoolDown){
            if (ab.precastTime > 0){
                // End time adds the ping in seconds plus 0.1 s; e.g. precastTime 1.5 with 80 ms
                // ping ends 1.68 s from now.
                NewPrecast(abilityId, Time.time, Time.time + ab.precastTime + PhotonNetwork.GetPing()/1000.0f + 0.1f, false);
            }else{
                CastImplementation(ab, false);            
            }
        }
    }
    /// <summary>
    /// Skips CanCast and presedWhenCoolDown and logs unknown ids; AffectorCharge fires its
    /// collision abilities through this overload.
    /// </summary>
    public void Cast(string abilityId, bool localOnly)
    {
        if (currentPrecastInfo != null)
        {
            return;
        }
        Ability ab = Find(abilityId);
        if (ab != null) { 
            if (ab.precastTime > 0)
            {
                NewPrecast(abilityId, Time.time, Time.time + ab.precastTime + PhotonNetwork.GetPing()/1000.0f + 0.1f, localOnly);
            }
            else
            {
                CastImplementation(ab, localOnly);
            }
        }else{
            Debug.LogError("Failed to find ability " + abilityId);
        }
    }
    /// <summary>
    /// Shared firing path: notifies onCast, spends rage for players, then runs Ability.Cast between
    /// the before and after FX phases. The global cooldown starts here only for instant casts,
    /// because NewPrecast already started it for precasts.
    /// </summary>
    private void CastImplementation(Ability ab, bool localOnly){
        if (onCast != null) {
            onCast(ab, localOnly);
        }
        
        if (Player.IsPlayer(gameObject)){
            gameObject.GetComponent<Player>().rage -= ab.rageCost;
        }
        CastFxNAnimation(ab, AbilityController.FxPhase.BeforeAbilityStart);
        ab.Cast(localOnly);
        CastFxNAnimation(ab, AbilityController.FxPhase.AfterAbilityStart);
        if (ab.precastTime <= 0 && !ab.ignoreGlobalCoolDown){
            _nextGlobalCoolDownTime = Time.time + globalCoolDown;
        }
        
    }    
    
    /// <summary>
    /// Opens and announces a local precast. The RPC carries the network start time and the length
    /// rather than local times, so receivers rebuild the timing on their own clock. It may also
    /// lock movement input, records the aim, pauses player attacks until RemovePrecast, and starts
    /// the global cooldown unless the ability ignores it.
    /// </summary>
    private void NewPrecast(string abilityId, float startTime, float endTime, bool localOnly){
        CastFxNAnimation(abilityId, AbilityController.FxPhase.BeforePrecastStart);
        currentPrecastInfo = new PrecastInfo(abilityId, startTime, endTime, localOnly);

        if (Player.IsPlayer(gameObject)){
            photonView.RPC("PlayerRPCNewPrecast", PhotonTargets.Others, currentPrecastInfo.precastId, 
                           abilityId, PhotonNetwork.time, endTime - startTime, localOnly);
        }else {
            int uid = GetComponent<AIEnemy>().uniqueId;
            AIManager.RPC("AIRPCNewPrecast", uid, currentPrecastInfo.precastId, 
                           abilityId, PhotonNetwork.time, endTime - startTime, localOnly);
        }

        Ability ab = Find(abilityId);

        if (playerImpCtrl != null && ab.stopMovment){
            playerImpCtrl.disableMoveInputOnce = true;
        }
        
        precastDir = ab.currentCastDir;
        
        CastFxNAnimation(abilityId, AbilityController.FxPhase.AfterPrecastStart);
        
        if (Player.IsPlayer(gameObject)){
            var trackController = GetComponent(typeof(BehaviourCtrl)) as BehaviourCtrl;
            trackController.StopAttack();
        }
        if (!ab.ignoreGlobalCoolDown)
        {
            _nextGlobalCoolDownTime = Time.time + globalCoolDown;
        }

    }
    /// <summary>
    /// Index layout: 0 precast id, 1 ability id, 2 network start time as double, 3 length, 4
    /// localOnly.
    /// </summary>
    private void AIRPCNewPrecast(object[] parameters) {
        string precastId = parameters[0] as string;
        string abilityId = parameters[1] as string;
        double serverStartTime = (double)parameters[2];
        float precastLength = (float)parameters[3];
        bool localOnly = (bool)parameters[4];
        
        RPCNewPrecastImpl(precastId, abilityId, serverStartTime, precastLength, localOnly);
    }
    [PunRPC]
    private void PlayerRPCNewPrecast(string precastId, string abilityId, 
                               double serverStartTime, float precastLength, bool localOnly){
        RPCNewPrecastImpl(precastId, abilityId, serverStartTime, precastLength, localOnly);
    }
    
    /// <summary>
    /// Rebuilds a remote precast on the local clock. E.g. one sent 0.2 s ago with length 1.5 gets
    /// startTime now−0.2 and endTime now+1.3. The sender's id replaces the generated one, so later
    /// interrupt and remove messages match. An existing precast is overwritten and only logged.
    /// </summary>
    private void RPCNewPrecastImpl(string precastId, string abilityId, double serverStartTime, float precastLength, bool localOnly){
        if (currentPrecastInfo != null){
            Debug.Log("New Precast, When Exist previus.");
        }
        CastFxNAnimation(abilityId, AbilityController.FxPhase.BeforePrecastStart);
        float castPassed = (float)(PhotonNetwork.time - serverStartTime);
        
        float startTime = Time.time - castPassed;
        float endTime = startTime + precastLength;
        
        currentPrecastInfo = new PrecastInfo(abilityId, startTime, endTime, localOnly);
        currentPrecastInfo.precastId = precastId;
        currentPrecastInfo.itsFake = true;
        
        CastFxNAnimation(abilityId, AbilityController.FxPhase.AfterPrecastStart);
    }

    /// <summary>
    /// Broadcasts the interrupt first. For a fake precast nothing changes locally; it ends when the
    /// owner's own message arrives. With cooldownAbility true, a real precast's ability starts its
    /// cooldown.
    /// </summary>
    public void InterruptPrecast(bool cooldownAbility = false){
        if (currentPrecastInfo == null){
            return;
        }
        if (Player.IsPlayer(gameObject)){
            photonView.RPC("PlayerRPCInterruptPrecast", PhotonTargets.Others, 
                           currentPrecastInfo.precastId, cooldownAbility);
        }else {
            int uid = GetComponent<AIEnemy>().uniqueId;
            AIManager.RPC("AIRPCInterruptPrecast", uid, currentPrecastInfo.precastId, cooldownAbility);
        }
        if (currentPrecastInfo.itsFake) {
            return;
        }
        InterruptPrecastImpl(cooldownAbility);
    }

    private void AIRPCInterruptPrecast(object[] parameters) {
        string precastId = parameters[0] as string;
        bool cooldownAbility = (bool)parameters[1];
        
        RPCInterruptPrecastImpl(precastId, cooldownAbility);
    }

    [PunRPC]
    private void PlayerRPCInterruptPrecast(string precastId, bool cooldownAbility){
        RPCInterruptPrecastImpl(precastId, cooldownAbility);
    }

    /// <summary>
    /// Acts only on a matching id, so messages about an older precast are ignored.
    /// </summary>
    private void RPCInterruptPrecastImpl(string precastId, bool cooldownAbility) {
        if (currentPrecastInfo != null && currentPrecastInfo.precastId == precastId) {
            InterruptPrecastImpl(cooldownAbility);
        }
    }
    
    private void InterruptPrecastImpl(bool cooldownAbility) {
        if (cooldownAbility && currentPrecastInfo != null && !currentPrecastInfo.itsFake){ 
            Ability ab = GetAbility(currentPrecastInfo.abilityId);
            
            ab.StartCooldown();
        }
        
        RemovePrecast(true);
    
    }

    /// <summary>
    /// Tells other clients, resumes player attacks paused in NewPrecast, then clears local state;
    /// logs and returns when no precast exists.
    /// </summary>
    private void RemovePrecast(bool itsInterrupt = false){
        if (currentPrecastInfo == null){
            Debug.Log("Removing does not exist precast!");
            return;
        }
        if (Player.IsPlayer(gameObject)){
            photonView.RPC("PlayerRPCRemovePrecast", PhotonTargets.Others, currentPrecastInfo.precastId, itsInterrupt);
        }else{
            int uid = GetComponent<AIEnemy>().uniqueId;
            AIManager.RPC("AIRPCRemovePrecast", uid, currentPrecastInfo.precastId, itsInterrupt);
        }

        if (Player.IsPlayer(gameObject)){
            var trackController = GetComponent(typeof(BehaviourCtrl)) as BehaviourCtrl;
            trackController.ResumeAttack();
        }
        RemovePrecastImpl(itsInterrupt);
    }  

    private void AIRPCRemovePrecast(object[] parameters) {
        string precastId = parameters[0] as string;
        bool itsInterrupt = (bool)parameters[1];
        
        RPCRemovePrecastImpl(precastId, itsInterrupt);
    }

    [PunRPC]
    private void PlayerRPCRemovePrecast(string precastId, bool itsInterrupt){
        RPCRemovePrecastImpl(precastId, itsInterrupt);
    }

    /// <summary>
    /// Matching id required, as with interrupts.
    /// </summary>
    private void RPCRemovePrecastImpl(string precastId, bool itsInterrupt){
        if (currentPrecastInfo != null && currentPrecastInfo.precastId == precastId){
            RemovePrecastImpl(itsInterrupt);
        }
    }

    /// <summary>
    /// Only interrupts run AfterPrecastEnd, which stops the precast animation and sound; a
    /// completed precast skips it because its ability was just cast. Clearing also releases the
    /// movement lock.
    /// </summary>
    private void RemovePrecastImpl(bool itsInterrupt){
        if (itsInterrupt){
            CastFxNAnimation(currentPrecastInfo.abilityId, AbilityController.FxPhase.AfterPrecastEnd);
        }
        currentPrecastInfo = null;

        if (playerImpCtrl != null){
            playerImpCtrl.disableMoveInputOnce = false;
        }
    }
    
    public bool CanAffordCast(string id){
        Ability ab = GetAbility(id);
        return CanCast(ab);
    }

    /// <summary>
    /// Disabled or respawning players can never cast. The local player also needs rage covering
    /// rageCost and zero on both the ability's cooldown and the global cooldown. Remote players and
    /// all non-players always pass.
    /// </summary>
    public bool CanCast(Ability ab){
        if (Player.IsPlayer(gameObject))
        {
            Player player = gameObject.GetComponent<Player>();
            if (!player.enabled || player.disabled || player.IsRespawning())
                return false;
            if (Player.IsLocalPlayer(gameObject))
            {
                return player.CurrentRage() >= ab.rageCost && ab.curCoolDownTime <= 0 && GlobalCoolDownTime <= 0;
            }
            return true;

        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Seconds left of the global cooldown, clamped at zero once it has passed.
    /// </summary>
    public float GlobalCoolDownTime
    {
        get { return Mathf.Clamp(_nextGlobalCoolDownTime - Time.time,  0, float.MaxValue);}
    }
    
    protected enum FxPhase{
        BeforePrecastStart = 0,
        AfterPrecastStart = 100,
        BeforePrecastEnd = 200,
        AfterPrecastEnd = 300,
        BeforeAbilityStart = 400,
        AfterAbilityStart = 500
    }
    
    protected void CastFxNAnimation(Ability ab, AbilityController.FxPhase phase){
        CastFxNAnimation(ab.abilityId, phase);
    }
    /// <summary>
    /// Runs one phase. It first triggers the matching FX option from the bank, then the template's
    /// animation and sound. Precast phases use the precast clip and sound, ability phases use the
    /// cast ones, and end phases stop them instead. Exceptions are logged, not rethrown, so the
    /// calling cast continues.
    /// </summary>
    protected void CastFxNAnimation(string abilityId, AbilityController.FxPhase phase) 
    {
        try
        {
            bool invisible = _iinvisible.isFogOfWarInvisible;
            FXOptionsBank.AbilityOption lOption = null;
            if (_visualOptionsBankInstance != null)
            {
                lOption = _visualOptionsBankInstance.GetOption(abilityId);
            }
            if (lOption != null)
            {
                switch (phase)
                {
                    case FxPhase.BeforePrecastStart:
                        lOption.OnCreation(invisible, FXOptionsBank.AbilityOption.AbilityFxOptions.CreationTime.BeforePrecastStart);
                        break;
                    case FxPhase.AfterPrecastStart:
                        lOption.OnCreation(invisible, FXOptionsBank.AbilityOption.AbilityFxOptions.CreationTime.AfterPrecastStart);
                        break;
                    case FxPhase.BeforeAbilityStart:
                        lOption.OnCreation(invisible, FXOptionsBank.AbilityOption.AbilityFxOptions.CreationTime.BeforeAbility);
                        break;
                    case FxPhase.AfterAbilityStart:
                        lOption.OnCreation(invisible, FXOptionsBank.AbilityOption.AbilityFxOptions.CreationTime.AfterAbility);
                        lOption.OnAfterEnd(invisible); //we don't have attackEnd event from another place so we call it here
                        break;
                }   
            }

            // Only the first template with the id is used; every branch returns after handling it.
            foreach (AbilityTemplate ab in abilities){
                if (ab.ability.abilityId == abilityId){
                    string animName = string.Empty;
                    AudioClip souldClip = null;
                    switch(phase){
                        case FxPhase.BeforePrecastStart:
                        case FxPhase.AfterPrecastStart:
                            animName = ab.preCastAnimation;
                            souldClip = ab.precastSound;
                            break;
                        case FxPhase.BeforeAbilityStart:
                        case FxPhase.AfterAbilityStart:
                            animName = ab.castAnimation;
                            souldClip = ab.castSound;
                            break;
                        case FxPhase.BeforePrecastEnd:
                        case FxPhase.AfterPrecastEnd:
                            if (!string.IsNullOrEmpty(ab.preCastAnimation)){
                                if (Player.IsPlayer(gameObject)){
                                    gameObject.GetComponent<PlayerAnimationBase>().BreakCast();
                                }else{
                                    GetComponentInChildren<MeleeAnimation>().StopAnim(ab.preCastAnimation);
                                }
                            }
                            // Stops the channel only when this ability has a precast sound.
                            if (soundsChanel != null && ab.precastSound != null){
                                soundsChanel.Stop();
                            }
                            return;
                    }
                    if (!string.IsNullOrEmpty(animName)){
                        if (Player.IsPlayer(gameObject)){
                            gameObject.GetComponent<PlayerAnimationBase>().PlayAnim(animName);
                        }else{
                            GetComponentInChildren<MeleeAnimation>().PlayAnim(animName);
                        }
                    }
                    if (soundsChanel != null && souldClip != null){
                        soundsChanel.Play(souldClip);
                    }
                    return;
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
    }
}
