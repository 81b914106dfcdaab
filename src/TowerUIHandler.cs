using UnityEngine;

public class TowerUIHandler : UIHandler
{
	//Tower type and dragging
	public Tower.Type towerType;
	[HideInInspector]
	public bool draggable = true;

	//UI points to which spawned towers
	public GameObject[]	spawnedPoints;

	bool startDragging;
	int lastTowerCount;

	/// <summary>
	/// Only in the game or tutorial does the button build towers; otherwise it is a static picture.
	/// </summary>
	bool isInGame = false;

	public override string GetUniqueName ()
	{
		return towerType.ToString ();
	}

	protected override void Start ()
	{
		base.Start ();

		UILabel label = GetComponentInChildren<UILabel> ();
		isInGame = (GameState.activeState == GameState.State.InGame || GameState.activeState == GameState.State.Tutorial);

		//Then this button is only visual display! Do not work
		if (!isInGame) {
			if (label != null)
				label.gameObject.SetActive (false);

			foreach(var point in spawnedPoints)
			{
				point.SetActive(false);
			}
		} else {
			startDragging = false;

			int towPrice = TowersStore.GetTowerPrice (towerType, 0);
			if(towPrice < 0)
			{
				// A negative price from the store is shown as N/A.
				label.text = "N/A";
			}
			else
			{
				label.text = towPrice.ToString ();
			}
		}
	}

	void Update ()
	{
		if (!isInGame)
			return;

		// The dots are repainted only when the tower count changes.
		int count = TowersController.GetCountByType (towerType);
		if (lastTowerCount != count) 
		{
			lastTowerCount = count;

			//Update spawned towers
			for (int i = 0; i < spawnedPoints.Length; i++) {
				if (i < count) {
					spawnedPoints [i].GetComponent<UISprite> ().color = Color.green;
				} else {
					spawnedPoints [i].GetComponent<UISprite> ().color = Color.white;
				}
			}
		}

		//Can player buy it?
		bool cacheCanBay = TowersStore.CanBuyTower(towerType, 0);
		// The button is only updated when the buy state changes. lastCanBay starts true, matching
		// an enabled button.
		if (lastCanBay != cacheCanBay) {
			lastCanBay = cacheCanBay;
			GetComponent<UIButton> ().isEnabled = cacheCanBay;
		}
	}

	// If dragging is enabled, builds the tower
	void OnDrag(Vector2 drag)
	{
		if (GameState.activeState != GameState.State.InGame && GameState.activeState != GameState.State.Tutorial)
			return;

		// Dragging starts once per press, and only if the controller accepts the drag.
		if (draggable && !startDragging && TowersController.OnTowerDrag(towerType))
		{
			startDragging = true;
		}
	}

	bool lastCanBay = true;

	public override void OnPress (bool pressed)
	{
		base.OnPress (pressed);

		if (pressed)
			return;

		//If game is running then build the tower.
		if (GameState.activeState != GameState.State.InGame && GameState.activeState != GameState.State.Tutorial)
			return;

		//Drop tower
		if(draggable && startDragging)
		{
			// The tower is dropped on release, and only if a drag actually started.
			TowersController.OnTowerDrop();
			startDragging = false;
		}
	}
}
