/*
 * Builds the store list from the products IAPManager reports, grouped by category, and turns
 * IAPManager events into popup messages. Awake reads the products, and Start builds the list once
 * and hooks the wallet and purchase-success events. OnEnable resets the list position on later
 * visits and adds the progress and failure handlers, which OnDisable removes, while the success
 * handler lasts from Start until OnDestroy. A granted purchase adds gems through Wallet and/or
 * writes ad-block state to PlayerPrefs keys, which PopulateItems and the item controllers read to
 * hide or relabel ad items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using UnityEngine.Purchasing;
using Firebase.Analytics;


public class StoreScreen : MonoBehaviour
{
    #region Public Data

    public StoreScreenItemController itemPrefab;
    #endregion

    #region Private Data

    /// <summary>
    /// Lets the first OnEnable keep the container's scene position; every later enable puts it back
    /// at local y 442.
    /// </summary>
    bool firstTime = true;

    /// <summary>
    /// Item controllers set this when a buy is tapped; it is cleared on every enable and disable.
    /// </summary>
    public bool isBuyButtonClicked = false;
    bool isRestoreButtonClicked = false;

    #endregion

    #region Private class

    public class StoreScreenItem
    {
        public string title;
        public int cost;
        public Image img;
        public string storeID;
        public ProductType prodType;
    }

    #endregion

    #region Internal Data

    public Button backButton;
    public Text gemCountText;
    public Sprite gemsSmallPile;
    public Sprite gemsBigPile;
    public GameObject adBlockText;
    public Sprite noAdsImg;
    public Text bannerText;
    public GameObject itemsContainer;
    public GameObject gridPrefab;

    public GameObject bannerPrefab;
    public GameObject dummyPrefab;
    public GameObject acknowlegmentPopUp;
    public Text acknowlegmentPopUpCaption;
    public Text acknowlegmentPopUpText;
    public Button acknowlegmentPopUpButton;
    /// <summary>
    /// Product name of the last tapped item, written by StoreScreenItemController and used only in
    /// cancel and failure analytics event names.
    /// </summary>
    public string lastItemClicked = string.Empty;

    /// <summary>
    /// Products keyed by product id. GrantPurchase indexes it directly, so callers must first check
    /// that the id is present, as OnStorePurchaseSucceeded does.
    /// </summary>
    Dictionary<string, Core.IAPManager.CustomProduct> products = new Dictionary<string, Core.IAPManager.CustomProduct>();

    #endregion

    #region Global Methods


    public void Awake()
    {
        backButton.onClick.AddListener(OnBackButtonClicked);
        products = Config.IAPManager.GetProducts();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // A first Escape only closes an open popup; the store is left only when no popup is
            // showing.
            if (acknowlegmentPopUp.activeInHierarchy)
            {
                acknowlegmentPopUp.SetActive(false);
            }
            else
            {
                OnBackButtonClicked();
            }
        }
    }

    protected void Start()
    {
        // The count is set once here and after that kept current by the wallet's change event.
        gemCountText.text = Singleton<Wallet>.Instance.GemCount.ToString();
        Singleton<Wallet>.Instance.OnGemsCountChanged += OnWalletGemCountChanged;
        // Kept while the store is hidden, so a purchase that completes after the player left is
        // still granted.
        Core.Singleton<IAPManager>.Instance.OnPurchaseSucceededEvent += OnStorePurchaseSucceeded;
        acknowlegmentPopUpButton.GetComponent<Button>().onClick.AddListener(OnAcknowlegmentPopUpButtonClicked);
        // Start runs once per object, so the item list is built once; a purchase made while the
        // screen exists does not rebuild it.
        PopulateItems();


    }

    public void OnEnable()
    {
		Singleton<PlayersManager>.Instance.screenEnabledOnApplicationPause = this.gameObject;
		// The position reset skips the first enable, since firstTime is cleared only after this
		// check.
		if (!firstTime)
        {
            Vector3 pos = itemsContainer.transform.localPosition;
            pos.y = 442f;
            itemsContainer.transform.localPosition = pos;
        }
        firstTime = false;

        // If the user profile process is incomplete, the restore screen is opened on top of the
        // store.
        if (!Core.Singleton<UserProfileManager>.Instance.IsProcessCompleted())
        {
            UiManager.Instance.userProfileRestoreScreen.SetActive(true);
        }

        if (Core.Singleton<AdPolicyManager>.Instance.CheckForAdBlock())
        {
            // Because the notice stays hidden once turned off, the activeSelf check lets the -30
            // shift of the banner's parent happen once. GrantPurchase also hides the notice but
            // does not shift the banner, so after a purchase this shift no longer runs.
            if (adBlockText.gameObject.activeSelf)
            {
                adBlockText.gameObject.SetActive(false);
                Vector3 newVec = bannerText.transform.parent.gameObject.transform.localPosition;
                newVec.y = newVec.y - 30f;
                bannerText.transform.parent.gameObject.transform.localPosition = newVec;
            }
        }

        isBuyButtonClicked = false;

        // Subscribed here and removed in OnDisable so a hidden store never shows these popups; the
        // success handler is added once in Start.
        Core.Singleton<IAPManager>.Instance.OnInitStart += OnStoreInitStart;
        Core.Singleton<IAPManager>.Instance.OnInitialised += OnStoreInitialised;
        Core.Singleton<IAPManager>.Instance.OnInitialisationFailed += OnStoreInitialisationFailed;
        Core.Singleton<IAPManager>.Instance.OnPurchaseStart += OnStorePurchaseStart;
        Core.Singleton<IAPManager>.Instance.OnPurchaseCancelled += OnStorePurchaseCancelled;
        Core.Singleton<IAPManager>.Instance.OnPurchaseFailedEvent += OnStorePurchaseFailed;

        // Logged on every enable, so each visit to the store counts once.
        FirebaseAnalytics.LogEvent("MainScreen_Store");
    }

    private void PopulateItems()
    {
        // Any existing entries under the container are removed before the list is built again.
        List<GameObject> childList = new List<GameObject>();
        foreach (Transform child in itemsContainer.transform)
        {
            childList.Add(child.gameObject);
        }
        childList.ForEach(child => Destroy(child));

        Dictionary<GameConfig.StoreCategory, List<Core.IAPManager.CustomProduct>> storeItems = new Dictionary<GameConfig.StoreCategory, List<Core.IAPManager.CustomProduct>>();
        // Groups products by category. For example, A (Gems), B (Ads) and C (Gems) give Gems: [A,
        // C] and Ads: [B], with order inside a category following the dictionary's enumeration
        // order.
        foreach (KeyValuePair<string, Core.IAPManager.CustomProduct> item in products)
        {
            if (storeItems.ContainsKey(item.Value.category))
            {
                List<Core.IAPManager.CustomProduct> products = storeItems[item.Value.category];
                products.Add(item.Value);

                storeItems.Remove(item.Value.category);
                storeItems.Add(item.Value.category, products);
            }
            else
            {
                storeItems.Add(item.Value.category, new List<Core.IAPManager.CustomProduct>() { item.Value });
            }
        }


        // Sets the label on the banner prefab asset itself; this method does not instantiate the
        // banner.
        bannerPrefab.GetComponentInChildren<Text>().text = Core.Singleton<LanguageManager>.Instance.Localise("GEMS");

        foreach (KeyValuePair<GameConfig.StoreCategory, List<Core.IAPManager.CustomProduct>> item in storeItems)
        {
            foreach (var subItem in item.Value)
            {
                // Once the lifetime ad removal is owned, every remaining Ads item in this
                // category is skipped.
                if (PlayerPrefs.GetInt("StoreScreen.RemoveAllAdItems", 0) == 1 && subItem.category == GameConfig.StoreCategory.Ads)
                {
                    break;
                }

                // Hides only the ad product recorded as last bought, and only while the stored end
                // date in ticks is still in the future. Once that date passes, the item is listed
                // again; other ad products stay listed throughout.
                if (subItem.category == GameConfig.StoreCategory.Ads && PlayerPrefs.GetString("StoreScreen.AdBlockUsed", string.Empty) == subItem.id)
                {
                    if (long.Parse(PlayerPrefs.GetString("AdManager.AdBlockEndDate", "0")) > System.DateTime.UtcNow.Ticks)
                    {
                        continue;
                    }
                }

                StoreScreenItemController itemController = Instantiate(itemPrefab);
                // SetParent keeps world scale by default, so under a scaled container the local
                // scale would change; the next line copies the prefab's local scale back.
                itemController.transform.SetParent(itemsContainer.transform);
                itemController.transform.localScale = itemPrefab.transform.localScale;
                itemController.gameObject.SetActive(true);

                // PopulateItem fills the entry's texts and icon and stores the product id that its
                // buy click uses.
                itemController.PopulateItem(subItem);

            }
        }
    }

    void OnWalletGemCountChanged()
    {
        gemCountText.text = Singleton<Wallet>.Instance.GemCount.ToString();
    }



    void OnStoreInitStart()
    {
        // Progress popups have no OK button. They stay up until a later message replaces them or
        // Escape closes them.
        ShowAlertScreen("Store", "Initialising store...", false);
    }

    void OnStoreInitialised()
    {
    }

    void OnStoreInitialisationFailed(string item)
    {
        ShowAlertScreen("Store", "Initialising purchase failed. Please check your internet connection.", true);
    }

    void OnStorePurchaseStart()
    {
        ShowAlertScreen("Store", "Processing the purchase", false);
    }

    /// <summary>
    /// Applies a product's gem award and its ad removal, and a product may carry both. The ad
    /// message replaces the gem message when both apply. A product with neither shows an empty
    /// popup.
    /// </summary>
    void GrantPurchase(string pid, DateTime receiptDate)
    {
        string purchaseSuccessMsg = string.Empty;

        if (products[pid].amountToAward > 0)
        {
            Singleton<Wallet>.Instance.GemCount += products[pid].amountToAward;
            Singleton<Wallet>.Instance.SetGemsEarned(GameConfig.GemsEarnedMode.Bought, products[pid].amountToAward);

            purchaseSuccessMsg = "You got " + products[pid].amountToAward + " Gems.";

            Singleton<Wallet>.Instance.IsBuyer = true;
            UserInfo userInfo = new UserInfo();
            userInfo.Log();

            Core.Singleton<Core.Compensation>.Instance.FetchAsync();
        }

        if (products[pid].removeAdsFor > 0)
        {
            PlayerPrefs.SetInt("AdManager.AdBlock", 1);

            // Expiry is the receipt date plus removeAdsFor months; for example, removeAdsFor 3
            // ends three months after the receipt.
            DateTime receiptExprityDate = receiptDate.AddMonths(products[pid].removeAdsFor);

            // The stored end date only moves later. A shorter package bought while a longer one is
            // running does not cut it short, and a missing key parses as 0, so the first purchase
            // always writes.
            if (long.Parse(PlayerPrefs.GetString("AdManager.AdBlockEndDate", "0")) < receiptExprityDate.Ticks)
            {
                PlayerPrefs.SetString("AdManager.AdBlockEndDate", receiptExprityDate.Ticks.ToString());
            }

            // PopulateItems reads this id to hide the bought ad package while its period is
            // running.
            PlayerPrefs.SetString("StoreScreen.AdBlockUsed", pid);


            if (products[pid].removeAdsFor == 1000)
            {
                //Remove all Ads Packages
                PlayerPrefs.SetInt("StoreScreen.RemoveAllAdItems", 1);
                purchaseSuccessMsg = "Ads Removed.";

            }
            else
            {
                // Date keeps the DateTime type, so the message shows the midnight time in the
                // current culture's format.
                purchaseSuccessMsg = "Ads removed till " + receiptExprityDate.Date + ".";
            }
        }

        ShowAlertScreen("Store", purchaseSuccessMsg, true);
        // Hides the notice without the banner shift that OnEnable applies.
        adBlockText.gameObject.SetActive(false);
        // Spaces are removed from the product name to form the analytics event name.
        FirebaseAnalytics.LogEvent("Store_" + products[pid].name.Replace(" ", string.Empty) + "_Buy_Success");
    }

    void OnStorePurchaseSucceeded(IAPManager.CustomProduct product, DateTime receiptDate)
    {
        Debug.Log("OnStorePurchaseSucceeded" + product.id);

        // Only ids found in products are granted; an unknown id shows an error popup and nothing
        // is credited.
        if (products.ContainsKey(product.id))
        {
            Debug.LogError("Purchase successful. " + product.id);
            // Closes the processing popup; GrantPurchase then reopens the popup with the result.
            CloseAlertScreen();
            GrantPurchase(product.id, receiptDate);
        }
        else
        {
            Debug.LogError("Purchase successful. However, item not added......");
            ShowAlertScreen("Store", "Purchase successful. However, item not added in your Wallet. This should never happen. Contact Evtetor", true);
            return;

        }
    }

    void OnStorePurchaseCancelled(string item)
    {
        ShowAlertScreen("Store", "Purchase cancelled", true);
        FirebaseAnalytics.LogEvent("Store_" + lastItemClicked.Replace(" ", string.Empty) + "_Buy_Back");

    }

    void OnStorePurchaseFailed(string reason)
    {
        // A null reason also passes this test, and string concatenation prints it as nothing after
        // the label.
        if (reason != string.Empty)
        {
            ShowAlertScreen("Store", "Purchase failed. FailureReason : " + reason, true);
        }
        else {
            ShowAlertScreen("Store", "Purchase failed.", true);
        }

        // The reason is appended even when it is empty, so that event name ends in "_Buy_Fail_".
        FirebaseAnalytics.LogEvent("Store_" + lastItemClicked.Replace(" ", string.Empty) + "_Buy_Fail_" + reason);
    }

    void ShowAlertScreen(string caption,string message,bool isWithOkButton)
    {
        acknowlegmentPopUp.SetActive(true);
        // The caption is upper-cased before lookup, so "Store" is localised with the key "STORE";
        // messages are looked up as given.
        acknowlegmentPopUpCaption.text = Core.Singleton<LanguageManager>.Instance.Localise(caption.ToUpper()) ;
        acknowlegmentPopUpText.text = Core.Singleton<LanguageManager>.Instance.Localise(message);
        // The OK button is shown only for final outcomes.
        acknowlegmentPopUpButton.gameObject.SetActive(isWithOkButton);
    }

    void CloseAlertScreen()
    {
        acknowlegmentPopUp.SetActive(false);
    }

    void OnAcknowlegmentPopUpButtonClicked()
    {
        acknowlegmentPopUp.SetActive(false);
    }

    #endregion

    #region Private Methods


    void OnBackButtonClicked()
    {
        // Disabling this object runs OnDisable, which removes the IAP progress and failure
        // handlers.
        UiManager.Instance.mainScreen.SetActive(true);
        gameObject.SetActive(false);
    }
    #endregion

    #region Global Delegates

    /// <summary>
    /// Removing every handler added in OnEnable keeps the IAP manager from calling a disabled
    /// screen; only the success handler stays until OnDestroy.
    /// </summary>
    public void OnDisable()
    {
        isBuyButtonClicked = false;
        Core.Singleton<IAPManager>.Instance.OnInitStart -= OnStoreInitStart;
        Core.Singleton<IAPManager>.Instance.OnInitialised -= OnStoreInitialised;
        Core.Singleton<IAPManager>.Instance.OnInitialisationFailed -= OnStoreInitialisationFailed;
        Core.Singleton<IAPManager>.Instance.OnPurchaseStart -= OnStorePurchaseStart;
        Core.Singleton<IAPManager>.Instance.OnPurchaseCancelled -= OnStorePurchaseCancelled;
        Core.Singleton<IAPManager>.Instance.OnPurchaseFailedEvent -= OnStorePurchaseFailed;
    }

    void OnDestroy()
    {
        // Removes the success handler that Start added, which OnDisable leaves in place.
        Core.Singleton<IAPManager>.Instance.OnPurchaseSucceededEvent -= OnStorePurchaseSucceeded;
    }

    #endregion
}
