/*
 * Makes the owner player invisible once fadeTime seconds pass without firing. Firing or casting an
 * ability zeroes curentTime instead. invisibleAffector is incremented once when the fade completes
 * and decremented at end only if it did.
 */
using UnityEngine;

public class AffectorInvisible : Affector {
	public float fadeTime = 0.75f;
	public bool disableFireOnce = false;
	private Player _player;
	protected float _startTime;
	protected bool _faded;

	public override void StartAf() {
		base.StartAf();

		_player = owner.GetComponentInChildren<Player>();
		// A non-player owner gets curentTime zeroed and an error logged, and _player stays null,
		// which EndAf checks for.
		if(_player == null) {
			curentTime = 0;
			Debug.LogError("INVISIBLE FOR NON PLAYER: " + owner.name);
			return;
		}

		AbilityController ctrl = owner.GetComponentInChildren<AbilityController>();
		if (ctrl != null) {
			ctrl.onCast += OnCast;
		}

		if(disableFireOnce) {
			PlayerInputController inputCtrl = owner.GetComponent<PlayerInputController>();
			if(inputCtrl != null) {
				inputCtrl.DisableFireInputOnce();
			}
		}

		_startTime = Time.time;
	}
	
	public override void UpdateAf() {
		if(_player.fireController.IsFiring()) {
			curentTime = 0;
			return;
		}
		
		UpdateFade();
	}

	private void UpdateFade() {
		if(_faded) {
			return;
		}
		// e.g. with fadeTime 0.75 and a start at t=10, the fade happens on the first update at t
		// of 10.75 or later that finds no firing.
		if(Time.time - _startTime < fadeTime) {
			return;
		}
		_player.invisibleAffector++;
	    _player.MakeInvisible(true, false);
		_faded = true;
	}
	
	public void OnCast(Ability ab, bool localOnly) {
		curentTime = 0;
	}
	
	public override void EndAf() {
		if(_player != null && _faded) {
			// The decrement runs only if the fade happened.
			_player.invisibleAffector--;
			_player.MakeInvisible(false, false);
			_faded = false;
		}
	}

	public override void CollapseWith(Affector af) {
		if (af.time > curentTime)
			curentTime = af.time;
	}
}
