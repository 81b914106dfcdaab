/*
 * Lets the local player buy extra enemy groups. Start picks the first WaveBehaviour on the same
 * object whose team matches the local player's team and turns on its wave tracking. Spawn then
 * charges the leveled price and force-spawns a wave tagged with the local player's id, as long as
 * fewer than maxGroups of that player's waves are still tracked.
 */
using UnityEngine;

public class Reinforcement : MonoBehaviour
{
    public string id;
    public MoneyController moneyCtrl;
    public LevelingInt price;
    public AudioClip[] spawnSounds;

    private WaveBehaviour[] behaviours;
    private WaveBehaviour wb2Spawn;
    public int maxGroups = 3;

    /// <summary>
    /// Counts only tracked waves tagged with the local player's id; it is zero when no behaviour
    /// matched the team.
    /// </summary>
    public int spawned => wb2Spawn != null ? wb2Spawn.WavesCountForPlayer(Player.localPlayer.playerId) : 0;

    private void Start() 
    {
        behaviours = GetComponents<WaveBehaviour>();
        foreach (var behaviour in behaviours)
        {
            if (behaviour.forTeam == Player.localPlayer.teamID)
            {
                wb2Spawn = behaviour;
                break;
            }
        }

        if (wb2Spawn != null)
        {
            wb2Spawn.trackWaves = true;
        }

        InitLeveling();
    }

    void InitLeveling()
    {
        price.playerId = Player.localPlayer.playerId;
    }

    public void Spawn()
    {
        if (wb2Spawn == null)
        {
            return;
        }

        if (wb2Spawn.WavesCountForPlayer(Player.localPlayer.playerId) >= maxGroups)
        {
            return;
        }

        if (moneyCtrl.GetCurMoneyCount() >= (int)price)
        {
            moneyCtrl.RemoveMoney((int)price);
            // Set before ForceSpawn because ForceSpawn sends forPlayer in its remote call, and
            // Advance copies it into the new waves.
            wb2Spawn.forPlayer = Player.localPlayer.playerId;
            wb2Spawn.ForceSpawn();

            if (spawnSounds != null && spawnSounds.Length > 0)
            {
                GuiSoundsController.PlayClip(spawnSounds[Random.Range(0, spawnSounds.Length)], GuiSoundsController.Chanel.Main, false, false);
            }
        }
    }
}
