/*
 * Shows a tooltip for this object once the mouse has stayed still, and hides it when the mouse
 * moves more than three pixels. Update drives both while trackMouse is set, and the tooltip is a
 * DescriptionCtrl child built from the shared Description prefab.
 */
using UnityEngine;

public class DescriptionUnit : MonoBehaviour
{
    public float onStayTime = 0.5f;
    public string title;
    public string text;
    public float price;
    DescriptionCtrl description = null;

    bool trackMouse = false;
    bool showed = false;
    /// <summary>
    /// Starts at MaxValue so Time.time minus it stays negative, and nothing shows until a first
    /// move has been recorded.
    /// </summary>
    float mousePosChangeTime = float.MaxValue;
    Vector3 mousePos;

    void Update()
    {
        if (trackMouse)
        {
            if (Vector3.Distance(mousePos, Input.mousePosition) > 3f)
            {
                mousePos = Input.mousePosition;
                mousePosChangeTime = Time.time;
                Hide();
            }
            else
            {
                // Shows only once the mouse has stayed within 3 pixels for longer than onStayTime;
                // e.g. 0.5 s.
                if ((Time.time - mousePosChangeTime) > onStayTime)
                    Show();
            }
        }

    }

    public void DescriptionOnHover(bool isOver)
    {
    }

    void Show()
    {
        if (showed)
            return;
        if (string.IsNullOrEmpty(text))
            return;
        // The tooltip object is created once as a child of this object and then reused.
        if (description == null)
        {
            GameObject describObject = NGUITools.AddChild(gameObject, GameButtonPrefabs.Description);
            description = describObject.GetComponent<DescriptionCtrl>();
        }
        description.gameObject.SetActive(true);
        // Assigning text through DescriptionCtrl also resizes its background.
        description.text = text;
        showed = true;
    }
    public void Hide()
    {
        if (!showed)
            return;
        if (description != null)
        {
            description.gameObject.SetActive(false);
        }
        showed = false;
    }
}
