/*
 * Draws a horizontal level line with one circle per level, the icons each level unlocks, and an
 * animated experience bar. Each enable restarts a state machine. Start rebuilds the circles and
 * icons and sets the bar to the progress at game start. LineAnim grows the bar to the current
 * progress over lineAnimTime unscaled seconds. IconsAnim plays the unlock effects for newly
 * reached levels, and End leaves Update idle. The scroll view follows the end of the bar.
 */
using UnityEngine;

public class UnlockLineCtrl : MonoBehaviour {
	
	private enum State
	{
		Start = 0, //start
		LineAnim = 100, // vizulize exp
		IconsAnim = 200, //visualize icon
		End = 1000 //all done
	}
	
	private State currentState;
	
	/// <summary>
	/// Pixel spacing between circles; firstLevelStep is the left margin before the level 0 circle.
	/// </summary>
	public int levelStep = 512;
	private int firstLevelStep =64;
	
	public GameObject levelCirclePrefab;
	public GameObject animScalerPrefab;
	
	public Color color_unlocked;
	public Color color_locked;
	
	public UISprite expSprite_lock; // 512 * n where n -- count of loaded levels
	public UISprite expSprite_left;//768-1024 with animation
	public UISprite expSprite_unlock;//current level - playerPrefs level
	
	public UIScrollView scrollView;
	
	private System.Collections.Generic.List<UnlockLineLevelCircleCtrl> levelsObjects = new  System.Collections.Generic.List<UnlockLineLevelCircleCtrl>();
 
	private bool _isActive = false;
	
	// temp data for animation
	private int offcet = 0;
	
	private float lineAnimStartTime;
	public float lineAnimTime = 2;
	private int lineAnimStartWidth;
	
	System.Collections.Generic.List<GameObject> iconsForAnimation = new  System.Collections.Generic.List<GameObject>();
	bool levelShowed = false;
	
	
	void OnEnable() {
		_isActive = true;
		currentState = State.Start;
		
		// Runs the Start step in the same frame as the enable.
		Update();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(!_isActive)
		{
			return;
		}
		
		switch(currentState)
		{
		case State.Start:
			Update_Start();
			break;
		case State.LineAnim:
			Update_LineAnim();
			break;
		case State.IconsAnim:
			Update_IconAnim();
			break;
		}
	}
	
	void Update_Start()
	{
		try{
		//colculate offcet
		offcet = firstLevelStep;
		
		// Circles from an earlier run are destroyed, so re-enabling doesn't stack duplicates.
		foreach(var oldCircle in levelsObjects)
			if(oldCircle != null) Destroy(oldCircle.gameObject);
		levelsObjects.Clear();
		iconsForAnimation.Clear();
		levelShowed = false;
		
		// The loop is inclusive, giving maxLevel+1 circles. The icon methods index levelsObjects
		// by unlock level, so those levels must fall in this range.
		for(int i = 0; i <= PlayFabUserInfoCtrl.maxLevel; i++)//max level is the grades count - 1
		{
			
			GameObject levelCircle = NGUITools.AddChild(gameObject, levelCirclePrefab);
			
			// With levelStep 512, level 0 sits at 64 and level 1 at 576. offcet ends at
			// 64+(maxLevel+1)*512, which becomes the line width.
			levelCircle.transform.localPosition += new Vector3(offcet,0);
			
			UnlockLineLevelCircleCtrl levelCtrl = (levelCircle.GetComponent<UnlockLineLevelCircleCtrl>());
			levelsObjects.Add(levelCtrl);
			
			offcet += levelStep;
			//level
			levelCtrl.levelText.text = (i+1).ToString();
			
			//level is unlocked only if FinishGameCtrl.startCurrentLevel >= i; PlayFabUserInfoCtrl.currentLevel(current real level) is too late
			if(i <= FinishGameCtrl.startCurrentLevel)
			{
				levelCtrl.unlock = true;
			}
			else
			{
				levelCtrl.unlock = false;
			}
		}
		
		//set widht of sprite
		GetComponent<UISprite>().width = (offcet);
		expSprite_lock.width = (offcet);
		//set right to left
		expSprite_left.width = firstLevelStep + (PlayFabUserInfoCtrl.currentLevel + 1) * levelStep;
		//set unlock
		float subLevelFactor = 1f;
		// Fraction of the way to the next level at game start, defaulting to 1 when
		// nextLevelPoints is 0. For example, 300 of 600 points at start level 1 gives
		// 64+(0.5+1)*512 = 832.
		if(PlayFabUserInfoCtrl.nextLevelPoints > 0)
		{
			subLevelFactor = (float)FinishGameCtrl.startCurrentLevelPoints / (float)PlayFabUserInfoCtrl.LevelPointsToLevel(FinishGameCtrl.startCurrentLevel + 1);
		}
		
		expSprite_unlock.width = (int)(firstLevelStep + (subLevelFactor + FinishGameCtrl.startCurrentLevel) * levelStep);
		
		ShowGunIcons();
		ShowReinforcementIcons();
		ShowTowersIcons();
		ShowAbilityIcons();
		ShowSkillsIcons();
		
		//show current state
		ScrollToWidth(Mathf.Clamp(expSprite_unlock.width - (int)(levelStep*0.5f), 0, int.MaxValue));
		}
		catch(System.Exception)
		{}
		
		
		
		// The state advances even if setup threw, since the catch above swallows the exception.
		currentState = State.LineAnim;
		lineAnimStartTime = Time.unscaledTime;
		// Starting point of the lerp in LineAnim.
		lineAnimStartWidth = expSprite_unlock.width;
		
	}
	
