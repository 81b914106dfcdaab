/*
 * A one-shot explosive tower. Once built, a targetable unit entering or staying in its trigger
 * arms it, and after a delay it deals distance-scaled damage to every damageable player and wave
 * enemy, then kills its own unit. After building it hides itself from clients whose local player
 * is on another team, and arming reveals it again. Damage values are leveling floats bound to the
 * owner's player id and scaled by damageModifier.
 */
using UnityEngine;
using System.Collections.Generic;

public class TowerBomb : MonoBehaviour
{

    //parameters
    public LevelingFloat maxDamage, minDamage;
    /// <summary>
    /// Seconds between arming and detonation, leveled per owner.
    /// </summary>
    public LevelingFloat explosionDelay = new LevelingFloat(1);

    /// <summary>
    /// Blast radius: damage falls linearly from maxDamage at the centre to minDamage at this
    /// distance, and nothing is dealt beyond it.
    /// </summary>
    public float distance = 1;
    public bool showHealthBar;
    public bool debugDrawing;
    public Color debugColor = new Color(1, 1, 1, 0.5f);

    [HideInInspector]
    public float damageModifier = 1;

    /// <summary>
    /// explode is set on arming and exploaded once damage has been dealt; the second flag guards
    /// against detonating twice.
    /// </summary>
    protected bool explode;
    protected bool exploaded;
    /// <summary>
    /// Time.time at which Update triggers Explode.
    /// </summary>
    protected float explodeTime;

    protected Tower _myTower;

    private UnitBase ownerUnit;

    // Start
    void Start()
    {
        _myTower = GetComponent<Tower>();
        // ownerUnit must be found before InitLeveling, which reads its playerId.
        ownerUnit = UnitBase.Find(gameObject);

        // InitLeveling
        InitLeveling();

        // Trap not hidden by default
        UnHide();

        // The bomb is shown first. Hiding for other teams waits until building finishes: it runs
        // at once if the tower is already built, otherwise through the tower's isBuilded callback.
        if (_myTower.IsBuilded())
        {
            // IsBuilded
            IsBuilded();
        }
        else
        {
            _myTower.isBuilded = IsBuilded;
        }
    }

    // InitLeveling
    private void InitLeveling()
    {
        maxDamage.playerId = ownerUnit.playerId;
        minDamage.playerId = ownerUnit.playerId;
        explosionDelay.playerId = ownerUnit.playerId;
    }

    // Is Builded
    private void IsBuilded()
    {
        // Hidden only when the tower's team differs from the local player's, so each client hides
        // just the other team's bombs.
        if (_myTower.teamId != Player.localPlayer.teamID)
        {
            Hide();
        }
    }

    // Update
    void Update()
    {
        // Checked every frame once armed; Explode returns early if it has already run.
        if (explode && Time.time > explodeTime)
            Explode();

    }

    // DebugDraw
    void OnDrawGizmos()
    {
        if (debugDrawing)
        {
            Gizmos.color = debugColor;
            Gizmos.DrawSphere(transform.position, distance);
        }
    }

    void DoDmg(UnitBase target, Vector3 explPos, Vector3 targetPos)
    {
        Vector3 explPosXZ = targetPos; // targetPos
        explPosXZ.y = 0;
        float dist = Vector3.Distance(explPos, explPosXZ);
        // Example: with distance 4, a target 1 away gives a lerp value of 0.25, so damage lies a
        // quarter of the way from maxDamage to minDamage. At 4.1 away the value is 1.025 and no
        // damage is dealt.
        float lerpValue = dist / distance;
        if (lerpValue <= 1)
            target.Damage(Mathf.Lerp(maxDamage, minDamage, lerpValue) * damageModifier, ownerUnit);
    }

    // Hide
    public void Hide()
    {
        Health health = Health.FindHealth(gameObject);

        // Hide Health Bar
        if (health != null && showHealthBar)
        {
            health.SetDrawHealth(false);
        }

        // Hide Visibility
        Renderer[] objRenderers = GetComponentsInChildren<Renderer>();
        if (objRenderers != null)
        {
            foreach (Renderer r in objRenderers)
            {
                r.enabled = false;
            }
        }

        // Hide Minimap Icon
        _myTower.showOnMinimap = false;
    }

    // Unhide
    public void UnHide()
    {
        Health health = Health.FindHealth(gameObject);

        // Show Health Bar
        if (health != null && showHealthBar)
        {
            health.SetDrawHealth(true);
        }

        // Show Visibility
        Renderer[] objRenderers = GetComponentsInChildren<Renderer>();
        if (objRenderers != null)
        {
            foreach (Renderer r in objRenderers)
            {
                r.enabled = true;
                // Revealed bombs whose health belongs to a team other than the local player's are
                // tinted red.
                if (health != null && health.teamId != Player.localPlayer.teamID)
                {
                    r.material.color = Color.red;
                }
            }
        }

        // Show Minimap Icon
        _myTower.showOnMinimap = true;
    }

    public void Explode()
    {
        if (exploaded) return;

        Vector3 targetPos = transform.position;
        targetPos.y = 0;
        // Players are damaged first, then every live enemy in every wave, each only if
        // CanDamageFrom allows the owner to hurt it.
        foreach (GameObject go in Player.allPlayers)
        {
            UnitBase unit = UnitBase.Find(go);

            if (unit.CanDamageFrom(ownerUnit))
            {
                DoDmg(unit, transform.position, go.transform.position);
            }
        }
        List<Wave> waves = WaveController.GetWaves();
        for (int w = 0; w < waves.Count; w++)
        {
            Wave wave = waves[w];
            if (wave == null)
                continue;
            List<Wave.Enemy> enemys = wave.GetEnemies();
            for (int i = 0; i < enemys.Count; i++)
            {
                Wave.Enemy enemy = enemys[i];
                if (enemy == null)
                {
                    continue;
                }

                // Skips entries whose GameObject has been destroyed, because Unity's null
                // comparison also matches destroyed objects.
                if (enemy.go == null)
                {
                    continue;
                }

                AIEnemy aIEnemy = enemy.aiEnemy;
                var unit = aIEnemy.unit;

                if (!unit.CanDamageFrom(ownerUnit))
                {
                    continue;
                }

                DoDmg(unit, transform.position, enemy.go.transform.position);
            }
        }

        // Set before the owner is killed, so any later call returns at once.
        exploaded = true;
        // The bomb removes itself by killing its own unit.
        ownerUnit.health.Kill();
    }

    public void InitExplode()
    {
        // Triggers while already armed are ignored, so the countdown starts from the first contact
        // only.
        if (explode) return;
        explode = true;
        explodeTime = Time.time + explosionDelay;
        // Revealing on arming makes the bomb visible to the other team during the delay.
        UnHide();
    }

    void OnTriggerEnter(Collider other)
    {
        // Contacts are ignored until building has finished.
        if (!_myTower.IsBuilded())
        {
            return;
        }

        if (explode)
            return;
        Health health = Health.FindHealth(other.gameObject);

        if (health == null)
            return;

        Health myHealth = GetComponentInChildren<Health>();

        // Arms only if the other object can be targeted by this bomb and the bomb is still alive.
        if (health.CanTargetingFrom(myHealth) && !myHealth.IsDead())
        {
            InitExplode();
        }
    }

    void OnTriggerStay(Collider other)
    {
        // Reusing the enter check means a unit already inside when the bomb finishes building
        // still arms it.
        OnTriggerEnter(other);
    }
}
