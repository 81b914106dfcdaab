using UnityEngine;

/// <summary>
/// BaseInit caches AIEnemy and Health from the same GameObject, and those fields stay null until it
/// is called.
/// </summary>
public abstract class AIState : Photon.MonoBehaviour
{
    public float continueState = -1;
    public float vetoState = -1;
    public int priority;

    protected float lastTimeEntered = -1;
    protected float lastTimeLeft = -1;
    protected bool entered = false;
    protected AIEnemy thisEnemy;
    protected Health thisHealth;

    public abstract bool IsLocked();
    public abstract void Init();
    public abstract bool Enter(AIController ctrl);
    public abstract void Leave();
    public abstract bool CanEnter();
    public abstract void GotDamageFrom(GameObject go);
    public abstract void Synch();

    public void BaseInit()
    {
        thisEnemy = GetComponent<AIEnemy>();
        thisHealth = GetComponent(typeof(Health)) as Health;
    }

    /// <summary>
    /// Synchronously called pre leave event. Please consider overriding it
    /// _rather_than_ Leave()! In PreLeave() call you ALWAYS KNOW WHO IS NEXT.
    /// Note that has no connection to Enter()!
    /// </summary>
    public virtual void PreLeave()
    {
    }
}
