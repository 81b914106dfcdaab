/*
 * Acts as a static facade over one scene instance, reached through This, for the tutorial UI. It
 * keeps the objective entries laid out in a grid, reusable description popups looked up by name,
 * teacher text with optional audio, and the scene changes between tutorial parts. Each frame it
 * also steers an arrow that is attached to the local player toward whatever transform
 * NGUIArrowAnchor last registered.
 */
using System.Collections.Generic;
using UnityEngine;

public class NGUITutorialCtrl : MonoBehaviour {
	/// <summary>
	/// Assigned in Awake, and every static method reads it, so an instance must have woken before
	/// any of them is called.
	/// </summary>
	protected static NGUITutorialCtrl This;

	public UIGrid objectivesGrid;
	public GameObject objetivePrefab;
	
	public GameObject tutorialDescriptionPrefab;
	public GameObject tutorialDescriptionsRoot;

	/// <summary>
	/// Returns the UIRoot found on the same GameObject during Awake.
	/// </summary>
	public static UIRoot uiRoot { get { return This.root; } }

	public UITeacherHandler teacher;
	private UIRoot root;

	public AudioSource teacherSoundChanel;

	public string part2SceneName;

	/// <summary>
	/// These lists are static, so Awake replaces them with new ones so that entries from a previous
	/// scene's instance are not carried over.
	/// </summary>
	private static List<UIObjectiveHandler> objectives = new List<UIObjectiveHandler>();
	private static List<GameObject> createdTutorialDescriptions = new List<GameObject>();

	/// <summary>
	/// Spawns the objective prefab under the grid and copies the name, text and event lists into
	/// its handler. The lists are assigned by reference, so the handler shares the caller's list
	/// objects. The entry is tracked for later removal by name, and the grid is re-laid out so the
	/// new child takes its slot.
	/// </summary>
	public static void AddObjective(string uniqueName, string text, List<string> trueEvents, List<string> falseEvents){
		GameObject go = NGUITools.AddChild(This.objectivesGrid.gameObject, This.objetivePrefab);
		
		UIObjectiveHandler handler = go.GetComponent<UIObjectiveHandler>();
		
		handler.uniqueName = uniqueName;
		handler.SetText(text);
		handler.trueEvents = trueEvents;
		handler.falseEvents = falseEvents;
		
		objectives.Add(handler);

		This.objectivesGrid.Reposition();
	}

	/// <summary>
	/// Fades only the first objective whose name matches; an unknown name does nothing.
	/// </summary>
	public static void FadeRemoveObjective(string uniqueName, float fadeTime){
		foreach (var item in objectives) {
			if(item.uniqueName == uniqueName){
				item.FadeDestroy(fadeTime);
				return;
			}
		}
	}

	/// <summary>
	/// Returns right after the first match, because the overload removes the entry from the list
	/// being iterated, and continuing the foreach after that would throw.
	/// </summary>
	public static void RemoveObjective(string uniqueName){
		foreach (var item in objectives) {
			if(item.uniqueName == uniqueName){
				RemoveObjective(item);
				return;
			}
		}
	}

	/// <summary>
	/// Drops the handler from tracking and from the grid before destroying it, then repositions the
	/// grid so the remaining entries close the gap.
	/// </summary>
	public static void RemoveObjective(UIObjectiveHandler handler){
		objectives.Remove(handler);
		
		This.objectivesGrid.RemoveChild(handler.transform);
		Destroy(handler.gameObject);

		This.objectivesGrid.Reposition();
	}

	/// <summary>
	/// Destroy only takes effect at the end of the frame, so DetachChildren also unparents whatever
	/// is still under the grid transform, including children that were never tracked here.
	/// </summary>
	public static void ClearAllObjective(){
		foreach (var item in objectives) {
			This.objectivesGrid.RemoveChild(item.transform);
			Destroy(item.gameObject);
		}

		objectives.Clear();

		This.objectivesGrid.transform.DetachChildren();
	}

	/// <summary>
	/// Reuses a previously created description with the same GameObject name by reactivating it, or
	/// otherwise creates one and names it so later lookups find it. Text, offset and orientation
	/// are applied in both cases, so a reused popup is fully reconfigured.
	/// </summary>
	protected static UITutorialDescription CreatTutorialDescription(string name, string text, Vector3 pixelOffcet, UITutorialDescription.Orientation orientation){
		GameObject desc = FindTutorialDescription(name);
		if (desc != null) {
			desc.SetActive(true);
		} else {
			desc = NGUITools.AddChild(This.tutorialDescriptionsRoot, This.tutorialDescriptionPrefab);
			createdTutorialDescriptions.Add(desc);
			desc.name = name;
		}


		UITutorialDescription tutorialDesc = desc.GetComponent<UITutorialDescription>();
		tutorialDesc.SetText(text);
		tutorialDesc.SetPixelOffcet(pixelOffcet);
		tutorialDesc.SetOrientation(orientation);
		return tutorialDesc;
	}

