/*
 * Wraps a button that switches between an invite look and a remove look. Setting active enables or
 * disables the button and fades the optional back sprite to the button's default or disabled color
 * over 0.2 seconds. Setting isInvite swaps both the shown sprite and the button's normal sprite.
 * Awake starts it in the invite state.
 */
using UnityEngine;

public class InviteButton : MonoBehaviour
{
    public string inviteSpriteName;
    public string removeSpriteName;
    public int index;
    public UISprite sprite;
    public UIButton button;
    public UISprite back;

    public bool active
    {
        get
        {
            return button.isEnabled;
        }
        set
        {
            button.isEnabled = value;
            if (back != null)
                TweenColor.Begin(back.gameObject, 0.2f, value ? button.defaultColor : button.disabledColor);
        }
    }

    private bool _isInvite = true;
    public bool isInvite
    {
        get
        {
            return _isInvite;
        }
        set
        {
            _isInvite = value;
            if(value)
            {
                // An empty sprite name leaves the current sprite as it is, though the flag still
                // changes.
                if (!string.IsNullOrEmpty(inviteSpriteName))
                {
                    sprite.spriteName = inviteSpriteName;
                    sprite.MarkAsChanged();
                    // The button's normal sprite is set as well, so when the button leaves hover
                    // or press it returns to the new sprite rather than the old one.
                    button.normalSprite = inviteSpriteName;
                }
                
            }
            else
            {
                if (!string.IsNullOrEmpty(removeSpriteName))
                {
                    sprite.spriteName = removeSpriteName;
                    sprite.MarkAsChanged();
                    button.normalSprite = removeSpriteName;
                }
            }
        }
    }

    void Awake()
    {
        isInvite = true;
    }
}
