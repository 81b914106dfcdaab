using UnityEngine;

/// <summary>
/// A map teleport that carries the players of the team holding its capture point to its
/// destination; ActivateFor(-1) closes it to everybody.
/// </summary>
public class Teleport : MonoBehaviour
{
	public Transform destination;
	public float cooldown = 1;

	private int activeTeam = -1;
	// Shared by all teleports, so a player landing on another teleport is not sent straight back.
	private static float lastTeleported = -1000;

	public void ActivateFor(int team)
	{
		activeTeam = team;
	}

	void OnTriggerEnter(Collider other)
	{
		if (activeTeam < 0 || destination == null)
			return;

		// Each client moves only its own player.
		Player player = other.gameObject.GetComponentInChildren<Player>();
		if (player == null || player != Player.localPlayer || player.teamID != activeTeam)
			return;

		if (Time.time - lastTeleported < cooldown)
			return;

		lastTeleported = Time.time;
		player.transform.position = destination.position;
	}
}
