/*
 * Holds one static game mode that all code shares, with a static method for each transition.
 * SetState stores the mode and raises onStateChanged only when the value actually changes. Awake
 * pushes the inspector's starting state. OnApplicationQuit sets a flag that can be read through
 * aplicatiIsonQuit.
 */
using UnityEngine;

public class GameState : MonoBehaviour {

	public delegate void OnStateChanged(State state);

	public static OnStateChanged onStateChanged;

	private static bool _aplicationQuit;

	public enum State {
		InMenu,
		InGame,
		FinisBoard,
		Tutorial,
		Tutorial_Menu,
		LoadingScene
	}
	
	public State state = State.InGame;
	
	private static State _activeState = State.InGame;
	/// <summary>
	/// Setting the current state again returns early, so subscribers never receive a duplicate
	/// notification.
	/// </summary>
	private static void SetState(State newState)
	{
		if (newState == _activeState) {
			return;
		}
		_activeState = newState;

		if (onStateChanged != null) {
			onStateChanged(_activeState);
		}
	}

	public static State activeState
	{
		get
		{
			return _activeState;
		}
	}

	public static bool AnyIngameState()
	{
		// Tutorial counts as in-game; Tutorial_Menu, FinisBoard, InMenu and LoadingScene do not.
		return _activeState == State.InGame || _activeState == State.Tutorial;
	}

	void Awake()
	{
		SetState(state);
	}
	
	public static void FinishThisGame()
	{
        SetState(State.FinisBoard);
	}

	public static void OnLaunchFrontend()
	{
		SetState(State.InMenu);
        // The message is sent even when the state was already InMenu and no change event fired.
        PhotonNet.SendMsg("OnFrontedStarted");
	}

	public static void OnStartGame()
	{
		SetState(State.InGame);
	}

	public static void OnLoadingScene()
	{
		SetState(State.LoadingScene);
	}

	public static void OnLeaveGame()
	{
		SetState(State.InMenu);
	}

	public static void OnTutorial()
	{
		SetState(State.Tutorial);
	}

	public static void OnTutorFrontend()
	{
		SetState(State.Tutorial_Menu);
	}

	public static bool aplicatiIsonQuit
	{
		get { return _aplicationQuit; }
	}

	void OnApplicationQuit() {
		_aplicationQuit = true;
	}
}
