/*
 * Draws each team's remaining victory points as a fill bar and flashes a change bar showing how
 * much was gained or lost since the last fade. For a local player on team 1, the sprite references
 * are swapped so team 0's points draw on the sprites set up for team 1, and the sign flips the
 * offset direction. A change is shown at once; after changeDelay seconds without further change
 * the bar fades and its baseline resets.
 */
using UnityEngine;

public class NGUIWinnerPanel : MonoBehaviour {

	public UISprite spriteT0,spriteT1;
	public UISprite spriteT0Change,spriteT1Change;
	MonsterKiller mcT0,mcT1;
	public float maxOffcet = 0.1f;
	
	public Color positiveChangeColorT0,negativeChangeColorT0,positiveChangeColorT1,negativeChangeColorT1;
	
	/// <summary>
	/// _last holds the value seen last frame. _used is the baseline from the last fade and sets the
	/// change bar's width.
	/// </summary>
	int _lastT0Points,_usedT0Points;
	float _lastT0ChangeTime;
	
	int _lastT1Points,_usedT1Points;
	float _lastT1ChangeTime;
	
	public float changeDelay = 2f;
	
	void Start () {
		if(Player.localPlayer.teamID == 1) SwapLines();
		
		mcT0 = MonsterKiller.Find(0);
		mcT1 = MonsterKiller.Find(1);

		spriteT0Change.alpha = 0;	
		spriteT1Change.alpha = 0;
		_usedT0Points = _lastT0Points = mcT0.VictoryPointsLeft;
		_usedT1Points = _lastT1Points = mcT1.VictoryPointsLeft;
	}
	
	void SwapLines()
	{
		Color tmp = spriteT0.color;
		spriteT0.color = spriteT1.color;
		spriteT1.color = tmp;
		
		UISprite su = spriteT0;
		spriteT0 = spriteT1;
		spriteT1 = su;

		tmp = spriteT0Change.color;
		spriteT0Change.color = spriteT1Change.color;
		spriteT1Change.color = tmp;
		
		su = spriteT0Change;
		spriteT0Change = spriteT1Change;
		spriteT1Change = su;		
	}
	
	// Update is called once per frame
	void Update () {
		// The fill is clamped to stay between maxOffcet and 1-maxOffcet, so with 0.1 it never goes
		// below 0.1 or above 0.9. Example: 30 of 100 points left gives a fill of 0.3.
		spriteT0.fillAmount = Mathf.Clamp((float)mcT0.VictoryPointsLeft/(float)mcT0.initialPointCount,maxOffcet,1-maxOffcet);
		spriteT1.fillAmount = Mathf.Clamp((float)mcT1.VictoryPointsLeft/(float)mcT1.initialPointCount,maxOffcet,1-maxOffcet);
		
		int sign = Player.localPlayer.teamID == 0 ? 1 : -1;
		
		if(mcT0.VictoryPointsLeft != _lastT0Points)
		{
			int deltaPoints = mcT0.VictoryPointsLeft-_usedT0Points;
			// The width is proportional to points changed since the baseline and grows across
			// repeated changes. Example: initial 100, sprite 400 wide and a drop of 10 gives 40.
			int width = (int)((Mathf.Abs(deltaPoints)/(float)mcT0.initialPointCount) * spriteT0.width);
			
			spriteT0Change.width = width;
			
			if(deltaPoints<0)
			{
				// A loss sits at the edge of the filled part. A gain is shifted by its own width,
				// and the sign mirrors the direction.
				spriteT0Change.transform.localPosition = new Vector3(-sign * (spriteT0.width-spriteT0.width * spriteT0.fillAmount),0);
				spriteT0Change.color = negativeChangeColorT0;
			}
			else
			{
				spriteT0Change.transform.localPosition = new Vector3(-sign * (spriteT0.width-spriteT0.width * spriteT0.fillAmount+width),0);
				spriteT0Change.color = positiveChangeColorT0;
			}
			
			
			_lastT0Points = mcT0.VictoryPointsLeft;
			// Disabling the tween stops any fade in progress when a new change arrives.
			spriteT0Change.GetComponent<TweenAlpha>().enabled = false;
			_lastT0ChangeTime = TimeCtrl.time;
			
		}
		else if(spriteT0Change.alpha == 1 && TimeCtrl.time-_lastT0ChangeTime>changeDelay)
		{
			TweenAlpha.Begin(spriteT0Change.gameObject,1f,0);
			_usedT0Points = _lastT0Points;
		}
		
		
		
		// Same as team 0, with the offset sign reversed.
		if(mcT1.VictoryPointsLeft != _lastT1Points)
		{
			int deltaPoints = mcT1.VictoryPointsLeft-_usedT1Points;
			int width = (int)((Mathf.Abs(deltaPoints)/(float)mcT1.initialPointCount) * spriteT1.width);
			
			spriteT1Change.width = width;
			
			if(deltaPoints<0)
			{
				spriteT1Change.transform.localPosition = new Vector3(sign * (spriteT1.width-spriteT1.width * spriteT1.fillAmount),0);
				spriteT1Change.color = negativeChangeColorT1;
			}
			else
			{
				spriteT1Change.transform.localPosition = new Vector3(sign * (spriteT1.width-spriteT1.width * spriteT1.fillAmount+width),0);
				spriteT1Change.color = positiveChangeColorT1;
			}
			
			
			_lastT1Points = mcT1.VictoryPointsLeft;
			spriteT1Change.GetComponent<TweenAlpha>().enabled = false;
			_lastT1ChangeTime = TimeCtrl.time;			
		}
		else if(spriteT1Change.alpha == 1 && TimeCtrl.time-_lastT1ChangeTime>changeDelay)
		{
			TweenAlpha.Begin(spriteT1Change.gameObject,1f,0);
			_usedT1Points = _lastT1Points;
		}
	}
	}
