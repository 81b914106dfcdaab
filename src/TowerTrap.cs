/*
 * A reusable trap. When a targetable unit stays in its trigger and the cooldown has passed, it
 * runs a hit locally and also sends it by RPC keyed on the tower's uniqueId. Each hit damages
 * every damageable unit within distance, spawns an optional effect and uses up one of the
 * countOfHit charges, and the trap kills its own unit when the charges run out. The renderer turns
 * red after a hit and green once the cooldown has passed.
 */
using UnityEngine;

public class TowerTrap : MonoBehaviour
{
    //parameters
    public LevelingFloat maxDamage;
    public float distance = 1;
    public bool debugDrawing;
    public Color debugColor = new Color(1, 1, 1, 0.5f);

    [HideInInspector]
    public float damageModifier = 1;
    /// <summary>
    /// Seconds between hits, leveled per owner.
    /// </summary>
    public LevelingFloat coolDawn = new LevelingFloat(2);


    /// <summary>
    /// Charges left; each hit lowers its baseValue by one.
    /// </summary>
    public LevelingFloat countOfHit = new LevelingFloat(5);

    public GameObject contactEffect;

    /// <summary>
    /// Countdown to the next hit; Update keeps lowering it until it drops below zero.
    /// </summary>
    private float currentTime = 0;

    // DebugDraw
    void OnDrawGizmos()
    {
        if (debugDrawing)
        {
            Gizmos.color = debugColor;
            Gizmos.DrawSphere(transform.position, distance);
        }
    }

    // Hit
    public void Hit()
    {
        // A hit that arrives with no charges left only kills the trap.
        if (countOfHit <= 0)
        {
            GetComponentInChildren<Health>().Kill();
            return;
        }

        UnitBase owner = UnitBase.Find(gameObject);
        
        // Leveling is bound to the owner on every hit, because the owner is looked up here and not
        // cached.
        InitLeveling(owner.playerId);
        
        // Unlike the bomb, damage is a flat maxDamage × damageModifier with no distance falloff,
        // applied to every collider inside the sphere except the trap's own.
        Collider[] colliders = Physics.OverlapSphere(transform.position, distance);

        foreach (Collider c in colliders) {
            if (c.gameObject == gameObject) {
                continue;
            }
            
            var unitTarget = UnitBase.Find(c.gameObject);
            
            if (unitTarget == null || !unitTarget.CanDamageFrom(owner)) {
                continue;
            }

            unitTarget.Damage(maxDamage * damageModifier, owner);
        }

        if (contactEffect)
        {
            Spawner.Spawn(contactEffect, transform.position, new Quaternion(0, 0, 0, 0));
        }
        countOfHit.baseValue -= 1;
        // Example: with countOfHit at 5, the fifth hit brings it to 0 and the owner is killed.
        if (countOfHit <= 0)
        {
            owner.health.Kill();
        }
    }

    // InitLeveling
    private void InitLeveling(int playerId)
    {
        maxDamage.playerId = playerId;
        coolDawn.playerId = playerId;
        countOfHit.playerId = playerId;
    }

    // Update
    void Update()
    {
        // Once the countdown is below zero the trap turns green to show it is ready.
        if (currentTime >= 0)
        {
            currentTime -= Time.deltaTime;
        }
        else
        {
            GetComponentInChildren<Renderer>().material.color = Color.green;
        }
    }

    void OnTriggerStay(Collider other)
    {
        Health health = Health.FindHealth(other.gameObject);
        if (health == null)
            return;
        Health myHealth = GetComponentInChildren<Health>();

        if (health.CanTargetingFrom(myHealth) && !myHealth.IsDead())
        {
            // RPCOnTrapHit resets currentTime, so further stays are ignored until the cooldown
            // runs out again.
            if (currentTime <= 0)
            {
                // Aktualisierung auf alle Clients
                RPCOnTrapHit();
                TowersController.RPC("RPCOnTrapHit", GetComponent<Tower>().uniqueId);
            }
        }
    }

    // OntrapRPC
    void RPCOnTrapHit() {
       Hit();
        // Set after Hit, which has just bound coolDawn to the owner's player id.
        currentTime = coolDawn;

        // Red marks the cooldown; Update turns the trap green again when it is ready.
        GetComponentInChildren<Renderer>().material.color = Color.red;
    }
}
