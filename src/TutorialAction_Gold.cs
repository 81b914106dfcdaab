/*
 * Tutorial step that turns periodic income on or off, with enable winning when both are ticked,
 * and can overwrite the current money.
 */
using UnityEngine;

public class TutorialAction_Gold : TutorialAction {

	public bool enableMoneyPerTime;
	public bool disableMoneyPerTime;
	public bool setMoney;
	public int money;

	public override void StartAction () {
		if(enableMoneyPerTime){
			MoneyController.instance.disabled = false;
		}else if (disableMoneyPerTime){
			MoneyController.instance.disabled = true;
		}
		if(setMoney){
			MoneyController.instance.curMoneyCount = money;
		}
	}
}
