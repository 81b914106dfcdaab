/*
 * Button that spawns its Reinforcement on release, shows its price and colors indicator points by
 * how many groups are out; outside the in-game and tutorial states the points and price are
 * hidden.
 */
using UnityEngine;

public class ReinforcementUIHandler : UIHandler
{
	//UI button id and Reinforcement ref
	public string id;
	[HideInInspector]
	public Reinforcement reinf;

	public UILabel	cost;

	//UI points to which spawned reinforcements
	public GameObject[] spawnedPoints;
	int lastRinfSpawnrd;

	public override string GetUniqueName ()
	{
		return id;
	}

	protected override void Start ()
	{
		base.Start ();

		if (reinf != null && cost!=null) {
			cost.text = reinf.price.value.ToString ();
		}

		if (GameState.activeState != GameState.State.InGame && GameState.activeState != GameState.State.Tutorial) {
			foreach (var p in spawnedPoints) {
				p.SetActive (false);
			}

			cost.gameObject.SetActive (false);
		}
	}


	void Update ()
	{
		if (reinf != null) {
			// The button stays enabled only while fewer than maxGroups groups are spawned; points
			// are recolored only when the spawned count changes, so 2 spawned turns the first two
			// points green.
			GetComponent<UIButton> ().isEnabled = reinf.spawned < reinf.maxGroups;

			if (lastRinfSpawnrd != reinf.spawned) {
				lastRinfSpawnrd = reinf.spawned;

				for (int i = 0; i < spawnedPoints.Length; i++) {
					if (i < reinf.spawned) {
						spawnedPoints [i].GetComponent<UISprite> ().color = Color.green;
					} else {
						spawnedPoints [i].GetComponent<UISprite> ().color = Color.white;
					}
				}
			}
		}
	}

	public override void OnPress (bool pressed)
	{
		base.OnPress (pressed);

		if (pressed)
			return;

		if (reinf != null) {
			reinf.Spawn ();
		}
	}
}
