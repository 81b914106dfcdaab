/*
 * Pays goaldPerTick to the main camera's MoneyController every tickFrequency seconds while active.
 * It pays only on a client whose team matches teamId: the network team, or offline the local
 * player's. Activating restarts the timer and plays the particles.
 */
using UnityEngine;

public class GoldMine : MonoBehaviour
{
	public int teamId = -1;
	public int goaldPerTick;
	public float tickFrequency;
	public ParticleSystem[] particles;

    public bool addMoney = true;

	private MoneyController moneyCtrl;

	private bool _active = false;
	private float nextTick;
	
	public bool isActive
	{
		set { 
			_active = value; 
			
			if (_active)
				nextTick = Time.time + tickFrequency;
			
			foreach (var p in particles)
			{
				
				if (_active)
					p.Play();
				else 
					p.Stop();
			}
		}
		get { return _active; }
	}
	
	// Use this for initialization
	void Start ()
	{
		nextTick = Time.time + tickFrequency;
		moneyCtrl = Camera.main.GetComponent<MoneyController>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (PhotonNet.This != null)
		{
			if (PhotonNet.This.teamID != teamId)
				return;
		}
		else if (Player.localPlayer == null || Player.localPlayer.teamID != teamId)
			return;
		
		if (addMoney && isActive && Time.time > nextTick)
		{
			moneyCtrl.AddMoney(goaldPerTick);
			// Adding to nextTick keeps a fixed cadence; after a gap, it pays once per frame until
			// caught up.
			nextTick += tickFrequency;
		}
	}
}
