/*
 * Drives one ability button. In game it casts through the local player's AbilityController and,
 * each frame, shows a radial cooldown, a seconds counter and an enabled state taken from that
 * controller; in menus it only displays. ingame must be set before Start, since Start picks the
 * controller from it.
 */
using UnityEngine;

public class AbilityUIHandler : UIHandler
{
	//Ability ID and prefab
	public string abilityId;
	public Ability abilityPrefab;

	//UI
	public UILabel  timerLabel;
	public UISprite mainSprite;
	public UISprite backSprite;

	AbilityController ctrl;

	[HideInInspector] //Is it used in game (true) or in ui menu (false)
	public bool ingame;

	public override string GetUniqueName ()
	{
		return abilityId;
	}

	protected override void Start ()
	{
		base.Start ();

		if (!ingame) {
			ctrl = null;
		} else {
			ctrl = Player.localPlayer.GetComponent<AbilityController> ();
		}

		timerLabel.enabled = false;
		mainSprite.fillAmount = 1;
		backSprite.enabled = false;
	}

	public override void OnPress (bool pressed)
	{
		base.OnPress (pressed);
		if (ingame) {

			// Pressing marks the ability as pressed-to-cast; releasing clears that mark and then
			// casts it.
			if (pressed) {
				ctrl.PressedToCast (abilityId, true);
			} else {
				ctrl.PressedToCast (abilityId, false);
				ctrl.Cast (abilityId);
			}
		}
	}

	void Update ()
	{
		if (ingame) {
			var ability = ctrl.GetAbility (abilityId);
			float timer = ability.curCoolDownTime <= 0 ? 0 : ability.curCoolDownTime;
			float ctimer = (float)ability.coolDownTime;

			bool is_globalTimer = false;
			//If precasted
			if (ctrl.GetPrecastInfo () != null && ctrl.GetPrecastInfo ().abilityId == ability.abilityId) {
				
			} else {
				// Unless this ability is the one being precast, a longer global cooldown replaces
				// its own timer; the label then stays hidden but the sprite still fills.
				if (ctrl.GlobalCoolDownTime > timer) {
					timer = ctrl.GlobalCoolDownTime <= 0 ? 0 : ctrl.GlobalCoolDownTime;
					ctimer = ctrl.globalCoolDown;
					is_globalTimer = true;
				}
			}

			if (timer > 0) {
				if (is_globalTimer) {
					timerLabel.enabled = false;
				} else {
					timerLabel.enabled = true;
					timerLabel.text = timer.ToString ("0");
				}

				backSprite.enabled = true;
				// Fill grows as the cooldown runs out: a 10 s cooldown with 4 s left gives 1 -
				// 4/10 = 0.6, and the label reads 4.
				mainSprite.fillAmount = 1 - timer / ctimer;
			} else {
				timerLabel.enabled = false;
				backSprite.enabled = false;
				mainSprite.fillAmount = 1;
			}

			bool cacheCanAfford = ctrl.CanAffordCast (abilityId);
			GetComponent<UIButton> ().isEnabled = cacheCanAfford;
		}
	}

}
