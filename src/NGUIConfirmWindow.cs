/*
 * A yes/cancel dialog that reports the choice through onConfirm, if set, and then hides itself.
 */
using UnityEngine;

public class NGUIConfirmWindow : MonoBehaviour {
    public delegate void OnConfirm(bool value);

    /// <summary>
    /// When this is null, clicks only hide the window.
    /// </summary>
    public OnConfirm onConfirm;
    public UILabel label;

    public void OnClickYes() {
        if (onConfirm != null) {
            onConfirm(true);
        }
        gameObject.SetActive(false);
    }

    public void OnClickCancel() {
        if (onConfirm != null) {
            onConfirm(false);
        }
        gameObject.SetActive(false);
    }
}
