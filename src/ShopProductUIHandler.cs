/*
 * Base shop tile: on enable it reads its price from the PlayFab catalog, the selected property
 * animates the tile between full and 0.8 scale while fading the price out or in, and a release
 * near the press point invokes onClick.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

public class ShopProductUIHandler : MonoBehaviour
{
    public OnClickDelegate onClick;
    public GameObject priceObj;

    protected bool _selected;

    private Vector3 mousePos;
    public string productId;
    public bool itsVirtualCurrency = true;
    public string productCurrencyName = "GD";
    public float dividePriceTo = 1;
    /// <summary>
    /// Keeps 999999 when no catalog item matches productId.
    /// </summary>
    [HideInInspector]
    public int productPrice = 999999;

    public bool selected
    {
        get { return _selected; }
        set
        {
            // Setting the same value again returns early, so running tweens are not restarted.
            if (_selected == value)
                return;
            _selected = value;

            if (value)
            {
                TweenScale.Begin(gameObject, 0.2f, Vector3.one);
                TweenAlpha.Begin(priceObj, 0.1f, 0);
            }
            else
            {
                TweenScale.Begin(gameObject, 0.2f, Vector3.one * 0.8f);
                TweenAlpha.Begin(priceObj, 0.1f, 1);
            }
        }
    }

    void Start()
    {
        // Tiles placed at full scale start at the unselected 0.8 scale.
        if (transform.localScale == Vector3.one)
            transform.localScale = Vector3.one*0.8f;
    }

    protected virtual void OnEnable()
    {
        foreach (var item in PlayFabInventoryCtrl.catalogItems)
        {
            if (item.ItemId == productId)
            {
                if (itsVirtualCurrency)
                {
                    productPrice = (int)item.VirtualCurrencyPrices[productCurrencyName];
                }
                else
                {
                    productPrice = (int)item.RealCurrencyPrices[productCurrencyName];
                }

                priceObj.GetComponentInChildren<UILabel>().text = (productPrice / dividePriceTo).ToString("G");
                return;
            }
        }
    }

    public virtual void OnPress(bool pressed)
    {
        if (onClick == null)
            return;

        if (pressed)
            mousePos = Input.mousePosition;

        // A release counts as a click only within 50 pixels of where the press happened, so
        // dragging the list does not select a tile; without a handler nothing is tracked.
        if (!pressed && Vector3.Distance(mousePos, Input.mousePosition) <= 50f)  // tolerance checking
            onClick(this);
    }

    public delegate void OnClickDelegate(ShopProductUIHandler handler);
}
