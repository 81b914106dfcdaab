/*
 * Shows short-lived floating labels over world positions and recycles their label objects. AddText
 * sets up a pooled or new label from textTemplate. The controller's Update advances each active
 * text every frame and returns it to the pool once its end time passes. Each NGUIEventText
 * reprojects its world position every frame, adds its accumulated offset and starts its fade-out
 * near the end.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIEventTextController : MonoBehaviour {

    public UIRoot root;

    /// <summary>
    /// Assigned in Start, so AddText and RemoveText need this Start to have run.
    /// </summary>
    static public NGUIEventTextController This;

    public GameObject textTemplate;

    protected List<NGUIEventText> activeTexts = new List<NGUIEventText>();

    /// <summary>
    /// Pool of hidden label objects: GetSprite takes from the end and DeactivateSprite appends.
    /// </summary>
    protected List<GameObject> deactivatedSprites = new List<GameObject>();

    public static bool showDebugText = false;

    [System.Serializable]
    public class NGUIEventText {
        public string text = string.Empty;
        public int fontSize = 20;
        public Color fontColor = Color.white;
        public Vector3 speed = new Vector3(0.0f, 1.0f, 0.0f);
        public float duration = 2.0f;
        public float unFadeTime = 0.2f;
        public float fadeTime = 0.5f;

        // Second Step
        [HideInInspector]
        public Vector3 offcet = Vector3.zero;
        private bool useGravity;
        public int depth;

        // User don't see this
        [HideInInspector]
        public GameObject sprite;
        [HideInInspector]
        public float endTime = 0.0f;
        [HideInInspector]
        public Vector3 scenePosition;
        [HideInInspector]
        public bool faded;

        public NGUIEventText(string text) {
            this.text = text;
        }

        public NGUIEventText(string text, int fontSize, Color fontColor, Vector3 speed, float duration, float unFadeTime = 0.2f, float fadeTime = 0.5f, bool useGravity = false, int depth = 0) {
            this.text = text;
            this.fontSize = fontSize;
            this.fontColor = fontColor;
            this.speed = speed;
            this.duration = duration;
            this.fadeTime = fadeTime;
            this.unFadeTime = unFadeTime;
            this.useGravity = useGravity;
            this.depth = depth;
        }
        
        public void Update() {
            // Fade-out starts fadeTime before endTime. With duration 2 and fadeTime 0.5, a text
            // added at time 10 gets endTime 12 and starts fading at 11.5.
            if (!faded && (endTime-fadeTime) <= Time.time) {
                TweenAlpha.Begin(sprite, fadeTime, 0.0f);
                faded = true;
            }
            Vector3 viewPosition = Camera.main.WorldToScreenPoint(scenePosition);
            viewPosition.x *= multiplier;
            viewPosition.y *= multiplier;

            if (useGravity) {
                // With gravity, speed loses 10 units of vertical velocity per second, so an upward
                // speed slows and then turns downward.
                speed = speed + Vector3.down * Time.deltaTime*10;
            }
            
            
            offcet = offcet + speed;
            viewPosition = viewPosition + offcet;
            sprite.transform.localPosition = viewPosition;
        }
    }

    /// <summary>
    /// Scale from screen pixels to NGUI root units, manualHeight over screen height. It is shared
    /// by all texts and set in both Awake and Start.
    /// </summary>
    static float multiplier = 1.0f;

    public static void AddText(NGUIEventText eText, Vector3 position, bool itsDebugText = false, bool fogOfWar = true) {
        // Debug text is shown only while showDebugText is on, which F1 toggles.
        if (itsDebugText && !showDebugText)
            return;

        // Non-debug text at a position hidden by fog of war is dropped, unless fogOfWar is false.
        if (fogOfWar && !itsDebugText && !FogOfWarUnit.IsVisible(position, 0f))
            return;

        This.activeTexts.Add(eText);
        eText.sprite = This.GetSprite();
        UILabel label = eText.sprite.GetComponent<UILabel>();
        label.text = eText.text;
        label.fontSize = eText.fontSize;
        label.color = eText.fontColor;
        eText.endTime = Time.time + eText.duration;
        eText.scenePosition = position;
        eText.sprite.GetComponent<UIWidget>().depth = eText.depth;
        Vector3 viewPosition = Camera.main.WorldToScreenPoint(position);
        viewPosition.x *= multiplier;
        viewPosition.y *= multiplier;
        eText.sprite.transform.localPosition = viewPosition;
        // Fades in over unFadeTime up to the alpha of fontColor.
        TweenAlpha.Begin(eText.sprite, eText.unFadeTime, eText.fontColor.a);
    }

    public static void RemoveText(NGUIEventText eText) {
        This.DeactivateSprite(eText.sprite);
        This.activeTexts.Remove(eText);
    }

    protected GameObject GetSprite() {
        if (deactivatedSprites.Count > 0) {
            // Reuses the most recently pooled label before creating a new one.
            GameObject ret = deactivatedSprites[deactivatedSprites.Count - 1];
            deactivatedSprites.RemoveAt(deactivatedSprites.Count - 1);
            ret.SetActive(true);
            return ret;
        }
        return NGUITools.AddChild(gameObject, textTemplate);
    }

    protected void DeactivateSprite(GameObject sprite) {
        sprite.SetActive(false);
        deactivatedSprites.Add(sprite);
    }

    private void Awake() {
        multiplier = (float)this.root.manualHeight / (float)Screen.height;
    }

    void Start () {
        multiplier = (float)this.root.manualHeight / (float)Screen.height;
        This = this;
    }

    void Update () {
        if (Input.GetKeyDown(KeyCode.F1)) {
            showDebugText = !showDebugText;
        }
        for (int i = 0; i < activeTexts.Count; ++i) {
            if (activeTexts[i].endTime <= Time.time) {
                RemoveText(activeTexts[i]);
                // RemoveText shifts later items down, so i steps back to check the item now at
                // this index.
                --i;
            } else {
                activeTexts[i].Update();
            }
        }
    }
}
