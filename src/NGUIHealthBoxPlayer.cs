using UnityEngine;

/// <summary>
/// A player's health bar with a rage bar under it (the rage fill follows the player's rage). The
/// tutorial turns the rage bar off and on.
/// </summary>
public class NGUIHealthBoxPlayer : NGUIHealthBox {
	public GameObject rageBar;
	public UISprite rageSprite;

	Player player;

	public void EnableRageBar(bool enable) {
		if (rageBar != null)
			rageBar.SetActive(enable);
	}

	public override void UpdateBar() {
		base.UpdateBar();
		if (targetHealth == null || rageSprite == null)
			return;
		if (player == null)
			player = targetHealth.GetComponent<Player>();
		if (player == null)
			return;
		float max = player.maxRage;
		rageSprite.fillAmount = max > 0 ? player.CurrentRage() / max : 0;
	}
}
