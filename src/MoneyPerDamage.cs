/*
 * Turns damage taken by this object's Health into money and level points. A hit counts only when
 * its root object is an allied tower, the local player or a minion of the local player, and it
 * pays out once for each full damageToAward of damage accumulated, with floating text and an
 * optional effect.
 */
using System.Collections;
using UnityEngine;

public class MoneyPerDamage : MonoBehaviour
{
	public int moneyAward = 1;
	public int lvlPoints = 1;
    public GameObject moneyFxPrefab;
    public float damageToAward = 100;

	private Health health;

    private float myTeamDamage = 0;
    private float lastAwardDamage = 0;

    void Start ()
	{
		health = Health.FindHealth(gameObject);
		health.onDamage += OnDamage;
	}

	void OnDamage(GameObject who, float healthDmg, Hashtable custom)
	{
		if (who == null || healthDmg <= 0)
			return;

		GameObject topMostObj = who;
		// Walks up to the root so that damage from a child object is credited to the object at the
		// top of its hierarchy.
		while (topMostObj.transform.parent != null)
			topMostObj = topMostObj.transform.parent.gameObject;

		bool forAllyTower = TowersController.IsMineTower(topMostObj);
		bool forMe = (forAllyTower ? false : Player.IsLocalPlayer(topMostObj));
		bool forMyMinion = (forMe || forAllyTower ? false : AIEnemy.IsOwnedByPlayer(topMostObj, Player.localPlayer));
		
		if(forMe || forMyMinion || forAllyTower)
		{
            myTeamDamage += healthDmg;

            float toAwardDmg = myTeamDamage - lastAwardDamage;

            if (toAwardDmg < damageToAward)
                return;

            // Leftover damage carries over: with damageToAward 100, a total of 250 and a last
            // award of 0 give mul 2 and lastAwardDamage 200, and the remaining 50 waits for the
            // next hit.
            int mul = Mathf.FloorToInt(toAwardDmg/damageToAward);

            lastAwardDamage += mul*damageToAward;

            MoneyController moneycontrol = Camera.main.GetComponent<MoneyController>();
            moneycontrol.AddMoney(moneyAward * mul);

            Vector3 pos = transform.position;
            NGUIEventTextController.AddText(new NGUIEventTextController.NGUIEventText("+" + moneyAward * mul, 32, Color.yellow, Vector3.up, 3.0f, 0.2f, 0.5f), pos);
            
            if (moneyAward * mul > 0 && moneyFxPrefab != null)
            {
                GameObject moneyFx = Spawner.Spawn(moneyFxPrefab, transform.position, transform.rotation);
            }

            PlayerLevelPoints.RegisterPoints(lvlPoints * mul);

            if (NGUIEventTextController.showDebugText)
            {
                // Lifted half a unit so the level-points text sits above the money text.
                pos += new Vector3(0, 0.5f, 0);
                NGUIEventTextController.AddText(new NGUIEventTextController.NGUIEventText("+" + (lvlPoints * mul) + "lp", 32, Color.cyan, Vector3.up, 3.0f, 0.2f, 0.5f), pos, true);
            }
        }
	}

	// Update is called once per frame
	void Update () {
	
	}
}
