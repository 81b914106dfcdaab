/*
 * One level circle on the unlock line. It lays out unlock buttons left to right under btnPos,
 * shows the blue circle when unlocked and the red one otherwise, and PlayUnlockAnim spawns an
 * effect and unlocks its buttons.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnlockLineLevelCircleCtrl : MonoBehaviour {

	
	public GameObject circleBlue;
	public GameObject circleRed;
	
	
	public UILabel levelText;
	
	public UISprite backSprite;
	
	public GameObject btnPos;
	
	public GameObject unlockFx;
	
	public int btnOffcet = 150;
	
	private Vector3 curentPos = Vector3.zero;
	
	private List<GameObject> unlockButtons = new List<GameObject>();
	
	/// <summary>
	/// Buttons go btnOffcet apart, e.g. at 0, 150 and 300. With animPrefab, the button is nested in
	/// a scaler that starts at its TweenScale from value, and the scaler is positioned and
	/// returned. unlockButtons still holds the inner button.
	/// </summary>
	public GameObject addUnlockButton(GameObject prefab, GameObject animPrefab = null)
	{
		GameObject animScaler = null;
		if(animPrefab != null)// spawn anim object
		{
			animScaler = NGUITools.AddChild(btnPos, animPrefab);
			if(animScaler.GetComponent<TweenScale>() != null)
				animScaler.transform.localScale = animScaler.GetComponent<TweenScale>().from;
		}
		var go = NGUITools.AddChild((animScaler != null ? animScaler : btnPos), prefab);
		(animScaler != null ? animScaler : go).transform.localPosition = curentPos;
		curentPos += new Vector3(btnOffcet, 0);
		unlockButtons.Add(go);
		
		return (animScaler == null ? go : animScaler);
	}
	
	public bool unlock
	{
		// Unlocked means the blue circle is active.
		get{return circleBlue.activeSelf;}
		set{circleBlue.SetActive(value);circleRed.SetActive(!value);}
	}
	
	public void PlayUnlockAnim()
	{
		
		//unlock buttons
		GameObject go = (Instantiate(unlockFx, gameObject.transform.position, Quaternion.identity)) as GameObject;
		go.transform.parent = gameObject.transform;
		
		// Turns on the first collider and the first UIHandler found under each button.
		foreach(GameObject btnHolder in unlockButtons)
		{
			//unlock buttons colliders
			
			Collider col = btnHolder.GetComponentInChildren<Collider>();
			if(col != null)
				col.enabled = true;
			UIHandler uiHandler = btnHolder.GetComponentInChildren<UIHandler>();
			if(uiHandler != null)
				uiHandler.unlocked = true;
		}
	}
}
