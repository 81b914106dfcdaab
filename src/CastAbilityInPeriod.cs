/*
 * On the master client only, casts the configured ability through the AbilityController whenever
 * more than frequency seconds have passed since the last cast, counting from Start; with castOnce
 * it stops after the first cast.
 */
using UnityEngine;

public class CastAbilityInPeriod : MonoBehaviour {

    public Ability ability;
    public bool castOnce;
    bool castedOnce;
    public float frequency;
    float lastTimeCasted;
	// Use this for initialization
	void Start ()
    {
        lastTimeCasted = Time.time;
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (castOnce && castedOnce)
            return;
        if (PhotonNetwork.isMasterClient)
            if (Time.time - lastTimeCasted > frequency)
            {
                CastAbility();
            }
       
	}

    void CastAbility()
    {
        lastTimeCasted = Time.time;
        GetComponent<AbilityController>().Cast(ability.name,false);
        if (castOnce)
            castedOnce = true;
    }
}
