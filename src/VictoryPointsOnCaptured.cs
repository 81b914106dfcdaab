/*
 * Grants victoryPoints to team through MonsterKiller.AddPoints every tickTime seconds while active
 * and while _team, the holder reported by OnPointCaptured and OnPointLost, differs from team. It
 * becomes active in Start for single play, otherwise at WhenAllInited. SetIndicator only calls the
 * UI when the value changes.
 */
using UnityEngine;

public class VictoryPointsOnCaptured : OnPolicyCapturedPolicy
{
	public int victoryPoints = 1;
	public int team;
	public float tickTime = 5f;
	private float _nextTickTime = 0;
	private int _team = -1;
	private bool _isActive = false;
	private bool _hasIndicator = false;

	void Start()
	{
		if (PhotonNet.isPlayingSingle)
			WhenAllInited();
	}

	void WhenAllInited()
	{
		_isActive = true;
		_nextTickTime = Time.time + tickTime;
		SetIndicator(true);
	}

	public override void OnPointCaptured(int team)
	{
		_team = team;
		SetIndicator(false);
	}

	public override void OnPointLost(int team)
	{
		_team = -1;
		SetIndicator(true);
	}

	void Update()
	{
		if (Time.time >= _nextTickTime)
		{
			// The timer restarts even while inactive or not awarding, so the first award after
			// activation can come up to tickTime later.
			_nextTickTime = Time.time + tickTime;
			if (_isActive && _team != team)
				MonsterKiller.AddPoints(victoryPoints, team);
		}
	}

	void SetIndicator(bool value)
	{
		if (value == _hasIndicator)
			return;
		NGUIMonsterBrakeCtrl.CPIndicator(value, team);
		_hasIndicator = value;
	}
}
