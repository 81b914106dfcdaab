/*
 * Watches the match controller and loads a tutorial part once the player is in a private room, the
 * only state that sets canLoadSamePart. Update uses that flag to load part 3 when needLoadPart3
 * has been set, or else to load part 1 if it is not yet marked complete, marking it complete
 * before loading. The back button is hidden when part 1 is done and no part-3 load is pending.
 */
using UnityEngine;

public class TutorialAutoLoadPanel : MonoBehaviour {

	public static bool needLoadPart3 = false;

	public TutorialSelectionPanel tutorSelectionPanel;

	bool canLoadSamePart = false;

	public GameObject back;

	void Awake()
	{
		GetComponent<UIPanel>().enabled = true;
	}

	void OnEnable()
	{
		if (TutorialSelectionPanel.part1Completed && !needLoadPart3) {
			back.SetActive(false);
		} else {
			back.SetActive(true);
		}
	}

	// Use this for initialization
	void Start () {
		PhotonMatchCtrl.onStateChanged += OnMatchStateChanged;
	}

	void OnDestroy() {
		PhotonMatchCtrl.onStateChanged -= OnMatchStateChanged;
	}

	void OnMatchStateChanged(PhotonMatchCtrl.State state) {
		switch (state) {
		case PhotonMatchCtrl.State.NoNe:
		case PhotonMatchCtrl.State.CreatingPrivateRoom:
		case PhotonMatchCtrl.State.JoiningRandomRoom:
		case PhotonMatchCtrl.State.CreatingPablicRoom:
		case PhotonMatchCtrl.State.WaitingForPlayers:
		case PhotonMatchCtrl.State.InForeignRoom:
		case PhotonMatchCtrl.State.AcceptInvitation:
		case PhotonMatchCtrl.State.WaitForJoiningRandomRoom:
			canLoadSamePart = false;
			break;
		case PhotonMatchCtrl.State.InPrivateRoom:
			canLoadSamePart = true;
			break;
		default:
			canLoadSamePart = false;
			break;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (needLoadPart3) {
			if (canLoadSamePart) {
				needLoadPart3 = false;
				canLoadSamePart = false;
				back.SetActive(false);

				tutorSelectionPanel.LoadPart3();
			}

			// While a part-3 load is pending, the part-1 check is skipped even when the room is
			// not ready yet.
			return;
		}

		if (TutorialSelectionPanel.part1Completed) {
			return;
		}

		if (canLoadSamePart) {
			TutorialSelectionPanel.part1Completed = true;
			canLoadSamePart = false;
			tutorSelectionPanel.LoadPart1();
		}
	}

}
