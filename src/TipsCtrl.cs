/*
 * Shows one randomly chosen tip when the object starts; a null or empty array leaves the label
 * unchanged.
 */
using UnityEngine;

public class TipsCtrl : MonoBehaviour 
{
	[System.Serializable]
	public struct Tip
	{
		public string text;
	}
	public UILabel tipsLabel;
	public Tip[] tips;
	// Use this for initialization
	void Start () 
	{
		if (tips == null || tips.Length <= 0)
			return;
		tipsLabel.text = tips[UnityEngine.Random.Range(0, tips.Length)].text;
	}
}
