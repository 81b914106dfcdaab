/*
 * Deals area damage when its own object dies. Start subscribes OnDeathDlg to the object's Health
 * death event, so it must run before that death. On a non-synched death, the handler walks wave
 * enemies, built towers, players and walls. Each one is passed to DoDmg, which measures
 * ground-plane distance from the explosion. Damage then falls linearly from maxDamage at the
 * centre to minDamage at `distance`, and is scaled by body-type multipliers.
 */
using System.Collections.Generic;
using UnityEngine;

public class Explosion : MonoBehaviour
{
    /// <summary>
    /// Per-body-type damage multipliers, applied in CalculateDamage.
    /// </summary>
    public FireCtrlBase.DamageMultiplierForBodyType[] bodyTypeMultipliers;
    /// <summary>
    /// Radius of the blast; targets farther than this on the ground plane take no damage.
    /// </summary>
    public float distance = 1f;
    public float maxDamage;
    public float minDamage;

    public bool debugDrawing;
    public Color debugColor = new Color(1f, 1f, 1f, 0.5f);

    public GameObject explosionParticle;

    private void OnDrawGizmos()
    {
        if(debugDrawing)
        {
            Gizmos.color = debugColor;
            Gizmos.DrawSphere(transform.position, distance);
        }
    }

    /// <summary>
    /// Multiplies damage by every entry whose body type matches the target's, so repeated entries
    /// compound: 1.5 and 2 for the same type give 3x. A null health or an empty array returns the
    /// damage unchanged.
    /// </summary>
    protected float CalculateDamage(Health targetHealth, float damage)
    {
        if (targetHealth != null && bodyTypeMultipliers != null && bodyTypeMultipliers.Length > 0)
        {
            GroupCtrl.BodyType bt = targetHealth.bodyType;
            foreach (FireCtrlBase.DamageMultiplierForBodyType dm in bodyTypeMultipliers)
            {
                if (dm.bodyType == bt)
                {
                    damage *= dm.multiplier;
                }
            }
        }
        return damage;
    }

    void Start()
    {
        Health health = Health.FindHealth(gameObject);

        if(health != null) 
            health.onDeathDelegat += OnDeathDlg;
    }

    /// <summary>
    /// Targets the source is not allowed to damage are skipped before any distance work.
    /// </summary>
    private void DoDmg(UnitBase target, UnitBase source, Vector3 explPos, Vector3 targetPos)
    {
        if(!target.CanDamageFrom(source)) 
            return;

        // The target is flattened to y = 0 just as the explosion position was in OnDeathDlg, so
        // height differences do not shrink the blast.
        Vector3 targetPos2 = targetPos;
        targetPos2.y = 0f;

        float currDist = Vector3.Distance(explPos, targetPos2);
        // Normalised distance: 0 at the centre, 1 at the edge of the radius.
        float distFactor = currDist / distance;

        if (distFactor <= 1f)
        {
            // With distance 4, a target 2 away gives distFactor 0.5, so Lerp(100, 20, 0.5) yields
            // 60 before multipliers.
            float damage = CalculateDamage(target.health, Mathf.Lerp(maxDamage, minDamage, distFactor));
            target.Damage(damage, source);
        }
    }

    void OnDeathDlg(GameObject killer, GameObject self, bool isSynchDeath = false)
    {
        // A synched death returns here, so it produces neither damage nor the particle effect.
        if(isSynchDeath) return;

        Vector3 explPos = transform.position;
        explPos.y = 0f;
        UnitBase sourceUnit = UnitBase.Find(self);

        //waves
        List<Wave> waves = WaveController.GetWaves();
        foreach(Wave wave in waves)
        {
            List<Wave.Enemy> enemies = wave.GetEnemies();
            foreach(Wave.Enemy enemy in enemies)
            {
                UnitBase[] units = UnitBase.FindAll(enemy.go);
                if(units != null)
                {
                    foreach(UnitBase target in units)
                    {
                        DoDmg(target, sourceUnit, explPos, enemy.go.transform.position);
                    }
                }
            }
        }
        //towers
        foreach(TowersController.BuiltTower tower in TowersController.towers)
        {
            // Towers are measured from their shell's position, not from the unit's own transform.
            DoDmg(tower.unit, sourceUnit, explPos, tower.towerShell.transform.position);
        }
        //player
        foreach (GameObject player in Player.allPlayers)
        {
            UnitBase target = UnitBase.Find(player);
            DoDmg(target, sourceUnit, explPos, player.transform.position);
        }
        // destructable walls
        foreach (GameObject wall in Walls.walls)
        {
            UnitBase target = UnitBase.Find(wall);

            // Walls are skipped outright when either side has no unit.
            if (target == null || sourceUnit == null)
                continue;

            DoDmg(target, sourceUnit, explPos, wall.transform.position);
        }

        // The effect is spawned at the unmodified position, keeping its original height.
        if (explosionParticle)
            Spawner.Spawn(explosionParticle, transform.position, new Quaternion(0f, 0f, 0f, 0f));
    }
}
