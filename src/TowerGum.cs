/*
 * Deals repeated area damage. While an object carrying an AIEnemy is in the trigger and the
 * cooldown has run out, Hit damages every wave enemy within distance, scaled by range, and then
 * spawns an optional effect. One countdown, lowered each frame, limits hits to one per coolDawn
 * seconds, however many enemies are inside.
 */
using UnityEngine;
using System.Collections.Generic;

public class TowerGum : MonoBehaviour
{

    //parameters
    public float maxDamage, minDamage;
    public float distance = 1;
    public bool debugDrawing;
    public Color debugColor = new Color(1, 1, 1, 0.5f);
    public float coolDawn = 2;


    public GameObject contactEffect;

    /// <summary>
    /// Seconds left until the next hit is allowed. It starts at 0, so the first contact hits at
    /// once, and it keeps falling below zero while idle.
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

    void DoDmg(UnitBase target, UnitBase owner, Vector3 explPos, Vector3 targetPos)
    {
        Vector3 explPosXZ = targetPos; // targetPos
        explPosXZ.y = 0;
        // Same falloff as the bomb: with distance 2, a target 1 away takes the midpoint of
        // maxDamage and minDamage.
        float dist = Vector3.Distance(explPos, explPosXZ);
        float lerpValue = dist / distance;
        if (lerpValue <= 1)
            target.Damage(Mathf.Lerp(maxDamage, minDamage, lerpValue), owner);
    }

    public void Hit()
    {
        Vector3 targetPos = transform.position;
        targetPos.y = 0;
        // The unit on this GameObject is credited with the damage.
        UnitBase owner = UnitBase.Find(gameObject);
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

                if (enemy.go == null)
                {
                    continue;
                }

                AIEnemy aIEnemy = enemy.aiEnemy;
                var unit = aIEnemy.unit;
                // Every enemy in range is damaged, with no CanDamageFrom check.
                DoDmg(unit, owner, transform.position, enemy.go.transform.position);
            }
        }
        if (contactEffect)
        {
            Spawner.Spawn(contactEffect, transform.position, new Quaternion(0, 0, 0, 0));
        }
    }

    // Update
    void Update()
    {
        currentTime -= Time.deltaTime;
    }

    void OnTriggerStay(Collider other)
    {
        if (other.gameObject.GetComponentInChildren<AIEnemy>() != null)
        {
            // The cooldown is reset right after the hit, so only one Hit runs per cooldown even
            // when several colliders report a stay.
            if (currentTime <= 0)
            {
                Hit();
                currentTime = coolDawn;
            }
        }
    }
}
