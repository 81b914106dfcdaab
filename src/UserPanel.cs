using UnityEngine;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;

public class UserPanel : MonoBehaviour {

	public GameObject panel;

	public UILabel userName;
	string currentName;

	public UILabel userPassword;
	string currentPass;

	public GameObject loginWithFacebook;

	public GameObject alert;
	public GameObject connectingScreen;
	public UILabel alertLabel;

	/// <summary>
	/// A live session skips the login form; otherwise saved credentials trigger an automatic
	/// sign-in.
	/// </summary>
	void Start () {
		needLoadPanel = false;
		loginWithFacebook.GetComponent<UIButton>().isEnabled = false;
		alert.SetActive(false);

		GameState.OnLaunchFrontend();

		if(PlayFabCtrl.isLogged)
		{
			proceed = true;
			needLoadPanel = true;
		}
		else
		{
			string lastName = SecurePlayerPrefs.GetString("lastUserName", "PREFS_KEY_PLACEHOLDER");
			string lastPass = SecurePlayerPrefs.GetString("lastUserPass", "PREFS_KEY_PLACEHOLDER");

			if (!string.IsNullOrEmpty(lastName) && !string.IsNullOrEmpty(lastPass)) {
				userName.text = lastName;
				userPassword.GetComponent<UIInput>().value = lastPass;
				OnSignIn();
			}
		}
		
		animator = GetComponent<Animator>();
	}

	public void Reset()
	{
		LevelingSystem.ResetAll();
	}
	
	public void ResetUserInfo()
	{
		SecurePlayerPrefs.SetString("lastUserName", string.Empty, "PREFS_KEY_PLACEHOLDER");
		SecurePlayerPrefs.SetString("lastUserPass", string.Empty, "PREFS_KEY_PLACEHOLDER");
		PlayerPrefs.Save();
	}
	
	void SaveUserInfo()
	{
		SecurePlayerPrefs.SetString("lastUserName", userName.text, "PREFS_KEY_PLACEHOLDER");
		SecurePlayerPrefs.SetString("lastUserPass", userPassword.GetComponent<UIInput>().value, "PREFS_KEY_PLACEHOLDER");
		PlayerPrefs.Save();
		needSaveUserInfo = false;
	}

	/// <summary>
	/// Callbacks only set showError and error; Update is what shows the alert.
	/// </summary>
	void WhenLoginPlayFab(bool result, string ErrorMessage)
	{
		if(result)
		{
            PlayFabCtrl.ValidateVersion(WhenValidateVersion);
		}
		else
		{
			connectingScreen.SetActive(false);
			showError = true;
			error = ErrorMessage;
		}
	}

	void WhenRegisteredUser(bool result, string ErrorMessage)
	{
		if(result)
		{
            PlayFabCtrl.ValidateVersion(WhenValidateVersion);
		}
		else
		{
			connectingScreen.SetActive(false);
			showError = true;
			error = ErrorMessage;
		}
	}

	void WhenValidateVersion(bool result, string ErrorMessage)
	{
		if(result)
		{
			_loadBasicCounter = 0;
			PlayFabCtrl.LoadBasik(WhenLoadedBasicPlayFab);
		}
		else
		{
			connectingScreen.SetActive(false);
			showError = true;
			error = ErrorMessage;
		}
	}

    int _loadBasicCounter = 0;
	void WhenLoadedBasicPlayFab(bool result)
	{
		if(result)
		{
			PhotonConnectionCtrl.Connect(PlayFabCtrl.PhotonCustomAuthenticationToken);
			PhotonChatCtrl.Connect();

            PlayFabUserInfoCtrl.LoadPrivateDataCallBack call = delegate(bool dataResult, Dictionary<string, UserDataRecord> dict) {

                if (dataResult)
                {
                    if (dict.ContainsKey("LastRoom"))
                    {
                       MatchGamePanel.lastRoom = dict["LastRoom"].Value;
                        Debug.Log("Last room: " + MatchGamePanel.lastRoom);
                    }

               		TutorialSelectionPanel.part1Completed = dict.ContainsKey(TutorialSelectionPanel.TUTORIAL_1_PLAYFAB_KEY);
                }

				// Set even when the data load fails, so the panel still opens with the default
				// tutorial and room values.
				needLoadPanel = true;
            };

            List<string> keys = new List<string>();
            keys.Add("LastRoom");
			keys.Add(TutorialSelectionPanel.TUTORIAL_1_PLAYFAB_KEY);
            
            PlayFabUserInfoCtrl.LoadPrivateData(keys, call);
		}
		else
		{
			Debug.LogError("Can't load Basik!");

            // Retries twice, so there are three attempts at most before logging out.
            if (_loadBasicCounter < 2)
            {
                _loadBasicCounter++;
                PlayFabCtrl.LoadBasik(WhenLoadedBasicPlayFab);
            }
            else
            {
                connectingScreen.SetActive(false);
                showError = true;
                error = "1988: Can't load basic data. Try later please.";
                PlayFabCtrl.LogOut();
            }
		}
	}

