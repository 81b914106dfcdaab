/*
 * Lets the local player pick one of their own built towers by tapping it, then shows sell, cancel
 * and upgrade buttons around it and forwards clicks on them to TowersController. A tap sets
 * selectedTower and activateNow; the next Update calls Activate, which builds buttons as children
 * of root according to the two static flags. Each Update then refreshes the cancel countdown and
 * moves the buttons with the tower's screen position. A second tap, or a click on any button,
 * removes the buttons and clears the selection.
 */
using UnityEngine;

public class NGUIManipulateTower : MonoBehaviour {

	static NGUIManipulateTower This;

	
	public Transform anchor;
	public UIRoot 	root;
	
	public 	GameObject		sellTowerPrefab;
	public	GameObject		cancelTowerPrefab;
	public 	GameObject		upgradeTowerPrefab;
	
	public	float			radius = 3;

	Vector3					pos;
	
	
	/// <summary>
	/// Activate reads both flags: with enabledManipulating false it builds nothing, and with
	/// enabledOnlyUpgtading true it builds only the upgrade button.
	/// </summary>
	public static bool		enabledManipulating = true;
	public static bool		enabledOnlyUpgtading;
	
	TowersController.BuiltTower			selectedTower;
	
	GameObject				sellTower = null;
	GameObject				cancelTower = null;
	GameObject				upgradeTower = null;
	
	bool					activateNow = false;
	
	void Start() {
		EnableManipulating(true, false);
		This = this;
		
	}

	
	public static void EnableManipulating(bool enable, bool enableUpgrade) {
		enabledManipulating = enable;
		enabledOnlyUpgtading = enableUpgrade;
	}
	
	public static bool IsShown() {
		// True whenever a tower is selected, even if Activate built no buttons for it.
		return This.selectedTower != null;
	}
	
	void Update() {
		if (selectedTower == null)
			return;
		
		
		// The tower is gone, so its buttons are removed; selectedTower stays set, which means the
		// next tap takes the deselect branch.
		if (selectedTower.towerShell == null) {
			Deactivate();
			return;
		}
		
		if (activateNow) {
			// Activation waits until the Update after the tap.
			Activate();
			activateNow = false;
		}

		
		if (cancelTower != null) {
			float cancelTime = selectedTower.towerShell.GetComponentInChildren<Tower>().cancelTime;
			// Shows the countdown rounded down, so 2.7 seconds left reads "2".
			cancelTower.transform.Find("Label").GetComponent<UILabel>().text = 
				Mathf.FloorToInt(cancelTime).ToString();
			
			// When the countdown runs out, Activate builds a sell button instead, since cancelTime
			// is no longer positive.
			if (selectedTower.towerShell.GetComponentInChildren<Tower>().cancelTime <= 0) {
				NGUITools.Destroy(cancelTower);
				cancelTower = null;
				if (upgradeTower != null) {
					NGUITools.Destroy(upgradeTower);
					upgradeTower = null;
				}
				
				// Activate makes a new upgrade check; any old upgrade button is removed first so
				// it is rebuilt rather than left behind.
				Activate();
			}
		}
		
		Repos();
	}
	
	void Repos() {
		// Converts screen pixels to UIRoot units; a manualHeight of 720 on a 1080-pixel screen
		// gives 0.667.
		float scale = (float) root.manualHeight / (float) Screen.height; 
		
		Vector3 newPos = Camera.main.WorldToScreenPoint(selectedTower.towerShell.transform.position);
		newPos.x *= scale;
		newPos.y *= scale; 
		newPos.z = 0;
		
		
		// A rotation of θ about z turns up into (-sin θ, cos θ): 180° puts sell below the tower,
		// 420° (60°) is up-left and 300° is up-right for upgrade.
		float angle = 60f;
		
		Quaternion rot = Quaternion.Euler(0, 0, angle + 120);
		Vector3 offcet = rot * Vector3.up;
		if (sellTower != null) {
			sellTower.transform.localPosition = anchor.localPosition + newPos + offcet * radius;
			rot = Quaternion.Euler(0, 0, angle + 360);
			offcet = rot * Vector3.up;
			}
		
		// Cancel gets the up-left offset only if a sell button exists; otherwise it keeps the 180°
		// offset and sits below the tower.
		if (cancelTower != null) {
			cancelTower.transform.localPosition = anchor.localPosition + newPos + offcet * radius;
		}
		
		rot = Quaternion.Euler(0, 0, angle + 240);
		offcet = rot * Vector3.up;
		if (upgradeTower != null) {
			upgradeTower.transform.localPosition = anchor.localPosition + newPos + offcet * radius;
		}

	}
	
