/*
 * Drives a fill bar made of front, back and shield sprites, setting or tweening their fill and
 * alpha together.
 */
using UnityEngine;

public class NGUICPIndicator : MonoBehaviour
{
    public UISprite frontSprite;
    public UISprite backSprite;
    public UISprite shieldSprite;
    public float addToBack = 0.01f;

    public void SetFill(float value) {
        frontSprite.fillAmount = value;
        // The back sprite runs addToBack ahead of the front: a fill of 0.5 gives 0.51 with the
        // default 0.01.
        backSprite.fillAmount = value + addToBack;
    }

    public void SetAlpha(float value) {
        frontSprite.alpha = value;
        backSprite.alpha = value;
        shieldSprite.alpha = value;
    }

    public void tweenAlpha(float cpFadeTime, float value) {
        TweenAlpha.Begin(frontSprite.gameObject, cpFadeTime, value);
        TweenAlpha.Begin(backSprite.gameObject, cpFadeTime, value);
        // The shield tweens to half the requested alpha.
        TweenAlpha.Begin(shieldSprite.gameObject, cpFadeTime, value * 0.5f);
    }

    public void ShowShield(bool value) {
        // Skips the assignment when the state is unchanged.
        if (shieldSprite.enabled == value) return;
        shieldSprite.enabled = value;
    }
}
