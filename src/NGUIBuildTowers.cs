/*
 * Shows a ring of tower buttons around a tapped build spot and builds the chosen tower there.
 * NGUITouchedGameLayer records the camera target on press and, on a release without a drag, sets
 * onTouch. Update consumes that flag once, selects a tower node or a free seed, and calls Activate
 * to spawn one button per selected tower type. Repos runs every frame to keep the ring on the
 * spot's screen position. A button click builds on the selected node or seed, and Deactivate tears
 * the ring down; a tap while the ring is open only closes it.
 */
using System.Collections.Generic;
using UnityEngine;

public class NGUIBuildTowers : MonoBehaviour {
    public Transform anchor;
    public UIRoot root;
    public float radius = 3.0f;

    public GameObject towerPreview;

    /// <summary>
    /// Set through the static EnableBuilding; while true, touches on the game layer are ignored.
    /// </summary>
    private bool disableBuilding;

    private List<TowerInfo> buttons = new List<TowerInfo>();
    /// <summary>
    /// Assigned in Start, so the static methods need this instance's Start to have run.
    /// </summary>
    private static NGUIBuildTowers This;
    /// <summary>
    /// Update sets at most one of selectedSeed and selectedNode, and either one being set means the
    /// ring is open.
    /// </summary>
    private TowersController.TowerSeed selectedSeed;
    private TowersController.TowerNode selectedNode;
    private Vector3 pos;
    private bool onTouch;
    private bool wasInTactics;
    private Vector3 targetPos;
    private GameObject curretPreview;

    private void Start() {
        This = this;
        disableBuilding = false;
    }

    public static void EnableBuilding(bool enable) {
        This.disableBuilding = !enable;
    }

    public static bool IsShown() {
        return This.selectedSeed != null || This.selectedNode != null;
    }

    private void Update() {
        Repos();
        if (onTouch) {
            // To prevent infinite loop
            onTouch = false;
            if (NGUIManipulateTower.IsShown()) return;
            if (selectedSeed == null && selectedNode == null) {
                // Tower nodes under the last touch take precedence over seeds.
                TowersController.TowerNode node = TowersController.TouchTowerLayer(UICamera.lastTouchPosition);
                if (node != null) {
                    selectedSeed = null;
                    selectedNode = node;
                    pos = selectedNode.pos;
                    curretPreview = Instantiate(towerPreview, node.pos, towerPreview.transform.rotation) as GameObject;
                    Activate();
                } else {
                    // Falls back to a physics raycast and takes the first seed whose collider was
                    // hit, which is not taken and reports that it can be used.
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    TowersController.TowerSeed[] seeds = TowersController.seeds;
                    RaycastHit hit = new RaycastHit();
                    if (Physics.Raycast(ray, out hit)) {
                        foreach (TowersController.TowerSeed seed in seeds) {
                            Collider collider = seed.seed.GetComponent<Collider>();
                            if (hit.collider == collider && seed.taken == null && seed.seed.CanBeUsed()) {
                                selectedSeed = seed;
                                selectedNode = null;
                                pos = seed.seed.transform.position;
                                Activate();
                                break;
                            }
                        }
                    }
                }
            } else {
                Deactivate();
                selectedSeed = null;
                selectedNode = null;
            }
            // Repositions again so buttons created in this frame are placed in the same frame.
            Repos();
        }
    }

    private void Repos() {
        if (buttons == null || buttons.Count == 0) return;
        // k converts screen pixels to NGUI root units. With manualHeight 720 and a 1080-pixel
        // screen, k is about 0.667, and a point at (960, 540) becomes (640, 360).
        float k = (float)root.manualHeight / (float)Screen.height;
        Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);
        screenPos.x *= k;
        screenPos.y *= k;
        screenPos.z = 0.0f;
        float curAngle = 0.0f;
        // Buttons are spaced evenly on a circle of the given radius by rotating Vector3.up about
        // z. With 4 buttons the angles are 0, 90, 180 and 270 degrees, with the first button
        // straight up.
        float delta = 360.0f / buttons.Count;
        foreach (TowerInfo info in buttons) {
            Quaternion q = Quaternion.Euler(0.0f, 0.0f, curAngle);
            curAngle += delta;
            Vector3 v = (q * Vector3.up);
            info.towerButton.transform.localPosition = screenPos + v * This.radius;
        }
    }

    private void Activate() {
        // Adds one button per selected tower type whose prefab exists, turns dragging off and
        // hooks the click to OnClick.
        List<Tower.Type> selectedTowers = NGUIEquipController.This.GetSelectedTowers();
        foreach (Tower.Type type in selectedTowers) {
            GameObject prefab = GameButtonPrefabs.TowerTypeToButton(type);
            if (prefab == null) continue;
            TowerInfo info = new TowerInfo();
            info.towerType = type;
            info.towerButton = NGUITools.AddChild(This.anchor.gameObject, prefab);
            info.towerButton.layer = This.root.gameObject.layer;
            info.towerButton.GetComponent<TowerUIHandler>().draggable = false;
            info.towerButton.GetComponent<TowerUIHandler>().onClick += OnClick;
            This.buttons.Add(info);
        }
    }

    private void Deactivate() {
        if (This.curretPreview != null) {
            Destroy(This.curretPreview);
            This.curretPreview = null;
        }
        foreach (TowerInfo info in This.buttons) {
            NGUITools.Destroy(info.towerButton);
        }
        This.buttons.Clear();
        This.selectedSeed = null;
        This.selectedNode = null;
    }

    public void NGUITouchedGameLayer(bool isDown) {
        if (This.disableBuilding) return;
        // Touches are ignored while the selected tower list is empty.
        if (NGUIEquipController.This.GetSelectedTowers().Count <= 0) return;
        if (isDown) {
            wasInTactics = CameraManager.This.tacticsMode;
            targetPos = CameraManager.lastTargetPosition;
        }
        else {
            // If the camera target moved more than one unit between press and release, the gesture
            // counts as a drag and no tap is registered.
            if ((CameraManager.lastTargetPosition - this.targetPos).magnitude > 1.0f) return;
            onTouch = true;
        }
    }

    private void OnClick(GameObject btn) {
        // Maps the clicked button back to its tower type and tries the node before the seed. The
        // ring then closes whether or not a build call was made.
        Tower.Type t = GameButtonPrefabs.TowerButtonToType(btn);

        if (selectedNode != null) {
            TowersController.BuildTower(t, selectedNode);
        } else if (selectedSeed != null) {
            TowersController.BuildTower(t, selectedSeed);
        }

        Deactivate();
    }

    public struct TowerInfo {
        public Tower.Type towerType;
        public GameObject towerButton;
    }

}
