/*
 * Shows or hides a fixed set of objects together, starting in the state given by defaultShow;
 * Switch toggles between the two.
 */
using UnityEngine;

public class NGUIShowHide : MonoBehaviour {
	public GameObject[] objects;
	
	/// <summary>
	/// Tracks the last Show or Hide call, not the objects' real state.
	/// </summary>
	protected bool _showed = true;
	
	public bool 	defaultShow = true;
	
	void Start() {
		if (defaultShow) {
			Show();
		} else {
			Hide();
		}
	}
	
	public void Switch() {
		if (_showed) {
			Hide();
		} else {
			Show();
		}
	}
	
	public void Show() {
		_showed = true;
		foreach (GameObject obj in objects) {
			obj.SetActive(true);
		}
	}
	
	public void Hide() {
		_showed = false;
		foreach (GameObject obj in objects) {
			obj.SetActive(false);
		}
	}
}
