/*
 * Fits a background sprite around a label, re-sizing it whenever text or width changes through
 * these two properties.
 */
using UnityEngine;

public class DescriptionCtrl : MonoBehaviour
{
    public UILabel label;

    public UISprite sprite;

    public string text
    {
        get
        {
            return label.text;
        }
        set
        {
            label.text = value;
            UpdateSize();
        }
    }

    public int labelWidth
    {
        get
        {
            return label.width;
        }
        set
        {
            label.width = value;
            UpdateSize();
        }
    }

    void UpdateSize()
    {
        // The label's local offset becomes padding on both sides; e.g. label height 40 at local y
        // -10 gives sprite height 40 + 10*2 = 60.
        sprite.height = label.height + (int)Mathf.Abs(label.transform.localPosition.y) * 2;
        sprite.width = label.width + (int)Mathf.Abs(label.transform.localPosition.x) * 2;
    }
}
