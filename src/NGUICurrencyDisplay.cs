/*
 * Shows two currency balances from PlayFabUserInfoCtrl in labels. It refreshes on enable and
 * whenever the currency-update event fires, but only while automaticUpdate is true.
 */
using UnityEngine;

public class NGUICurrencyDisplay : MonoBehaviour
{
    public UILabel moneyLabel;
    public UILabel detailsLabel;
    public bool automaticUpdate = true;

    public void UpdateCurrency() {
        moneyLabel.text = PlayFabUserInfoCtrl.GetCurrency("MO").ToString();
        detailsLabel.text = PlayFabUserInfoCtrl.GetCurrency("GD").ToString();
    }
    public void SetDetails(int value) {
        detailsLabel.text = value.ToString();
    }
    /// <summary>
    /// Manually set values stay only until the next automatic refresh.
    /// </summary>
    public void SetMoney(int value) {
        moneyLabel.text = value.ToString();
    }

    void Awake() {
        // Subscribing in Awake and unsubscribing in OnDestroy keeps the handler registered while
        // the object is disabled.
        PlayFabUserInfoCtrl.onUpdateCurrency += OnUpdateCurrency;
    }

    void OnDestroy() {
        PlayFabUserInfoCtrl.onUpdateCurrency -= OnUpdateCurrency;
    }

    void OnEnable() {
        OnUpdateCurrency();
    }

    private void OnUpdateCurrency() {
        if (automaticUpdate)
            UpdateCurrency();
    }
}