	public void OnAlertClosed()
	{
		alert.SetActive(false);
	}

	public void OnLoginWithFacebook()
	{
	}

	bool signUp, signIn, proceed;
	bool showError; string error;
	bool needLoadPanel;
	Animator animator;
	public void OnSignUp()
	{
		if (animator != null) {
			animator.SetBool("creation", true);
			// The first click starts the open animation and returns; sign-in needs a second click
			// once the state tagged "opened" is active.
			if (!animator.GetCurrentAnimatorStateInfo(0).IsTag("opened")) {
				return;
			}
		}

		Reset();

		signUp = true;
		needSaveUserInfo = true;
	}

	public void OnSignIn()
	{
		if (animator != null) {
			animator.SetBool("login", true);
			if (!animator.GetCurrentAnimatorStateInfo(0).IsTag("opened")) {
				return;
			}
		}

		Reset();

		signIn = true;
		needSaveUserInfo = true;
	}

	public void OnBack()
	{
		if (animator != null) {
			animator.SetBool("creation", false);
			animator.SetBool("login", false);
		}
	}

	void Update () 
	{
#if UNITY_EDITOR
		if (!signUp && !signIn) {
			 
			if (Input.GetKeyDown(KeyCode.F1)) {
				
				userName.text = "aaa";
                userPassword.GetComponent<UIInput>().value = "PASSWORD_PLACEHOLDER_1";

				OnSignIn();
			
			} else if(Input.GetKeyDown(KeyCode.F2)) {
				
				userName.text = "bbb";
                userPassword.GetComponent<UIInput>().value = "PASSWORD_PLACEHOLDER_2";

				OnSignIn();

			}

			if (Input.GetKeyDown(KeyCode.F3)) {
				
				userName.text = "sound1";
				userPassword.GetComponent<UIInput>().value = "PASSWORD_PLACEHOLDER_3";
				
				OnSignIn();
				
			} else if(Input.GetKeyDown(KeyCode.F4)) {
				
				userName.text = "sound2";
				userPassword.GetComponent<UIInput>().value = "PASSWORD_PLACEHOLDER_4";
				
				OnSignIn();
				
			}
		}
		
#endif
		if(signUp)
		{
			signUp = false;
			signIn = false;
			
			// Only sign-up checks length; sign-in sends whatever was typed.
			if(userName.text.Length < 3)
			{
				alert.SetActive(true);
				alertLabel.text = "User name is too short";
			}
			else
			{
				PlayFabCtrl.RegisterPlayFabUser(userName.text, userPassword.GetComponent<UIInput>().value, WhenRegisteredUser);
				proceed = true;
			}
		}
		else if(signIn)
		{
			signUp = false;
			signIn = false;
			
			PlayFabCtrl.LoginWithPlayFab(userName.text, userPassword.GetComponent<UIInput>().value, WhenLoginPlayFab);
			proceed = true;
		}
		
		if(proceed)
		{
			connectingScreen.SetActive(true);
			proceed = false;
		}
		
		if(showError)
		{
			showError = false;
			
			alert.SetActive(true);
			alertLabel.text = error;
		}
	}

	float _delayTime = -1;

	void LateUpdate()
	{
		// Waits 0.1 s after the lobby and chat are both ready, and restarts the wait if either one
		// drops.
		if (needLoadPanel && PhotonConnectionCtrl.InLobby() && PhotonChatCtrl.IsReady()){
            if (_delayTime == -1)
            {
                _delayTime = Time.time + 0.1f;
            }
            
            if (Time.time > _delayTime)
            {
                needLoadPanel = false;
                LoadPanel();
            }
        }
		else
        {
            _delayTime = -1;
        }
	}

	bool needSaveUserInfo = false;

	void LoadPanel()
	{
		connectingScreen.SetActive(false);
		panel.SetActive(true);
		
		gameObject.SetActive(false);

		// Credentials are stored only after a full successful load, so failed logins are never
		// saved.
		if (needSaveUserInfo) {
			SaveUserInfo();
		}
	}
}
