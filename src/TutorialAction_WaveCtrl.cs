/*
 * Drives enemy wave behaviours for a tutorial step. Every operation finds behaviours in
 * WaveController.waveBechaviours by GameObject name and applies to all matches. StartAction runs a
 * fixed sequence: pause all, resume the named ones, kill, spawn, suspend or resume enemies, then
 * set health. A step can therefore pause everything and then let only chosen behaviours run.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialAction_WaveCtrl : TutorialAction
{
	[System.Serializable]
	public class SpawnWaveAction
	{
		public string waveBechaviourName;
	}
	
	[System.Serializable]
	public class SuspendEnemiesAction
	{
		public string waveBechaviourName;
		public bool suspend;
	}
	
	[System.Serializable]
	public class KillAllWaveAction
	{
		public string waveBechaviourName;
	}
	
	[System.Serializable]
	public struct SetEnemiesHealth
	{
		public string waveBechaviourName;
		public float health;
	}
	
	public bool deactivateAllBechaviours;
	public string[] activateBechaviuors;
	
	public SpawnWaveAction[] spawnWave;
	public SuspendEnemiesAction[] suspendWaves;
	public KillAllWaveAction[] killWaves;
	public SetEnemiesHealth[] setHealth;
	
	
	public override void StartAction ()
	{
		if(deactivateAllBechaviours)
		{
			// Pausing runs before activation, so behaviours listed in activateBechaviuors end up
			// running even when all were paused.
			DeactivateAll();
		}
		foreach(string bechName in activateBechaviuors)
		{
			ActivateBech(bechName);
		}
		
		foreach(KillAllWaveAction action in killWaves)
		{
			KillWaves(action);
		}
		
		foreach(SpawnWaveAction action in spawnWave)
		{
			SpawnWave(action);
		}
		
		foreach(SuspendEnemiesAction action in suspendWaves)
		{
			SuspendEnemies(action);
		}
		
		foreach(SetEnemiesHealth action in setHealth)
		{
			SetWavesHealth(action);
		}
		
	}//end start
	
	/// <summary>
	/// Sets the health of every enemy of each matching behaviour, with no dead-or-alive check.
	/// Unlike the other operations, a name with no match does nothing and logs nothing.
	/// </summary>
	private void SetWavesHealth(SetEnemiesHealth action)
	{
		foreach(WaveBehaviour beh in WaveController.waveBechaviours)
		{
			if(beh.gameObject.name == action.waveBechaviourName)
			{
				foreach(Wave wave in beh.GetWaves())
				{
					foreach(Wave.Enemy enemy in wave.GetEnemies())
					{
						enemy.aiEnemy.health.SetHealth(action.health);
					}
				}
			}
		}
	}//end set health
	
	private void DeactivateAll()
	{
		foreach(WaveBehaviour beh in WaveController.waveBechaviours)
		{
			beh.Pause(true);
		}
	}//end deactivate
	
	/// <summary>
	/// Every behaviour with the given name gets trackWaves set and is then unpaused.
	/// </summary>
	private void ActivateBech(string bechName)
	{
		foreach(WaveBehaviour beh in WaveController.waveBechaviours)
		{
			if(beh.gameObject.name == bechName)
			{
				beh.trackWaves = true;
				beh.Pause(false);
			}
		}
	}
	
	private void SpawnWave(SpawnWaveAction action)
	{
		List<WaveBehaviour> finded = FindBechaviour(action.waveBechaviourName);
		
		
		if(finded.Count <= 0)
		{
			Debug.LogError("Can't find wave bechavior with name: " + action.waveBechaviourName);
			return;
		}
		
		foreach(WaveBehaviour wave in finded)
		{
			// Spawning also unpauses the behaviour and turns on wave tracking, so it works on a
			// behaviour paused earlier in the step.
			wave.Pause(false);
			wave.trackWaves =true;
			wave.ForceSpawn();
		}
		
	}//end spawn wave
	
	private void SuspendEnemies(SuspendEnemiesAction action)
	{
		List<WaveBehaviour> finded = FindBechaviour(action.waveBechaviourName);
		if(finded.Count <= 0)
		{
			Debug.LogError("Can't find wave bechavior with name: " + action.waveBechaviourName);
			return;
		}
		
		foreach(WaveBehaviour bech in finded)
		{
			foreach(Wave wave in bech.GetWaves())
			{
				List<Wave.Enemy> enemies = wave.GetEnemies();
				
				foreach(Wave.Enemy enemy in enemies)
				{
					// Dead enemies are skipped; living ones are stopped or resumed according to
					// suspend.
					if(!enemy.aiEnemy.health.IsDead())
					{
						if(action.suspend)
						{
							enemy.aiEnemy.StopCtrl();
						}
						else
						{
							enemy.aiEnemy.ResumeCtrl();
						}
					}
					
				}//end cycle
				
			}
		}
		
	}
	
	private void KillWaves(KillAllWaveAction action)
	{
		List<WaveBehaviour> finded = FindBechaviour(action.waveBechaviourName);
		if(finded.Count <= 0)
		{
			Debug.LogError("Can't find wave bechavior with name: " + action.waveBechaviourName);
			return;
		}
		
		foreach(WaveBehaviour bech in finded)
		{
			foreach(Wave wave in bech.GetWaves())
			{
				List<Wave.Enemy> enemies = wave.GetEnemies();
				
				foreach(Wave.Enemy enemy in enemies)
				{
					// Only living enemies are killed, so Kill never reaches an enemy that is
					// already dead.
					if(!enemy.aiEnemy.health.IsDead())
					{
						enemy.aiEnemy.health.Kill();
					}
					
				}//end cycle
				
			}
		}
		
	}
	
	/// <summary>
	/// Returns a new list, empty when nothing matches; callers treat an empty list as a failed
	/// lookup.
	/// </summary>
	private List<WaveBehaviour> FindBechaviour(string objName)
	{
		List<WaveBehaviour> finded = new List<WaveBehaviour>();
		
		foreach(WaveBehaviour beh in WaveController.waveBechaviours)
		{
			if(beh.gameObject.name == objName)
			{
				finded.Add(beh);
			}
		}
		
		return finded;
	}
}
