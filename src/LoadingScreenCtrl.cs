/*
 * Runs a persistent loading overlay as a small state machine. StartLoading shows the panel in
 * beforeLoading; Update fades it in, then loads level 2 and switches to loading. Once
 * WhenAllInited sets afterLoading, the panel fades out and the object destroys itself. While the
 * overlay is active, each frame recolours player name labels by connection and load status. The
 * static This field holds the live instance, and a newer instance destroys the older one.
 * Equipment icons are added once, when loading starts.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoadingScreenCtrl : MonoBehaviour {

	protected enum State
	{
		inActive = 000,
		beforeLoading = 100,
		loading = 200,
		afterLoading = 300,
	}
	static bool isStarted = false;
	protected static LoadingScreenCtrl This = null;
	public UITexture backTexture;
	public UIPanel panel;



	public List<DisconnectionPanel.PlayerVisualInfo> playersVisualInfos = new List<DisconnectionPanel.PlayerVisualInfo>();


	protected State state;
	
	
	public static void StartLoading()
	{
		// Ignored when no instance exists or a load is already running, so repeated calls do not
		// restart the fade.
		if (This == null || This.state != State.inActive)
			return;

		GameState.OnLoadingScene();
		
		PhotonNet.SetMatchPlayers ();
		This.panel.gameObject.SetActive (true);
		This.state = State.beforeLoading;
		This.ShowPlayersEquipment();

	}
	
	void Awake()
	{
		if (This != null)
			GameObject.Destroy(This.gameObject);
		This = this;

		isStarted = false;

		// Keeps the overlay alive through the level load started in Update_BeforeLoading, so it
		// can fade out in the new scene.
		DontDestroyOnLoad (gameObject);

		panel.alpha = 0f;
		panel.gameObject.SetActive (false);
	}
	
	
	// Update is called once per frame
	void Update () {
		if (This.state == State.inActive)
			return;

		switch(state)
		{
		case State.inActive: break;
		case State.beforeLoading: Update_Players(); Update_BeforeLoading();break;
		case State.loading: Update_Players(); break;
		case State.afterLoading: Update_Players(); Update_AfterLoading(); break;
		}

	}


	void Update_BeforeLoading()
	{
		// Each step is twice the unscaled frame time, capped at 0.1. At 60 fps that is about 0.033
		// per frame, so the panel is opaque in roughly half a second, and the fade still runs when
		// timeScale is 0.
		panel.alpha += Mathf.Clamp(1f * 2 * Time.unscaledDeltaTime, 0f, 0.1f);

		if (panel.alpha < 1f)
			return;
		
		state = State.loading;
		GameState.OnStartGame ();
		PhotonNet.LoadLevel(2);

	}

	void Update_Loading()
	{
	}

	void Update_Players()
	{
		// All labels are reset to grey placeholders first, so seats with no matching player stay
		// marked as empty.
		foreach(var visual in this.playersVisualInfos)
		{
			visual.nameLabel.text = "***";
			visual.nameLabel.color = Color.gray;
		}
		foreach(var player in PhotonNet.players)
		{
			var visual = DisconnectionPanel.GetPlayerVisualInfo(player.team, player.seq_id, this.playersVisualInfos);
			if (visual == null)
				continue;
			visual.nameLabel.text = player.name;
			// Green means loaded, white means online but still loading, and red means offline or
			// that this client is not in a room.
			if (player.isOnline && PhotonNetwork.inRoom)
			{
				if (player.isLoaded)
				{
					visual.nameLabel.color = Color.green;
				}
				else
				{
					visual.nameLabel.color = Color.white;
				}
			}
			else
			{
				visual.nameLabel.color = Color.red;
			}
		}
	}

	void Update_AfterLoading()
	{
		// Runs at half the fade-in speed, taking about one second to go from opaque to clear.
		panel.alpha -= Mathf.Clamp(1f * 1 * Time.unscaledDeltaTime, 0f, 0.1f);

		if (panel.alpha > 0)
			return;

		state = State.inActive;
		GameObject.Destroy(gameObject);
	}
	void WhenAllInited()
	{
		state = State.afterLoading;
	}


	void ShowPlayersEquipment()
	{
		foreach(var player in PhotonNet.players)
		{
			var visual = DisconnectionPanel.GetPlayerVisualInfo(player.team, player.seq_id, this.playersVisualInfos);
			if (visual == null)
				continue;
			var photonPlayer = PhotonPlayer.Find(player.photonPlayerID);
			if (photonPlayer == null)
				continue;
			var equipment = PhotonNet.GetEqupment(photonPlayer);

			UpdatePlayerEquipment(visual, equipment);
		}
	}
	void UpdatePlayerEquipment(DisconnectionPanel.PlayerVisualInfo visual, Dictionary<string, object> equipData)
	{
		// If the visual, its grid or the data is missing, the grid is left untouched.
		if(visual == null || visual.eqipmentGrid == null || equipData == null)
			return;

		if (equipData.ContainsKey("talents"))
		{
			var abilities = equipData["talents"] as string[];
			if (abilities != null)
			{
				foreach(var ability in abilities)
				{
					var prefab = GameButtonPrefabs.SkillIdToButton(ability);
					if (prefab == null)
						continue;
					NGUITools.AddChild(visual.eqipmentGrid.gameObject, prefab);
				}
			}
		}
		if (equipData.ContainsKey("abilities"))
		{
			var abilities = equipData["abilities"] as string[];
			if (abilities != null)
			{
				foreach(var ability in abilities)
				{
					var prefab = GameButtonPrefabs.AbilityIdToButton(ability);
					if (prefab == null)
						continue;
					NGUITools.AddChild(visual.eqipmentGrid.gameObject, prefab);
				}
			}
		}
		if (equipData.ContainsKey("towers"))
		{
			var towers = equipData["towers"] as string[];
			if (towers != null)
			{
				foreach(var tower in towers)
				{
					GameObject prefab = null;
					try
					{
						// Tower names are parsed into the enum; an unknown name throws, is logged,
						// and leaves prefab null, so that entry is skipped.
						prefab = GameButtonPrefabs.TowerTypeToButton((Tower.Type)System.Enum.Parse(typeof(Tower.Type), tower));
					}
					catch(System.Exception)
					{
						Debug.LogError("uunown tower: " + tower);
					}
					if (prefab == null)
						continue;

					NGUITools.AddChild(visual.eqipmentGrid.gameObject, prefab);
				}
			}

		}
		if (equipData.ContainsKey("reinforcement"))
		{
			var reinforcements = equipData["reinforcement"] as string[];
			if (reinforcements != null)
			{
				foreach(var reinforcement in reinforcements)
				{
					var prefab = GameButtonPrefabs.ReinforcementIdToButton(reinforcement);
					if (prefab == null)
						continue;

					NGUITools.AddChild(visual.eqipmentGrid.gameObject, prefab);
				}
			}
		}
		if (equipData.ContainsKey("gunsCount"))
		{
			// Guns are stored under the keys gun0 to gun(n-1), so a gunsCount of 2 reads gun0 and
			// gun1. A failure on one gun is logged without stopping the rest.
			int gunsCount = (int)equipData["gunsCount"];
			for(int i = 0; i < gunsCount; ++i)
			{
				try
				{
					if (equipData.ContainsKey("gun" + i))
					{
						var spec = GunController.ParceSpecific(equipData["gun" + i] as Dictionary<string, string>);
						if (spec == null)
							continue;
						var prefab = GameButtonPrefabs.WeaponIdToButton(spec.prototype);
						if (prefab == null)
							continue;
						var go = NGUITools.AddChild(visual.eqipmentGrid.gameObject, prefab);
						if (go == null)
							continue;
						var ctrl = go.GetComponent<WeaponUIHandler>();
						ctrl.InitSpecific(spec);
					}
				}
				catch(System.Exception e)
				{
					Debug.LogError("can't load gun: " + e);
				}
			}
	
		}
		
		// The grid is laid out once, after all categories have been added.
		visual.eqipmentGrid.Reposition();
		
	}
}