	void Update_LineAnim()
	{
		// Keeps the view half a step before the bar's end, and never below 0.
		ScrollToWidth(Mathf.Clamp(expSprite_unlock.width - (int)(levelStep*0.5f), 0, int.MaxValue));
		expSprite_lock.width = (offcet);
		//set right to left
		expSprite_left.width = firstLevelStep + (PlayFabUserInfoCtrl.currentLevel + 1) * levelStep;
		//set unlock
		float subLevelFactor = 1f;
		if(PlayFabUserInfoCtrl.nextLevelPoints > 0)
		{
			subLevelFactor = (float)PlayFabUserInfoCtrl.currentLevelPoints / (float)PlayFabUserInfoCtrl.nextLevelPoints;
		}
		
		int targetWidht = (int)(firstLevelStep + (subLevelFactor + PlayFabUserInfoCtrl.currentLevel) * levelStep);
		// Mathf.Lerp clamps t to 1, so the bar reaches its target after lineAnimTime seconds; with
		// 2 seconds, 1 second in gives halfway.
		expSprite_unlock.width = (int)Mathf.Lerp(lineAnimStartWidth, targetWidht, (Time.unscaledTime-lineAnimStartTime)/lineAnimTime);
		
		if(expSprite_unlock.width >= targetWidht)
		{	//anime end
			currentState = State.IconsAnim;
		}
	}
	
	void Update_IconAnim()
	{
		// Runs once; the state then moves to End and Update stops dispatching.
		ScrollToWidth(Mathf.Clamp(expSprite_unlock.width - (int)(levelStep*0.5f), 0, int.MaxValue));
		ShowLevelAndIconAnims();
		
		currentState = State.End;
	}
	
	private void ShowLevelAndIconAnims()
	{
		if(levelShowed)
			return;
		
		// No level gained since the game started, so nothing animates.
		if(PlayFabUserInfoCtrl.currentLevel == FinishGameCtrl.startCurrentLevel)
		{
			levelShowed = true;
			return;
		}
		//scale all buttons(actually scale icon, not buttons)
		foreach(var go in iconsForAnimation)
			go.GetComponent<TweenScale>().enabled = true;
		
		//play level anims
		for(int i=0; i<=PlayFabUserInfoCtrl.currentLevel && i < levelsObjects.Count; i++)
		{
			if(!levelsObjects[i].unlock)
			{
				levelsObjects[i].unlock = true;
				levelsObjects[i].PlayUnlockAnim();
			}
		}
		
		levelShowed = true;
	}
	
	
	private void ShowGunIcons()
	{
		foreach(var gun in GunController.gunClasses)
		{
			if(gun.level <= 0) continue;
			
			// An icon animates only when its level is the current one and was not already reached
			// at game start. For example, start level 3 and current level 4 animate the level-4
			// icons.
			bool isAnimTarget = (gun.level == PlayFabUserInfoCtrl.currentLevel) && !(gun.level == FinishGameCtrl.startCurrentLevel);
			
			// Animated icons are wrapped in animScalerPrefab, and the wrapper is what comes back
			// and is queued for its TweenScale.
			var go = levelsObjects[gun.level].addUnlockButton(GameButtonPrefabs.WeaponIdToButton(gun.name), (isAnimTarget) ? animScalerPrefab : null);
			go.GetComponentInChildren<WeaponUIHandler>().InitClass(gun);
			
			//unlock gun
			go.GetComponentInChildren<WeaponUIHandler>().unlocked = gun.level <= PlayFabUserInfoCtrl.currentLevel;
			
			if(isAnimTarget)
			{
				iconsForAnimation.Add(go);
			}
		}
		
	}
	
private void ShowReinforcementIcons()
	{
		foreach(var gun in GameButtonPrefabs.reinforcementButtons)
		{
			// Same rules as the gun icons, with the level taken from the button's UIHandler.
			int level = gun.GetComponent<UIHandler>().unlockLevel;
			if(level <= 0) continue;
			
			bool isAnimTarget = (level == PlayFabUserInfoCtrl.currentLevel) && !(level == FinishGameCtrl.startCurrentLevel);
			
			var go = levelsObjects[level].addUnlockButton(gun, (isAnimTarget) ? animScalerPrefab : null);
			
			go.GetComponentInChildren<UIHandler>().unlocked = level <= PlayFabUserInfoCtrl.currentLevel;
			
			if(isAnimTarget)
			{
				iconsForAnimation.Add(go);
			}
			
		}
		
		
		
	}
	
