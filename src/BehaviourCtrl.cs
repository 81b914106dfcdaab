/*
 * Defines the control surface that every unit controller implements: pausing and resuming control,
 * navigation, physics and attacks, plus speed, damage and incoming-damage modifiers. Its static
 * helpers turn scene objects or (id, type) pairs back into controllers, game objects and units.
 * The type argument picks which registry is searched: players, AI enemies, towers, fountains or
 * static behaviours. Callers that have just hit a collider typically go through FindCtrl, while
 * networked or stored references use Find and FindUnit with the id and type that the controller
 * exposes.
 */
using System;
using UnityEngine;

using System.Collections.Generic;

public abstract class BehaviourCtrl : Photon.MonoBehaviour
{
    public abstract void StopCtrl();
    public abstract void ResumeCtrl();
    public abstract bool CtrlIsStoped{get;}

    public abstract void StopNavAgent();
    public abstract void ResumeNavAgent();

    public abstract void StopKinematic();
    public abstract void ResumeKinematic();

    public abstract void StopAttack();
    public abstract void ResumeAttack();
    public abstract bool AttackIsStoped { get; }

    public abstract void ConstraintsFreezeAll();
    public abstract void ConstraintsUnfreezeAll();

    public abstract void ConstraintsFreezeRotation();
    public abstract void ConstraintsUnfreezeRotation();

    public abstract void AddForce(Vector3 velocityChange);

    public abstract Vector3 velocity { get; set; }

    public abstract void AddSpeedModifer(int percent, SpeedModiferMode mode);
    public abstract void RemoveSpeedModifer(int percent, SpeedModiferMode mode);

    public abstract void AddDamageModifer(int percent, DamageModiferMode mode);
    public abstract void RemoveDamageModifer(int percent, DamageModiferMode mode);

    public abstract void AddIncomingDamageModifer(int percent, DamageModiferMode mode);
    public abstract void RemoveIncomingDamageModifer(int percent, DamageModiferMode mode);

    public abstract void SetSpeed(float newSpeed);
    public abstract void ResetSpeed();

    public abstract void LookAt(Vector3 dir);


    public abstract int id { get; }
    public abstract int type { get; }

    /// <summary>
    /// Returns null for a null object. Otherwise it first checks the object and its children, then
    /// walks up the ancestors and stops at the first one holding a controller. For example, a
    /// collider on a child bone still resolves to the controller on the root.
    /// </summary>
    public static BehaviourCtrl FindCtrl(GameObject obj)
    {
        if (obj == null)
            return null;
        BehaviourCtrl component = obj.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
        if (component == null)
        {
            GameObject current = obj;
            // Ancestors are checked with GetComponent only, so sibling branches of an ancestor are
            // never searched.
            while (current.transform.parent != null)
            {
                current = current.transform.parent.gameObject;
                component = current.GetComponent(typeof(BehaviourCtrl)) as BehaviourCtrl;
                if (component != null)
                    break;
            }
        }
        return component;
    }

    /// <summary>
    /// Returns -1 when no controller is found, so callers can tell an unknown object from a real
    /// type value.
    /// </summary>
    public static int GetType(GameObject obj)
    {
        BehaviourCtrl component = FindCtrl(obj);
        if (component == null)
            return -1;

        return component.type;
    }

    /// <summary>
    /// Each type constant maps to its own registry lookup. A type matching none of the branches
    /// yields null.
    /// </summary>
    public static GameObject Find(int id, int type)
    {
        if ( type == PlayerBehaviourController.Type )
            return Player.GetPlayer(id).gameObject;

        if ( type == AIEnemy.Type )
            return AIManager.FindAI(id);

        if (type == TowerBehaviourCtrl.Type)
            return TowersController.FindTower(id);

        if (type == FountainCtrl.Type)
            return FountainCtrl.FindFountain(id);

        if ( type == StaticBehaviourCtrl.Type )
        {
            StaticBehaviourCtrl behaviour = StaticBehaviourCtrl.Find(id);
            if (behaviour == null)
                return null;
            return behaviour.gameObject;
        }

        return null;
    }

    /// <summary>
    /// Mirrors Find but resolves the unit component. For an AI id that is not found, control falls
    /// through to the final null.
    /// </summary>
    public static UnitBase FindUnit(int id, int type)
    {
        if (type == PlayerBehaviourController.Type)
            return Player.GetPlayer(id).unit;

        if (type == AIEnemy.Type)
        {
            AIEnemy ai = AIManager.FindAIEnemy(id);
            if (ai != null)
                return ai.unit;
        }
        else if (type == TowerBehaviourCtrl.Type)
        {
            GameObject go = TowersController.FindTower(id);
            return UnitBase.Find(go);
        }
        else if (type == FountainCtrl.Type)
        {
            GameObject go = FountainCtrl.FindFountain(id);
            return UnitBase.Find(go);
        }
        else if (type == StaticBehaviourCtrl.Type)
        {
            StaticBehaviourCtrl go = StaticBehaviourCtrl.Find(id);
            if (go != null)
                return UnitBase.Find(go.gameObject);
        }

        return null;
    }

    /// <summary>
    /// Builds a new list on each call. Units come from players, AI enemies, towers and static
    /// behaviours, in that order, and entries without a unit are skipped.
    /// </summary>
    public static List<UnitBase> GetAllUnits()
    {
        List<UnitBase> units = new List<UnitBase>();
        
        foreach (var p in Player.allPlayers)
        {
            UnitBase u = UnitBase.Find(p);
            if (u != null)
                units.Add(u);
        }
        
        foreach (var ai in AIManager.GetAllEnemies())
        {
            if (ai.unit != null)
                units.Add(ai.unit);
        }
        
        foreach (var t in TowersController.towers)
        {
            if (t.unit != null)
                units.Add(t.unit);
        }
        
        foreach (var s in StaticBehaviourCtrl.GetAllBehaviours())
        {
            UnitBase u = UnitBase.Find(s.gameObject);
            if (u != null)
                units.Add(u);
        }

        return units;
    }
}
