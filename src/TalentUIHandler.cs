/*
 * Talent button showing an icon, a radial cooldown and a level label; the label is hidden in the
 * menu, tutorial menu and loading states.
 */
using UnityEngine;

//Talent UI button
public class TalentUIHandler : UIHandler
{
	public UISprite sprite;
	public UISprite radialCooldown;
	public UILabel	levelLabel;

	public void SetLevel(int level)
	{
		if (levelLabel != null)
			levelLabel.text = level.ToString();
		// Levels of 1 or less keep the label hidden, though its text is still updated.
		if (level <= 1)
        {
            if(levelLabel != null)
                levelLabel.gameObject.SetActive(false);
            return;
        }
        if (levelLabel != null)
            levelLabel.gameObject.SetActive(true);
    }

	public void SetCoolDownPercent(float value)
	{
		if (radialCooldown == null)
			return;
		// value is the fill fraction from 0 to 1, and the first call reveals the radial sprite.
		radialCooldown.gameObject.SetActive (true);
		radialCooldown.fillAmount = value;
	}

    protected override void Start()
    {
        if (GameState.activeState == GameState.State.InMenu || GameState.activeState == GameState.State.Tutorial_Menu || GameState.activeState == GameState.State.LoadingScene)
        {
            if (levelLabel != null)
                levelLabel.gameObject.SetActive(false);
        }
	}
}