	private void ShowTowersIcons()
	{
		foreach(var gun in GameButtonPrefabs.towerButtons)
		{
			int level = gun.GetComponent<UIHandler>().unlockLevel;
			if(level <= 0) continue;
			
			bool isAnimTarget = (level == PlayFabUserInfoCtrl.currentLevel) && !(level == FinishGameCtrl.startCurrentLevel);
			
			var go = levelsObjects[level].addUnlockButton(gun, (isAnimTarget) ? animScalerPrefab : null);
			
			go.GetComponentInChildren<UIHandler>().unlocked = level <= PlayFabUserInfoCtrl.currentLevel;
			
			if(isAnimTarget)
			{
				iconsForAnimation.Add(go);
			}
		}
		
	}
	
	private void ShowAbilityIcons()
	{
		foreach(var gun in GameButtonPrefabs.abilitiesButtons)
		{
			int level = gun.GetComponent<UIHandler>().unlockLevel;
			if(level <= 0) continue;
			
			bool isAnimTarget = (level == PlayFabUserInfoCtrl.currentLevel)  && !(level == FinishGameCtrl.startCurrentLevel);
			
			var go = levelsObjects[level].addUnlockButton(gun, (isAnimTarget) ? animScalerPrefab : null);
			
			go.GetComponentInChildren<UIHandler>().unlocked = level <= PlayFabUserInfoCtrl.currentLevel;
			
			if(isAnimTarget)
			{
				iconsForAnimation.Add(go);
			}
		}
		
	}
	
	private void ShowSkillsIcons()
	{
		foreach(var gun in GameButtonPrefabs.skillButtons)
		{
			int level = gun.GetComponent<UIHandler>().unlockLevel;
			if(level <= 0) continue;
			
			bool isAnimTarget = (level == PlayFabUserInfoCtrl.currentLevel) && !(level == FinishGameCtrl.startCurrentLevel);
			
			var go = levelsObjects[level].addUnlockButton(gun, (isAnimTarget) ? animScalerPrefab : null);
			
			go.GetComponentInChildren<UIHandler>().unlocked = level <= PlayFabUserInfoCtrl.currentLevel;
			
			if(isAnimTarget)
			{
				iconsForAnimation.Add(go);
			}
		}
		
	}
	
	void ScrollToLevel(float level)
	{
		// Moves by the gap between the current x and -level*levelStep, so the content lands at
		// that x; RestrictWithinBounds then clamps at the ends.
		scrollView.MoveRelative(new Vector3(-level * levelStep, 0) - new Vector3(scrollView.transform.localPosition.x,0));
		scrollView.InvalidateBounds();
		scrollView.RestrictWithinBounds(true);
	}
	
	void ScrollToWidth(int width)
	{
		// Same as ScrollToLevel, with the target given in pixels.
		scrollView.MoveRelative(new Vector3(-width , 0) - new Vector3(scrollView.transform.localPosition.x,0));
		scrollView.InvalidateBounds();
		scrollView.RestrictWithinBounds(true);
	}
	
}