	/// <summary>
	/// Shows the description and makes it follow the local player.
	/// </summary>
	public static void CreatTutorialDescriptionOnPlayer(string name, string text, Vector3 pixelOffcet, UITutorialDescription.Orientation orientation) {
		UITutorialDescription tutorialDesc = CreatTutorialDescription(name, text, pixelOffcet, orientation);
		tutorialDesc.TrackPlayer();
	}

	/// <summary>
	/// Shows the description pinned to a fixed world position.
	/// </summary>
	public static void CreatTutorialDescriptionWorldPos(string name, string text, Vector3 pixelOffcet, UITutorialDescription.Orientation orientation, Vector3 worldPos) {
		UITutorialDescription tutorialDesc = CreatTutorialDescription(name, text, pixelOffcet, orientation);
		tutorialDesc.SetWorldPosition(worldPos);
	}

	/// <summary>
	/// Linear search by GameObject name that returns the first match, or null when there is none.
	/// </summary>
	protected static GameObject FindTutorialDescription(string name){
		foreach (var item in createdTutorialDescriptions) {
			if(item.name == name) return item;
		}

		return null;
	}

	void Awake(){
		This = this;
		root = GetComponent<UIRoot>();
		objectives = new List<UIObjectiveHandler>();
		createdTutorialDescriptions = new List<GameObject>();
	}

	void Start(){
		InitArrow();
	}
	void Update(){
		UpdateArrow();
	}

	/// <summary>
	/// When force is false and the teacher component is already enabled, the call is ignored, so a
	/// non-forced line cannot cut off one that is showing. A supplied clip replaces the channel's
	/// current clip and starts playing.
	/// </summary>
	public static void AddTeacherText(string text, float duration, AudioClip audio = null, bool force = true){
		if(force == false && This.teacher.enabled){
			return;
		}

		This.teacher.SetText(text, duration);
		if(audio != null){
			This.teacherSoundChanel.clip = audio;
			This.teacherSoundChanel.Play();
		}
	}

	/// <summary>
	/// Marks tutorial part 1 complete and sets the auto-load flag before loading the configured
	/// scene.
	/// </summary>
	public void LoadPart2(){
		TutorialSelectionPanel.CompleteTutorialPart_1();
		TutorialAutoLoadPanel.needLoadPart3 = true;
		Application.LoadLevel(part2SceneName);
	}

	/// <summary>
	/// Does the same bookkeeping as LoadPart2 but exits to the menu instead of loading a scene.
	/// </summary>
	public void LoadPart3(){
		TutorialSelectionPanel.CompleteTutorialPart_1();
		TutorialAutoLoadPanel.needLoadPart3 = true;
		NGUIMainHUD.ExitToMenu();
	}

	public GameObject arrowPrefab;

	/// <summary>
	/// Written and cleared by NGUIArrowAnchor; null hides the arrow.
	/// </summary>
	public static Transform arrowTargetPos;

	protected GameObject _arrow;
	/// <summary>
	/// Requires Player.localPlayer to exist by Start. The arrow spawns one unit above the player
	/// and is parented to them so it moves along, and it stays hidden until a target exists.
	/// </summary>
	private void InitArrow(){
		_arrow = Instantiate(arrowPrefab, Player.localPlayer.transform.position + Vector3.up, Player.localPlayer.transform.rotation) as GameObject;
		_arrow.transform.parent = Player.localPlayer.transform;
		_arrow.SetActive(false);
	}


	/// <summary>
	/// Hides the arrow when there is no target or when the target is within 5 units. Otherwise y is
	/// zeroed so the arrow only turns about the vertical axis. For example, a target offset of
	/// (10,2,0) has magnitude ≈10.2, so the arrow is shown and faces (1,0,0). The activeSelf checks
	/// avoid calling SetActive every frame.
	/// </summary>
	private void UpdateArrow(){
		if(arrowTargetPos == null){
			if(_arrow.activeSelf) _arrow.SetActive(false);
			return;
		}

		var diff = (arrowTargetPos.position - _arrow.transform.position);
		if(diff.magnitude <= 5){
			if(_arrow.activeSelf) _arrow.SetActive(false);
			return;
		}

		if(!_arrow.activeSelf) _arrow.SetActive(true);
		diff.y = 0;
		_arrow.transform.forward = diff.normalized;
	}
}
