/*
 * Fires a physical projectile at the current target instead of dealing instant damage. There is no
 * range or visibility check here. SetTarget halts the agent so the unit shoots from where it
 * stands, turning toward the target only while its attack animation plays. Each shot spawns a
 * projectile at the fire point and gives it the owner, team, damage snapshot, aim point, speed,
 * target and lifetime, and the projectile then handles the hit itself.
 */
using UnityEngine;

public class RangeProjectileAttack : MeleeAttack
{
    public GameObject projectile;
    public Transform firePoint;
    public float projectileVelocity;
    public float rotationSpeed;
    public float flyingTime;

    /// <summary>
    /// Unlike the flat-distance attacks, this uses full 3D distance, including height.
    /// </summary>
    public override float GetAttackDistanceTo(Vector3 pos)
    {
        return Vector3.Distance(transform.position, pos);
    }

    public override void SetTarget(GameObject attack, GameObject stand)
    {
        base.SetTarget(attack, stand);
        // The agent is stopped right after the base sets the target, so the attacker holds its
        // position.
        agent.Stop();
    }

    public override void Attack()
    {
        if (disabled)
            return;


        if ( targetUnit == null )
            return;

        if (animCtr != null && animCtr.SameAttackIsPlaying())
            RotateToTarget();


        // The cooldown is 1 / attackFrequency. The shot time is recorded before spawning.
        if ( Time.time > lastAttackTime + 1.0f / attackFrequency )
        {
            lastAttackTime = Time.time;
            if (animCtr != null)
                animCtr.Attack();

            Vector3 targetPoint;
            Collider targetColl = targetUnit.GetComponentInChildren<Collider>();
            if (targetColl != null)
                targetPoint = targetColl.bounds.center;
            else
                targetPoint = attackTarget.transform.position;

            GameObject projectileObj = Spawner.Spawn(projectile, firePoint.position, Quaternion.identity);
            ProjectileBasic projComponent = projectileObj.GetComponent<ProjectileBasic>();
            projComponent.who = gameObject;
            projComponent.teamId = selfUnit.health.teamId;
            // The owner's group is copied only when the projectile prefab asks for it.
            if (projComponent.useOwnerGroup)
                projComponent.group = selfUnit.health.group;
            // Damage is fixed at spawn, so modifier changes during flight do not affect it.
            projComponent.damage = damage * damageModifier;
            projComponent.destination = targetPoint;
            projComponent.speed = projectileVelocity;
            projComponent.target = attackTarget;
            projComponent.lifeTime = flyingTime;
            projComponent.InitLeveling(selfUnit.playerId);

            PlayFx();
            PlaySounds();
            
        }


    }
}
