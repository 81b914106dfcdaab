/*
 * Affector that moves its owner's Health into another group while active and puts the old group
 * back at the end. It can last until its time runs out, until the damage it has collected reaches
 * damageToRemove, or until the owner's AI enters one of the listed states. The receiver ends an
 * affector once curentTime drops to zero, so each non-timed exit only zeroes that timer.
 */
using UnityEngine;
using System.Collections;

public class AffectorTowerInvisible : Affector
{
    public float damageToRemove = 100f;
    public GroupCtrl.Group changeGroupTo;
    GroupCtrl.Group oldGroup;
    Health health;
    public bool removeByTime;
    public bool removeByDamage;
    public bool removeByStates;
    float damageRecived;
    public TextAsset[] states;

    AIEnemy aiEnemy;
    public override void StartAf()
    {
        base.StartAf();
        // Without removeByTime the timer is pushed to float.MaxValue, so only the damage or state
        // checks can end it.
        if (!removeByTime)
            curentTime = float.MaxValue;
        aiEnemy = owner.GetComponentInChildren<AIEnemy>();
        health = Health.FindHealth(owner);
        if (removeByDamage)
            health.onDamage += OnDamage;

        oldGroup = health.group;
        health.group = changeGroupTo;
    }
    public override void UpdateAf()
    {
        if (removeByDamage)
            if(damageRecived >= damageToRemove)
                curentTime = 0f;

        if (removeByStates)
        {
            string state = aiEnemy.GetCurentState().GetType().ToString();
            foreach (var st in states)
            {
                // A state matches when the runtime type name of the AI's current state equals a
                // TextAsset's name.
                if (state == st.name) 
                    curentTime = 0f;

            }
        }
    }
    public override void EndAf()
    {
        health.group = oldGroup;
        if (removeByDamage)
            health.onDamage -= OnDamage;
    }
    public override void CollapseWith(Affector af)
    {
        if (((AffectorTowerInvisible)af).removeByTime != removeByTime ||
            ((AffectorTowerInvisible)af).changeGroupTo != changeGroupTo)
        {
            Debug.LogError(" OI-LA-LA PLOHI TVOI DELA!!!!");
        }

        if (((AffectorTowerInvisible)af).removeByTime)
            if(af.time > curentTime)
                curentTime = af.time;
    }
    void OnDamage(GameObject who, float healthDmg, Hashtable custom)
    {
        damageRecived += healthDmg;
        Debug.Log(damageRecived);
    }
}