	public void Activate() {
		if (!enabledManipulating)
			return;
		
		Tower tower = selectedTower.towerShell.GetComponentInChildren<Tower>();
		
		// The upgrade button shows the price of the next rank, upgradeRank + 1.
		if (TowersStore.CanBuyUpgrade(tower.gameObject)) {
			float upgradePrice = TowersStore.GetTowerPrice(tower.towerType, tower.upgradeRank + 1);
			upgradeTower = NGUITools.AddChild(root.gameObject, upgradeTowerPrefab);
			upgradeTower.transform.Find("Label").GetComponent<UILabel>().text 
				= upgradePrice.ToString();
			upgradeTower.GetComponentInChildren<UIButton>().onClick.Add(new EventDelegate(this, "OnUpgrade"));
		}
		
		if (!enabledOnlyUpgtading) {
			// A positive cancelTime gives a cancel button; otherwise a sell button showing the
			// tower's payback.
			if (selectedTower.towerShell.GetComponentInChildren<Tower>().cancelTime > 0) {
				cancelTower = NGUITools.AddChild(root.gameObject, cancelTowerPrefab);
				cancelTower.GetComponentInChildren<UIButton>().onClick.Add(new EventDelegate(this, "OnCancel"));
			} else {
				sellTower = NGUITools.AddChild(root.gameObject, sellTowerPrefab);
				sellTower.transform.Find("Label").GetComponent<UILabel>().text = tower.GetPayback().ToString();
				sellTower.GetComponentInChildren<UIButton>().onClick.Add(new EventDelegate(this, "OnSell"));
			}
		}

		// Places the new buttons at once instead of waiting for the next Update.
		Repos();
	}
	
	/// <summary>
	/// Destroys only the buttons; callers clear selectedTower themselves.
	/// </summary>
	public void Deactivate() {
		if (sellTower != null) {
			NGUITools.Destroy(sellTower);
		}
		if (cancelTower != null) {
			NGUITools.Destroy(cancelTower);
		}
		if (upgradeTower != null) {
			NGUITools.Destroy(upgradeTower);
		}
		
		sellTower = null;
		cancelTower = null;
		upgradeTower = null;
	}
	
	public void NGUITouchedGameLayer(bool isDown) {
		if (!isDown)
			return;
		
		if (selectedTower == null) {
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit = new RaycastHit();
			// The hit collider is compared with every collider of every built tower, and only
			// towers owned by the local player can be selected; the first match ends both loops.
			if (Physics.Raycast(ray, out hit, 1000, ~LayerMask.NameToLayer("Tower"))) {
				foreach(TowersController.BuiltTower tower in TowersController.towers) {
					Collider[] cs = tower.towerShell.GetComponentsInChildren<Collider>();
					foreach(Collider c in cs) {
						if (hit.collider == c && tower.playerId == Player.localPlayer.playerId) {
							selectedTower = tower;
							activateNow = true;
							break;
						}
					}
					if (selectedTower != null) {
						break;
					}
				}
			}
		} else {
			// Any tap while a tower is selected deselects it, wherever the tap lands.
			activateNow = false;
			Deactivate();
			selectedTower = null;
		}
		
		
	
	}
	
	/// <summary>
	/// Each button handler acts on the tower, then removes the buttons and clears the selection.
	/// </summary>
	public void OnUpgrade() {
		if (selectedTower != null) {
			TowersController.UpgradeTower(selectedTower);
		}
		
		Deactivate();
		this.selectedTower = null;
	}
	
	public void OnCancel() {
		if (selectedTower != null) {
			TowersController.CancelTower(selectedTower);
		}
		
		Deactivate();
		this.selectedTower = null;
	}
	
	public void OnSell() {
		if (selectedTower != null) {
			TowersController.SellTower(selectedTower);
		}
		
		Deactivate();
		this.selectedTower = null;
	}
}
