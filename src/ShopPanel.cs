/*
 * Shows shop products in category tabs as a horizontal carousel and buys the centred product. Each
 * tab instantiates its prefabs once, caches them in a list, lays them out cellWidth apart from the
 * current view and exposes that list as products. Every frame, Update recycles items from one end
 * of the list to the other for endless scrolling and tracks the product nearest the view as
 * selectedProduct. Drag and momentum callbacks spring the view onto the nearest cell. OnBuy starts
 * a purchase, and waitForPurchase locks the buy button, scrolling and tab switching until the
 * callback arrives.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopPanel : MonoBehaviour {

	public UIScrollView scroll;
	/// <summary>
	/// Spacing between products; both layout and the nearest-cell arithmetic divide by it, so it
	/// must be nonzero.
	/// </summary>
	public float cellWidth = 570;
	public UILabel btnBuyPriceLabel;
	public GameObject btnBuy;
	public GameObject progressionSprite;
	public bool infinityScrolling = true;
	/// <summary>
	/// Momentum below this, measured in scroll-local x, counts as stopped and starts snapping.
	/// </summary>
	public float momentumEdge = 2;
	public float springStrength = 8;

	public GameObject menuBtnPremium;
	public GameObject premiumDescription;
	public GameObject[] premiumPrefabs;

	public GameObject menuBtnDetails;
	public GameObject[] detailPrefabs;

	public GameObject menuBtnMoney;
	public GameObject[] moneyPrefabs;

	public GameObject menuBtnWardrobe;

	/// <summary>
	/// Index of the product centred instantly after each tab switch, clamped to the list's range.
	/// </summary>
	public int firstIndex;

	/// <summary>
	/// Refers to one of the cached category lists, or null for the wardrobe, so reordering products
	/// during infinite scrolling reorders that cache as well.
	/// </summary>
	public List<GameObject> products = new List<GameObject>();

	[HideInInspector]
	public GameObject backPanel;

	protected ShopProductUIHandler selectedProduct;
	protected UIPanel panel;
	
	protected List<GameObject> _details = new List<GameObject>();
	protected List<GameObject> _moneys = new List<GameObject>();
	protected List<GameObject> _premiums = new List<GameObject>();
	
	/// <summary>
	/// Written only through the waitForPurchase property so that the buy button, spinner and scroll
	/// state stay in sync.
	/// </summary>
	private bool _waitForPurchase = false;

	protected GameObject _currentMenuBtn;

	private void Awake()
	{
		scroll.onDragStarted += OnDragStarted;
		scroll.onDragFinished += OnDragFinished;
		scroll.onMomentumMove += OnMomentumMove;
		panel = GetComponent<UIPanel>();
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		UpdateScroll();
	}

	void OnEnable()
	{
		if (backPanel != null) {
			backPanel.GetComponent<MatchGamePanel>().stayInRoom = true;
		}

		// The catalog is requested only when it is empty; OnBuy searches this list, so buying does
		// nothing until the catalog has been filled.
		if (PlayFabInventoryCtrl.catalogItems.Count <= 0) {
			PlayFabInventoryCtrl.UpdateCatalog(null);
		}


		// Resets the lock and its UI on each enable, even when a purchase callback from an earlier
		// opening has not yet arrived.
		waitForPurchase = false;
		// Details is the tab opened on each enable; if it is already current, OnMenuClick returns
		// early and the items are not laid out again.
		OnMenuClick(menuBtnDetails);

	}

	public void OnBack()
	{
		backPanel.SetActive(true);
		gameObject.SetActive(false);
	}

	public void OnBuy()
	{
		if (selectedProduct == null) {
			return;
		}

		// Linear search by product id; if no catalog item matches, nothing is bought and the lock
		// stays off.
		foreach (var item in PlayFabInventoryCtrl.catalogItems) {
			if (item.ItemId == selectedProduct.productId) {
				// Virtual and real prices come from separate dictionaries keyed by the same
				// currency name, and the price is cast to int.
				if(selectedProduct.itsVirtualCurrency)
				{
					PlayFabInventoryCtrl.PurchaseItem(item.ItemId, selectedProduct.productCurrencyName, (int)item.VirtualCurrencyPrices[selectedProduct.productCurrencyName], BuyCallBack);
				}
				else
				{
					PlayFabInventoryCtrl.PurchaseItem(item.ItemId, selectedProduct.productCurrencyName, (int)item.RealCurrencyPrices[selectedProduct.productCurrencyName], BuyCallBack);
				}
				
				waitForPurchase = true;
				
				break;
			}
		}
	}

	/// <summary>
	/// The result is ignored; success and failure both only unlock the UI.
	/// </summary>
	private void BuyCallBack(bool result)
	{
		waitForPurchase = false;
	}
	
	/// <summary>
	/// Setting true hides the buy button, shows the progress sprite and disables scrolling; setting
	/// false reverses all three.
	/// </summary>
	private bool waitForPurchase {
		get { return _waitForPurchase; }
		set {
			_waitForPurchase = value;
			btnBuy.SetActive(!_waitForPurchase);
			progressionSprite.SetActive(_waitForPurchase);
			scroll.enabled = !_waitForPurchase;
		}
	}

	private void OnClickProduct(ShopProductUIHandler handler)
	{
		ScrollToProduct(handler);
	}

	/// <summary>
	/// Centres a product by making the scroll x equal to the negated local x of the product.
	/// Example: with the scroll at x -100 and the product at 570, instant mode moves by 100 - 570 =
	/// -470 and ends at -570. Otherwise a spring at double springStrength animates to the same
	/// spot.
	/// </summary>
	private void ScrollToProduct(ShopProductUIHandler handler, bool instant = false)
	{
		if (instant) {
			scroll.MoveRelative(new Vector3(-scroll.transform.localPosition.x - handler.transform.localPosition.x, 0));

		} else {
			Vector3 pos = scroll.transform.localPosition;
            pos.x = -handler.transform.localPosition.x;
			SpringPanel.Begin(scroll.gameObject, pos, springStrength * 2);
		}
	}

	public void OnMenuClick(GameObject btn)
	{
		// Tab switching is blocked while a purchase is pending, and clicking the current tab does
		// nothing.
		if (waitForPurchase) {
			return;
		}

		if (btn == _currentMenuBtn) {
			return;
		}

		if (_currentMenuBtn != null) {
			TweenScale.Begin(_currentMenuBtn, 0.25f, Vector3.one * 0.6f);
		}

		if (btn != null) {
			TweenScale.Begin(btn, 0.25f, Vector3.one * 0.7f);
		}

		// Each branch hides the other three categories before showing its own, so only one set of
		// products stays active; a button that matches no tab leaves products unchanged.
		if (menuBtnPremium == btn) {
			HideDetails();
			HideMoneys();
			HideWardrobe();
			UpdatePremiums();

		} else if (menuBtnDetails == btn) {
			HidePremiums();
			HideMoneys();
			HideWardrobe();
			UpdateDetails();

		} else if (menuBtnMoney == btn) {
			HidePremiums();
			HideDetails();
			HideWardrobe();
			UpdateMoney();

		} else if (menuBtnWardrobe == btn) {
			HidePremiums();
			HideDetails();
			HideMoneys();
			UpdateWardrobe();
		}

		_currentMenuBtn = btn;

		// Wardrobe sets products to null and skips this instant centring.
		if (products != null && products.Count > 0) {
			ScrollToProduct(products[Mathf.Clamp(firstIndex, 0, products.Count - 1)].GetComponent<ShopProductUIHandler>(), true);
		}

		// The buy button is hidden only for the wardrobe's null list; an empty prefab array still
		// shows it.
		btnBuy.SetActive(products != null);
	}

	/// <summary>
	/// Lays items out from the point under the current view (negated scroll x, y zeroed), one
	/// cellWidth apart. Example: at scroll x -1140 with cellWidth 570, items go to 1140, 1710,
	/// 2280. The first call instantiates the prefabs and hooks their clicks. Later calls only
	/// reactivate and re-place the cached items, in whatever order infinite scrolling left them.
	/// </summary>
	private void UpdateMoney()
	{
		Vector3 pos = -scroll.transform.localPosition;
		pos.y = 0;
		
		if (_moneys.Count <= 0) {
			foreach (var prefab in moneyPrefabs) {
				var child = NGUITools.AddChild(scroll.gameObject, prefab);
				_moneys.Add(child);
				
				child.transform.localPosition = pos;
				child.GetComponent<ShopProductUIHandler>().onClick += OnClickProduct;
				
				pos += new Vector3(cellWidth, 0);
			}
		} else {
			foreach (var child in _moneys) {
				child.SetActive(true);
				child.transform.localPosition = pos;
				pos += new Vector3(cellWidth, 0);
			}
		}
		
		products = _moneys;
	}

	private void HideMoneys()
	{
		foreach (var child in _moneys) {
			child.SetActive(false);
		}
	}

	/// <summary>
	/// Same layout and caching as UpdateMoney, applied to the detail prefabs.
	/// </summary>
	private void UpdateDetails()
	{
		Vector3 pos = -scroll.transform.localPosition;
		pos.y = 0;

		if (_details.Count <= 0) {
			foreach (var prefab in detailPrefabs) {
				var child = NGUITools.AddChild(scroll.gameObject, prefab);
				_details.Add(child);
				
				child.transform.localPosition = pos;
				child.GetComponent<ShopProductUIHandler>().onClick += OnClickProduct;
				
				pos += new Vector3(cellWidth, 0);
			}
		} else {
			foreach (var child in _details) {
				child.SetActive(true);
                child.transform.localPosition = pos;
				pos += new Vector3(cellWidth, 0);
			}
		}
		
		products = _details;
	}

	private void HideDetails()
	{
		foreach (var child in _details) {
			child.SetActive(false);
		}
	}
	
	/// <summary>
	/// Same layout and caching as UpdateMoney for the premium prefabs; it also shows the premium
	/// description, which HidePremiums hides again.
	/// </summary>
	private void UpdatePremiums()
	{
		Vector3 pos = -scroll.transform.localPosition;
		pos.y = 0;
		
		if (_premiums.Count <= 0) {
			foreach (var prefab in premiumPrefabs) {
				var child = NGUITools.AddChild(scroll.gameObject, prefab);
				_premiums.Add(child);
				
				child.transform.localPosition = pos;
				child.GetComponent<ShopProductUIHandler>().onClick += OnClickProduct;
				
				pos += new Vector3(cellWidth, 0);
			}
		} else {
			foreach (var child in _premiums) {
				child.SetActive(true);
                child.transform.localPosition = pos;
				pos += new Vector3(cellWidth, 0);
			}
		}

		products = _premiums;

		premiumDescription.SetActive(true);
	}

	private void HidePremiums()
	{
		foreach (var child in _premiums) {
			child.SetActive(false);
		}

		premiumDescription.SetActive(false);
	}

	/// <summary>
	/// With products null, UpdateScroll and MoveToNearest skip their work and the buy button is
	/// hidden.
	/// </summary>
	private void UpdateWardrobe()
	{
		products = null;
	}

	private void HideWardrobe()
	{
		
	}
	
	/// <summary>
	/// Recycles items, then marks the product nearest the view as selected and clears the previous
	/// selection. The price label shows productPrice divided by dividePriceTo and is updated only
	/// when the selection changes.
	/// </summary>
	private void UpdateScroll()
	{
		if (waitForPurchase || products == null || products.Count <= 0) {
			return;
		}

		UpdateInfinityScroll();
		
		var selected = products[FindNearestChildIndex(false)].gameObject.GetComponent<ShopProductUIHandler>();
		if (selectedProduct != selected) {
			if (selectedProduct != null) {
				selectedProduct.selected = false;
			}
			if (selected != null) {
				selected.selected = true;
			}
			selectedProduct = selected;
			if (selected != null) {
				btnBuyPriceLabel.text = (selected.productPrice / selected.dividePriceTo).ToString();
			}
		}
	}

	/// <summary>
	/// Finds the visible run of products: first is where a visible run begins, and last is the
	/// final index of a run of at least two. The scan stops at the first hidden item after last.
	/// When fewer than two adjacent items are visible, first &gt;= last and nothing moves. Half the
	/// difference between the hidden counts on each side is carried across. Example: 10 products
	/// with 0..2 visible gives left 0, right 7 and k 3, so the last three items move to the front.
	/// </summary>
	private void UpdateInfinityScroll()
	{
		if (!infinityScrolling) {
			return;
		}
		
		int first = 0;
		int last = 0;
		bool isVisibleLast = false;
		for (int i = 0; i < products.Count; i++)
		{
			var isVisible = products[i].GetComponent<UIWidget>().isVisible;
			
			if(isVisible)
			{
				if(isVisibleLast)
				{
					last = i;
				}
				else
				{
					first = i;
				}
			}
			else
			{
				if(last > 0)
				{
					break;
				}
			}
			
			isVisibleLast = isVisible;
		}
		
		if(first >= last)
		{
			return;
		}
		
		int left = first;
		int right = products.Count - last - 1;
		
		if(left < right)
		{
			int k = right - left;
			k /= 2;
			
			for (int i = 0; i < k; i++)
			{
				// Before it is moved, the tail item is placed one cell left of the current head,
				// so positions stay contiguous with list order.
				products[products.Count - 1].transform.localPosition = products[0].transform.localPosition - new Vector3(cellWidth, 0);
				products.Insert(0, products[products.Count - 1]);
				products.RemoveAt(products.Count - 1);
			}
		}
		else if(left > right)
		{
			int k = left - right;
			k /= 2;
			
			for (int i = 0; i < k; i++)
			{
				// The head item is placed one cell right of the current tail before it is
				// appended, for the same reason.
				products[0].transform.localPosition = products[products.Count - 1].transform.localPosition + new Vector3(cellWidth, 0);
				products.Add(products[0]);
				products.RemoveAt(0);
			}
		}
		
	}

	private void OnDragStarted()
	{
	}
	
	private void OnDragFinished()
	{
		OnMomentumMove();
	}
	
	/// <summary>
	/// A drag that ends with momentum goes through the same check, so snapping waits until the
	/// momentum decays below momentumEdge.
	/// </summary>
	private void OnMomentumMove()
	{
		if (Mathf.Abs(GlobalToLocalDelta(scroll.transform, scroll.currentMomentum).x) < momentumEdge) {
			MoveToNearest();
		}
	}

	private void MoveToNearest()
	{
		if (products == null || products.Count <= 0) {
			return;
		}
		
		Vector3 pos = scroll.transform.localPosition;
		pos.x =  -products[FindNearestChildIndex(true)].transform.localPosition.x;
		SpringPanel.Begin(scroll.gameObject, pos, springStrength);
	}
	
	/// <summary>
	/// Measures the absolute distance from the first product to the view and splits it into whole
	/// cells plus a remainder. The index rounds up when the remainder reaches koef of a cell. koef
	/// is 0.5, or with movement 0.7 for positive local momentum and 0.3 otherwise. Example:
	/// cellWidth 570 and distance 1300 give index 2 with remainder 160, which is below 285, so the
	/// index stays 2. The result is clamped to valid indices.
	/// </summary>
	private int FindNearestChildIndex(bool useMovment = false)
	{
		float dif = Mathf.Abs(scroll.transform.localPosition.x + products[0].transform.localPosition.x);
		float dif1 = dif % cellWidth;
		
		
		int index = (int)Mathf.Floor(dif / cellWidth);
		
		float koef = 0.5f;
		
		if(useMovment)
		{
			koef = GlobalToLocalDelta(scroll.transform, scroll.currentMomentum).x > 0 ? 0.7f : 0.3f;
		}
		
		if(dif1 >= cellWidth * koef)
		{
			index++;
		}

		return Mathf.Clamp(index, 0, products.Count - 1);
	}

	/// <summary>
	/// Transforms both the vector and the origin as points and subtracts them, which removes
	/// translation and leaves the vector expressed in mTrans's local axes.
	/// </summary>
	private Vector3 GlobalToLocalDelta(Transform mTrans, Vector3 delta)
	{
		Vector3 localEnd = mTrans.InverseTransformPoint(delta);
		Vector3 localStart = mTrans.InverseTransformPoint(Vector3.zero);

		return localEnd - localStart;
	}
}
