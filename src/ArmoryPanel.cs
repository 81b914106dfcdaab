/*
 * Runs the armory screen. It lists the player's owned guns and the craftable gun classes as two
 * button grids, shows the selected item's stats on three sliders with its perks, and swaps the
 * sell and craft buttons to match. Refresh rebuilds both grids from GunController and restores the
 * previous selection; it runs on enable and on inventory updates while no craft or sale is
 * running. Selection lives in lastSelected (an owned gun) and lastSelectedClass (a class), and
 * each click handler sets one and nulls the other. Selling is applied locally first and settled in
 * SellCallBack, and crafting is handed to craftPanel, which ends in CraftEndCallBack.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArmoryPanel : MonoBehaviour {
	public CraftMachineScrinsPanel craftMachineScrinsPanel;
	
	public GameObject randomGunButton;
	private GameObject randomBtnInstance;
	public GameObject randomGunPos;
	
	public UIGrid available2Craft;
	public UIGrid yourGuns;
	public ScrollViewCtrl yourGunsScrollCtrl;
	public UIButton craftButton;
	public UIButton sellButton;
	public UILabel requiresLevelLabel;
	public NGUICurrencyDisplay money;
	
	public UILabel gunName;
	public UILabel description;
	public UILabel perksLabel;
	public UIGrid perks;
	public WeaponSliderCtrl damageSlider;
	public WeaponSliderCtrl clipSizeSlider;
	public WeaponSliderCtrl reloadingSlider;
	
	public GameObject weaponSpritePos;
	private GameObject weaponSprite;
	
	/// <summary>
	/// Owned-gun buttons now in the yourGuns grid. They are kept across refreshes by matching each
	/// WeaponUIHandler.id against a gun's uniqueId.
	/// </summary>
	private List<GameObject> yourGunsBtns = new List<GameObject>();
	/// <summary>
	/// Class buttons in the available2Craft grid. InitGunsClass refreshes existing entries and
	/// appends new ones but never removes any, and OnEnable relies on entry 0 existing.
	/// </summary>
	private List<GameObject> classBtns = new List<GameObject>();
	
	public CraftGunPanel craftPanel;
	
	public NGUIConfirmWindow confirmWindow;
	
	public GameObject drumsCamera;
	public ArmoryGunRTCtrl gunRTCtrl;
	
	public List<AudioClip> btnShowSound = new List<AudioClip>();
	public List<AudioClip> btnHideSound = new List<AudioClip>();
	
	/// <summary>
	/// Current selection: a gun class or a specific owned gun. Refresh uses it to decide which of
	/// sell, craft or the level label to show.
	/// </summary>
	private GunController.GunSettings lastSelectedClass;
	private GunController.SpecificGun lastSelected;
	private string defaultSprite;
	
	[HideInInspector]
	public GameObject backPanel;
	
	/// <summary>
	/// Does nothing when backPanel has no MatchGamePanel. Otherwise it closes the armory before the
	/// match panel opens its equipment slots.
	/// </summary>
	public void ClickInventory() {
		var matchPanel = backPanel.GetComponent<MatchGamePanel>();
		if(matchPanel == null) return;
		ClickBack();
		matchPanel.OnEquipmentToCommonSlots();
	}
	
	public void ClickBack() {
		backPanel.SetActive(true);
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// The selected gun is remembered by uniqueId because InitYourGuns may destroy buttons. If that
	/// gun is gone, SelectMyGunByID finds nothing and no gun is reselected. Afterwards sell shows
	/// for an owned gun, and craft shows for a class the player's level reaches. Otherwise the
	/// level label shows, so a level 5 class with currentLevel 3 reads "Requires level 5".
	/// </summary>
	public void Refresh(bool updateMoney = true) {
		string spGunId = string.Empty;
		if(lastSelected != null) spGunId = lastSelected.uniqueId;
		InitYourGuns();
		InitGunsClass();
		if(lastSelected == null && lastSelectedClass == null) {
			gunName.text = string.Empty;
			perksLabel.text = string.Empty;
			gunRTCtrl.AnimationScale(false);
		}
		SelectMyGunByID(spGunId, false);
		
		if(lastSelected != null) {
			ShowSellCraftButtons(true, false);
		}
		
		if(lastSelectedClass != null) {
			if(lastSelectedClass.level <= PlayFabUserInfoCtrl.currentLevel) {
				ShowSellCraftButtons(false, true);
			} else {
				ShowSellCraftButtons(false, false, lastSelectedClass.level);
			}
		}
		
		if(updateMoney) money.UpdateCurrency();
	}
	
	#region item_events
	private void Awake() {
		// Subscribed in Awake, so updates also arrive while the panel is inactive.
		// OnUpdateInventory filters those out by checking the active state.
		PlayFabInventoryCtrl.onUpdateInventory += OnUpdateInventory;
		confirmWindow.onConfirm += OnConfirm;
	}
	
	private void OnDestroy() {
		PlayFabInventoryCtrl.onUpdateInventory -= OnUpdateInventory;
	}
	
	private void OnUpdateInventory() {
		// Skips the rebuild mid-craft or mid-sale so that flow keeps its selection.
		// CraftEndCallBack and SellCallBack each refresh when they finish.
		if(gameObject.GetActive() && (!craftPanel.IsCrafting) && (!isSelling)) {
			Refresh();
		}
	}
	#endregion
	
	/// <summary>
	/// Points craftPanel back at this panel so it can call CraftEndCallBack. It then rebuilds the
	/// lists and selects the first class button as both a click and an action click, which may make
	/// it the craft target or unlock it. This needs InitGunsClass to have created at least one
	/// class button.
	/// </summary>
	private void OnEnable() {
		craftMachineScrinsPanel.ShowBlueScreen = false;
		craftMachineScrinsPanel.Show(true);
		if(backPanel != null) {
			backPanel.GetComponent<MatchGamePanel>().stayInRoom = true;
		}
		
		craftPanel.armory = this;
		
		Refresh();
		
		OnClickClass(classBtns[0]);
		OnClickClassAction(classBtns[0]);
		
		if(drumsCamera != null) {
			drumsCamera.SetActive(true);
		}
		if(gunRTCtrl != null) {
			gunRTCtrl.gameObject.SetActive(true); 
		}
	}
	
	private void Start() {
		// Start runs once after the first OnEnable has filled the grid, so the owned-gun list
		// starts scrolled to the origin.
		yourGunsScrollCtrl.ScrollTo(Vector3.zero);
	}
	
	private void OnDisable() {
		if(backPanel != null) {
			backPanel.GetComponent<MatchGamePanel>().stayInRoom = false;
		}
		
		if(drumsCamera != null) {
			drumsCamera.SetActive(false);
		}
		if(gunRTCtrl != null) {
			gunRTCtrl.gameObject.SetActive(false); 
		}
		// Hiding the craft button here also clears craftPanel.gun2Craft.
		ShowSellCraftButtons(false, false);
	}
	
	/// <summary>
	/// Diffs the existing buttons against GunController.ownedGuns. A button whose id matches a gun
	/// is kept and that gun is struck from the working copy, a button with no match is destroyed,
	/// and each leftover gun gets a new button. Example: buttons A and B with owned guns B and C
	/// destroys A, keeps B and adds C. The copy is sorted by GetGunOrder, so new buttons are
	/// appended in that order while kept ones stay put.
	/// </summary>
	private void InitYourGuns() {
		List<GunController.SpecificGun> ownedGuns = new List<GunController.SpecificGun>(GunController.ownedGuns);
		
		ownedGuns.Sort((x,y) => {
			return GunController.GetGunOrder(x.prototype) - GunController.GetGunOrder(y.prototype);
		});
		
		List<GameObject> deleteList = new List<GameObject>();
		foreach(var btn in yourGunsBtns) {
			var handler = btn.GetComponent<WeaponUIHandler>();
			var gun = ownedGuns.Find(x => { return x.uniqueId == handler.id; });
			if(gun != null) {
				ownedGuns.Remove(gun);
			} else {
				deleteList.Add(btn);
			}
		}
		
		foreach(var delBtn in deleteList) {
			yourGunsBtns.Remove(delBtn);
			// Destroy only takes effect at the end of the frame, so the button is unparented
			// first. That keeps the Reposition call below from laying it out.
			delBtn.transform.parent = null;
			Destroy(delBtn);
		}
		
		foreach(var gun in ownedGuns) {
			var newBtn = NGUITools.AddChild(yourGuns.gameObject, GameButtonPrefabs.WeaponIdToButton(gun.prototype));
			newBtn.GetComponent<WeaponUIHandler>().InitSpecific(gun);
			newBtn.GetComponent<WeaponUIHandler>().onClick += OnClickYourGun;
			newBtn.GetComponent<WeaponUIHandler>().onActionClick += OnClickYourGunAction;
			newBtn.AddComponent<UIDragScrollView>();
			yourGunsBtns.Add(newBtn);
			// Reference comparison: only reselects when lastSelected is this very SpecificGun
			// object.
			if(lastSelected == gun) selectButton(newBtn);
		}
		
		yourGuns.Reposition();
	}
	
	/// <summary>
	/// Existing class buttons are refreshed from the GunSettings with the same name. Each remaining
	/// class gets a new button unless it is the default gun or has no button prefab.
	/// </summary>
	private void InitGunsClass() {
		List<GunController.GunSettings> gunClasses = new List<GunController.GunSettings>(GunController.gunClasses);
		
		foreach(var classBtn in classBtns) {
			var handler = classBtn.GetComponent<WeaponUIHandler>();
			var gunClass = gunClasses.Find(x => { return x.name == handler.gunClass.name; });
			if(gunClass != null) {
				handler.Refresh(gunClass);
				gunClasses.Remove(gunClass);
			}
		}
		
		foreach(var classItem in gunClasses) {
			if(GunController.DefaultGunName == classItem.name) continue;
			var newClassBtn = GameButtonPrefabs.WeaponIdToButton(classItem.name);
			if(newClassBtn == null) continue;
			var newBtn = NGUITools.AddChild(available2Craft.gameObject, newClassBtn);
			
			newBtn.GetComponent<WeaponUIHandler>().InitClass(classItem);
			newBtn.GetComponent<WeaponUIHandler>().onClick += OnClickClass;
			newBtn.GetComponent<WeaponUIHandler>().onActionClick += OnClickClassAction;
			newBtn.GetComponent<WeaponUIHandler>().SetSourceBack();
			newBtn.AddComponent<UIDragScrollView>();
			classBtns.Add(newBtn);
			if(lastSelectedClass == classItem) selectButton(newBtn);
		}
		
		available2Craft.Reposition();
	}
	
	/// <summary>
	/// Ignored during a craft or sale. Shows the owned gun's own values against its class's min and
	/// max, with thumbs on and range labels off. Clearing gun2Craft drops any class picked as a
	/// craft target earlier. The class preview sprite is removed and the 3D view shows this gun.
	/// </summary>
	private void OnClickYourGun(GameObject btn) {
		if(craftPanel.IsCrafting || isSelling) return;
		
		craftMachineScrinsPanel.ShowBlueScreen = true;
		craftMachineScrinsPanel.Show(false);
		
		craftPanel.gun2Craft = string.Empty;
		var gun = btn.GetComponent<WeaponUIHandler>().specificGun;
		var gunClass = GunController.GetGunSetting(gun.prototype);
		lastSelected = gun;
		lastSelectedClass = null;
		gunName.text = "Your " + gun.prototype;
		
		damageSlider.showMinMax = false;
		damageSlider.showThumb = true;
		damageSlider.useEdgeValue = true;
		damageSlider.SetMinMaxValue(gunClass.defaultPrototype.damageMin, gunClass.defaultPrototype.damageMax);
		damageSlider.SetValue(gun.damage);
		
		clipSizeSlider.showMinMax = false;
		clipSizeSlider.showThumb = true;
		clipSizeSlider.useEdgeValue = true;
		clipSizeSlider.SetMinMaxValue(gunClass.defaultPrototype.clipSizeMin, gunClass.defaultPrototype.clipSizeMax);
		clipSizeSlider.SetValue(gun.clipSize);	
		
		reloadingSlider.showMinMax = false;
		reloadingSlider.showThumb = true;
		reloadingSlider.useEdgeValue = true;
		reloadingSlider.SetMinMaxValue(gunClass.defaultPrototype.reloadTimeMin, gunClass.defaultPrototype.reloadTimeMax);
		reloadingSlider.SetValue(gun.reloadTime);
		
		// For swords the clip and reload sliders stand for stamina and regeneration time, as the
		// description text shows.
		craftMachineScrinsPanel.SetSliderIcons(gunClass.defaultPrototype.type == GunController.Type.sword);
		
		UpdPerks(gun.perks);
		if(gunClass.defaultPrototype.type == GunController.Type.sword) {
			description.text = "Damage:\nStamina:\nRegen. time:";
		} else {
			description.text = "Damage:\nClip size:\nRelading time:";
		}
		
		var descrComponent = btn.GetComponent<DescriptionUnit>();
		if(descrComponent != null) descrComponent.Hide();
		
		if(weaponSprite != null) NGUITools.Destroy(weaponSprite);
		
		gunRTCtrl.ShowGun(gun);
		gunRTCtrl.AnimationScale(true);
		
		selectButton(btn);
		
		
		ShowSellCraftButtons(true, false);
	}
	
	private void OnClickYourGunAction(GameObject btn) {
		OnClickYourGun(btn);
	}
	
	/// <summary>
	/// Shows the class's whole stat range: range labels on, no thumb, and each slider set to its
	/// maximum. The clicked button is cloned into weaponSpritePos as a preview, and its
	/// UIDragScrollView is removed so dragging the preview does not scroll a list. The 3D view is
	/// cleared.
	/// </summary>
	private void OnClickClass(GameObject btn) {
		if(craftPanel.IsCrafting || isSelling) return;
		
		craftMachineScrinsPanel.ShowBlueScreen = false;
		craftMachineScrinsPanel.Show(false);
		
		var gunClass = btn.GetComponent<WeaponUIHandler>().gunClass;
		lastSelected = null;
		lastSelectedClass = gunClass;
		gunName.text = gunClass.name + " parts";
		damageSlider.showMinMax = true;
		damageSlider.showThumb = false;
		damageSlider.useEdgeValue = false;
		damageSlider.SetMinMaxValue(gunClass.defaultPrototype.damageMin, gunClass.defaultPrototype.damageMax);
		damageSlider.SetValue(gunClass.defaultPrototype.damageMax);
		
		clipSizeSlider.showMinMax = true;
		clipSizeSlider.showThumb = false;
		clipSizeSlider.useEdgeValue = false;
		clipSizeSlider.SetMinMaxValue(gunClass.defaultPrototype.clipSizeMin, gunClass.defaultPrototype.clipSizeMax);
		clipSizeSlider.SetValue(gunClass.defaultPrototype.clipSizeMax);
		
		reloadingSlider.showMinMax = true;
		reloadingSlider.showThumb = false;
		reloadingSlider.useEdgeValue = false;
		reloadingSlider.SetMinMaxValue(gunClass.defaultPrototype.reloadTimeMin, gunClass.defaultPrototype.reloadTimeMax);
		reloadingSlider.SetValue(gunClass.defaultPrototype.reloadTimeMax);
		
		craftMachineScrinsPanel.SetSliderIcons(gunClass.defaultPrototype.type == GunController.Type.sword);
		
		// UpdPerks writes "Perks", which is then overwritten here. With an empty availablePerks
		// array the heading still reads "Available Perks".
		if(gunClass.availablePerks == null) UpdPerks(null);
		else {
			var perkList = new string[gunClass.availablePerks.Length];
			for(int i = 0; i < perkList.Length; i++) {
				perkList[i] = gunClass.availablePerks[i].name;
			}
			UpdPerks(perkList);
			perksLabel.text = "Available Perks";
		}
		
		if(gunClass.defaultPrototype.type == GunController.Type.sword) {
			description.text = "Damage:\nStamina:\nRegen. time:";
		} else {
			description.text = "Damage:\nClip size:\nRelading time:";
		}
		
		var descrComponent = btn.GetComponent<DescriptionUnit>();
		if(descrComponent != null) descrComponent.Hide();
		
		if(weaponSprite != null) NGUITools.Destroy(weaponSprite);
		weaponSprite = NGUITools.AddChild(weaponSpritePos, btn);
		weaponSprite.transform.localPosition = Vector3.zero;
		weaponSprite.GetComponent<WeaponUIHandler>().SetSourceBack();
		weaponSprite.GetComponent<WeaponUIHandler>().SetAltBack();
		
		Destroy(weaponSprite.GetComponent<UIDragScrollView>());
		
		gunRTCtrl.ShowGun(null);
		gunRTCtrl.AnimationScale(true);
		
		selectButton(btn);
		
		// Craft appears only when the player's level is at least the class level; otherwise the
		// required level is shown.
		if(lastSelectedClass.level <= PlayFabUserInfoCtrl.currentLevel) {
			ShowSellCraftButtons(false, true);
		} else {
			ShowSellCraftButtons(false, false, lastSelectedClass.level);
		}
	}
	
	/// <summary>
	/// An unlocked class becomes the craft target at gunCraftPrice. A locked class whose level the
	/// player has reached is unlocked and its button refreshed, but is not made the target in this
	/// call. A class above the player's level is only selected.
	/// </summary>
	private void OnClickClassAction(GameObject btn) {
		if(craftPanel.IsCrafting || isSelling) return;
		
		var gunClass = btn.GetComponent<WeaponUIHandler>().gunClass;
		if(gunClass.unlocked) {
			craftPanel.gun2Craft = btn.GetComponent<WeaponUIHandler>().gunClass.name;
			craftPanel.price = GunController.gunCraftPrice;
		} else if(PlayFabUserInfoCtrl.currentLevel >= gunClass.level) {
			gunClass.Unlock();
			btn.GetComponent<WeaponUIHandler>().Refresh();
		}
		selectButton(btn);
	}
	
	/// <summary>
	/// Enables each button's collider and UIButton together, then tweens its scale. Showing goes
	/// from the current scale up to one, and hiding plays in reverse from the current scale down to
	/// zero. The show delay is half the other button's scale magnitude. Example: a full-size other
	/// button at (1,1,1) has magnitude about 1.73, giving a delay near 0.87 s; a hidden one gives
	/// no delay. A requareLevel of -1 or less hides the level label.
	/// </summary>
	private void ShowSellCraftButtons(bool sel = false, bool craft = false, int requareLevel = -1) {
		sellButton.GetComponent<Collider>().enabled = sel;
		sellButton.enabled = sel;
		TweenScale scaleSell = sellButton.GetComponent<TweenScale>();
		scaleSell.enabled = true;
		if(sel) {
			scaleSell.delay = (craftButton.transform.localScale.magnitude * .5f);
			scaleSell.SetStartToCurrentValue();
			scaleSell.to = Vector3.one;
			scaleSell.PlayForward();
		} else {
			scaleSell.delay = 0;
			scaleSell.from = Vector3.zero;
			scaleSell.SetEndToCurrentValue();
			scaleSell.PlayReverse();
		}
		
		craftButton.GetComponent<Collider>().enabled = craft;
		craftButton.enabled = craft;
		TweenScale scaleCraft = craftButton.GetComponent<TweenScale>();
		scaleCraft.enabled = true;
		if(craft) {
			craftButton.gameObject.SetActive(craft);
			scaleCraft.delay = (sellButton.transform.localScale.magnitude * .5f);
			scaleCraft.SetStartToCurrentValue();
			scaleCraft.to = Vector3.one;
			scaleCraft.PlayForward();
		} else {
			scaleCraft.delay = 0;
			scaleCraft.from = Vector3.zero;
			scaleCraft.SetEndToCurrentValue();
			scaleCraft.PlayReverse();
			// Hiding craft also drops the pending craft target.
			craftPanel.gun2Craft = string.Empty;
		}
		
		if(requareLevel <= -1) requiresLevelLabel.gameObject.SetActive(false);
		else {
			requiresLevelLabel.gameObject.SetActive(true);
			requiresLevelLabel.text = "Requires\nlevel " + requareLevel;
		}
	}
	
	private void OnClickRandom(GameObject btn) {
		OnClickRandomAction(btn);
	}
	
	private void OnClickRandomAction(GameObject btn) {
		if(craftPanel.IsCrafting || isSelling) return;
		// Sets no specific class as the target and charges the random-craft price.
		craftPanel.gun2Craft = null;
		craftPanel.price = GunController.randomCraftPrice;
	}
	
	/// <summary>
	/// Old perk buttons are destroyed and detached at once, so Reposition lays out only the new
	/// ones. A null or empty list clears the heading, and perk ids with no button prefab are logged
	/// and skipped.
	/// </summary>
	private void UpdPerks(string[] perkList) {
		List<Transform> childList = perks.GetChildList();
		foreach(Transform tr in childList) {
			Destroy(tr.gameObject);
		}
		perks.transform.DetachChildren();
		
		if(perkList == null || perkList.Length == 0) {
			perksLabel.text = string.Empty;
			return;
		}
		
		for(int i = 0; i < perkList.Length; i++) {
			var perkBtn = GameButtonPrefabs.PerkIdToButton(perkList[i]);
			if(perkBtn != null) {
				NGUITools.AddChild(perks.gameObject, perkBtn);
			} else {
				Debug.LogError("CANT FIND PERK BUTTON: " + perkList[i]);
			}			
		}
		
		perks.Reposition();
		perksLabel.text = "Perks";
	}
	
	
	private GameObject _lastSelectedBtn = null;
	
	/// <summary>
	/// Keeps one highlighted button by clearing the previous one first; passing null only clears
	/// it.
	/// </summary>
	private void selectButton(GameObject btn) {
		if(_lastSelectedBtn != null) _lastSelectedBtn.GetComponent<WeaponUIHandler>().selection = false;
		if(btn != null) btn.GetComponent<WeaponUIHandler>().selection = true;
		_lastSelectedBtn = btn;
	}
	
	#region sell events
	
	/// <summary>
	/// True while a sale awaits SellCallBack; it blocks clicks and inventory refreshes.
	/// </summary>
	private bool isSelling = false;
	/// <summary>
	/// What to select once the sale finishes: the neighbouring owned gun, or the sold gun's class
	/// when it was the one just crafted.
	/// </summary>
	private string nextAfterSellGun;
	private string nextAfterSellClass;
	private string lastCraftedGunId;
	
	public void OnSell() {
		confirmWindow.gameObject.SetActive(true);
		confirmWindow.label.text = "Are you sure you want to sell this weapon?";
	}
	
	private void OnConfirm(bool confirm) {
		if(confirm) {
			SellWeapon();
		}
	}
	
	/// <summary>
	/// The sale is applied locally before the server call. The neighbour to select is found, the
	/// gun is removed from GunController, the lists are rebuilt, and the shown gold is raised by
	/// SellReturn. The neighbour is the next grid button, or the previous one when the sold gun is
	/// last; with one gun none is picked. Any exception is logged and handled as a failed sale.
	/// </summary>
	private void SellWeapon() {
		if(lastSelected == null) return;
		try{
			var _lastSelected = lastSelected;
			nextAfterSellGun = string.Empty;
			nextAfterSellClass = string.Empty;
			
			// Selling the gun that was just crafted returns the selection to its class instead of
			// a neighbour.
			if(_lastSelected.uniqueId == lastCraftedGunId) {
				nextAfterSellClass = _lastSelected.prototype;
			}
			lastCraftedGunId = string.Empty;
			
			var childs = yourGuns.GetChildList();
			if(childs.Count > 1) {
				for(int i = 0; i < childs.Count; i++) {
					var spGun = childs[i].GetComponent<WeaponUIHandler>().specificGun;
					if(_lastSelected == spGun) {
						if(i == (childs.Count - 1)) {
							nextAfterSellGun = childs[i - 1].GetComponent<WeaponUIHandler>().specificGun.uniqueId;
						} else {
							nextAfterSellGun = childs[i + 1].GetComponent<WeaponUIHandler>().specificGun.uniqueId;
						}
						break;
					}
				}
			}
			
			// Cleared before Refresh so Refresh does not try to reselect the gun being removed.
			lastSelected = null;
			GunController.RemoveGun(_lastSelected.uniqueId);
			Refresh();
			isSelling = true;
			ShowSellCraftButtons(false);
			if(!string.IsNullOrEmpty(nextAfterSellGun)) {
				for(int i = 0; i < yourGunsBtns.Count; i++) {
					if(nextAfterSellGun == yourGunsBtns[i].GetComponent<WeaponUIHandler>().specificGun.uniqueId) {
						OnClickYourGun(yourGunsBtns[i]);
						break;
					}
				}
			}
			PlayFabInventoryCtrl.SellGun(_lastSelected.uniqueId, GunController.SellReturn, SellCallBack);
			// Shows the GD balance plus SellReturn, clamped to non-negative. SellCallBack reloads
			// the real balance if the sale fails.
			money.SetDetails(Mathf.Clamp(PlayFabUserInfoCtrl.GetCurrency("GD") + GunController.SellReturn, 0, int.MaxValue));
		}catch(System.Exception ex) {
			Debug.LogError(ex);
			SellCallBack(false);
		}
	}
	
	/// <summary>
	/// Clears the selling flag and rebuilds without touching the shown money. It then selects the
	/// crafted gun's class, or else the neighbour chosen in SellWeapon.
	/// </summary>
	private void SellCallBack(bool result) {
		isSelling = false;
		Refresh(false);
		if(!string.IsNullOrEmpty(nextAfterSellClass)) {
			SelectClassByName(nextAfterSellClass);
		} else {
			SelectMyGunByID(nextAfterSellGun, false);
		}
		if(!result) {
			money.UpdateCurrency();
		}
	}
	#endregion
	/// <summary>
	/// Needs a selected class. It sets that class as the craft target, starts the machine, and
	/// hides the preview and both buttons. If starting throws, CraftEndCallBack restores the screen
	/// at once.
	/// </summary>
	public void OnCraft() {
		if(lastSelectedClass == null) return;
		try {
			lastCraftedGunId = string.Empty;
			craftPanel.lastCraftedGun = null;
			craftPanel.gun2Craft = lastSelectedClass.name;
			craftPanel.UpdateMachine();
			craftPanel.OnCraft();
			craftMachineScrinsPanel.ShowBlueScreen = false;
			craftMachineScrinsPanel.Hide(false);
			gunRTCtrl.AnimationScale(false);
			ShowSellCraftButtons(false, false);
		} catch(System.Exception ex) {
			CraftEndCallBack();
			Debug.LogError(ex);
		}
	}
	
	/// <summary>
	/// If craftPanel recorded a new gun, that gun is selected and scrolled to. Its button then
	/// grows from zero over half a second on tweenScaleExample's curve, and an optional effect
	/// spawns beside it. Its id is kept so that selling it next returns to its class. With no new
	/// gun, the last class or else the first class is selected again.
	/// </summary>
	public void CraftEndCallBack() {
		Refresh();
		if(craftPanel.lastCraftedGun != null) {
			lastCraftedGunId = craftPanel.lastCraftedGun.uniqueId;
			var newGunBtn = SelectMyGunByID(craftPanel.lastCraftedGun.uniqueId, true);
			if(newGunBtn != null) {
				newGunBtn.transform.localScale = Vector3.zero;
				var tween = TweenScale.Begin(newGunBtn, 0.5f, Vector3.one);
				tween.animationCurve = tweenScaleExample.animationCurve;
				if(fx_newGunIcon != null) {
					var go = Instantiate(fx_newGunIcon, newGunBtn.transform.position, Quaternion.identity) as GameObject;
					go.transform.parent = newGunBtn.transform.parent;
				}
			}
			
		} else {
			if(lastSelectedClass != null) {
				SelectClassByName(lastSelectedClass.name);
			} else {
				OnClickClass(classBtns[0]);
			}
		}
		gunRTCtrl.AnimationScale(true);
	}
	
	/// <summary>
	/// Clicks every class button whose name matches, as both a selection and an action; null or
	/// empty does nothing.
	/// </summary>
	private void SelectClassByName(string name) {
		if(string.IsNullOrEmpty(name)) return;
		foreach(var tg in classBtns) {
			if(tg.GetComponent<WeaponUIHandler>().gunClass.name == name) {
				OnClickClass(tg);
				OnClickClassAction(tg);
			}
		}
	}
	
	/// <summary>
	/// Returns the first button whose gun has this id, after selecting it and optionally scrolling
	/// to its x position. Returns null for an empty or unknown id.
	/// </summary>
	private GameObject SelectMyGunByID(string id, bool scrollTo = true) {
		if(string.IsNullOrEmpty(id)) return null;
		foreach(var tg in yourGunsBtns) {
			if(tg.GetComponent<WeaponUIHandler>().specificGun.uniqueId == id) {
				OnClickYourGun(tg);
				if(scrollTo) yourGunsScrollCtrl.ScrollTo(new Vector3(tg.transform.localPosition.x, 0));
				return tg;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Its animation curve is copied onto the scale-in tween of a newly crafted gun's button.
	/// </summary>
	public TweenScale tweenScaleExample;
	public GameObject fx_newGunIcon;
}
