/*
 * Runs a paged tutorial schematic. A ScrollViewCtrl reports page changes, and each new page
 * restarts its part's Animator and highlights its index sprite. The right arrow is shown only for
 * pages whose animation has reported finishing, through TutorialSchematicPart calling OnPlayed. On
 * the last page, the arrow handler leaves the Photon room, blanks the saved LastRoom value and
 * loads another scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialSchematicCtrl : MonoBehaviour
{
    public GameObject[] indexSprites;
    public List<Animator> parts = new List<Animator>();
    public GameObject arrowRight;
    private ScrollViewCtrl viewCtrl;
    /// <summary>
    /// Parts whose animation has finished at least once, each stored a single time.
    /// </summary>
    private List<Animator> playedParts = new List<Animator>();
    /// <summary>
    /// -1 means no page has been shown yet; OnPlayed ignores reports until a page is.
    /// </summary>
    private int currentIndex = -1;
    private GameObject currentIndexSprite;

    void Awake()
    {
        // Subscribes in Awake so the ScrollTo in Start already reaches OnScrollTo.
        viewCtrl = GetComponent<ScrollViewCtrl>();
        viewCtrl.onScrollTo += OnScrollTo;
    }

    void Start()
    {
        viewCtrl.ScrollTo(0);
    }

    public void OnArrow()
    {
        // Only the last page acts; the arrow does nothing here on earlier pages.
        if (currentIndex == parts.Count - 1)
        {
            Debug.Log("Exit");
            PhotonNet.Clear();
            PhotonNet.LeaveRoom();
            var keys = new Dictionary<string, string>();
            keys["LastRoom"] = string.Empty;
            PlayFabUserInfoCtrl.SavePrivateData(keys, null);
            Application.LoadLevel(1);
        }
    }

    private void OnScrollTo(int index)
    {
        // Clamps out-of-range pages; for example, index 7 with 5 parts becomes 4.
        index = Mathf.Clamp(index, 0, parts.Count - 1);
        // The arrow is updated before the same-page check, so scrolling back to the current page
        // still refreshes it.
        if (playedParts.IndexOf(parts[index]) < 0) arrowRight.SetActive(false);
        else arrowRight.SetActive(true);
        // Re-reporting the current page does not restart its animation.
        if (index == currentIndex) return;
        parts[index].SetTrigger("restart");
        currentIndex = index;
        // Pages that share an index sprite skip the highlight tweens.
        if (indexSprites[index] == currentIndexSprite) return;
        if (currentIndexSprite != null)
        {
            // Over 0.5 seconds, the previous sprite dims to half alpha and 0.7 scale while the new
            // one returns to full alpha and scale.
            TweenAlpha.Begin(currentIndexSprite, 0.5f, 0.5f);
            TweenScale.Begin(currentIndexSprite, 0.5f, Vector3.one * 0.7f);
        }
        currentIndexSprite = indexSprites[index];
        TweenAlpha.Begin(currentIndexSprite, 0.5f, 1f);
        TweenScale.Begin(currentIndexSprite, 0.5f, Vector3.one);
    }

    public void OnPlayed(GameObject obj)
    {
        var animator = obj.GetComponent<Animator>();
        if (animator == null) return;
        // Counts the report only for the part of the page currently shown, so a finished animation
        // on another page cannot reveal the arrow.
        if (playedParts.IndexOf(animator) < 0 && parts.IndexOf(animator) == currentIndex && currentIndex >= 0)
        {
            playedParts.Add(animator);
            arrowRight.SetActive(true);
        }
    }
}
