/*
 * Represents one store entry. PopulateItem copies a product's title, price and gem amount into the
 * texts, turns on the pile icon named by the product's image field, and keeps the id, type and
 * name. A click asks IAPManager to buy the stored id and writes the buy flag and product name onto
 * the StoreScreen reached through UiManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class StoreScreenItemController : MonoBehaviour
{
    #region Public Data

    public Text titleText; //item subtext e.g. 30 Gems, 0.99c
    public Text costText; // item price e.g. $0.99
    public Text gemsAmountText;

    private string productID;
    private string productName;
    private ProductType prodType;

    public Image pile1;
    public Image pile2;
    public Image pile3;
    public Image pile4;
    public Image pile5;
    public Image pile6;

    #endregion

    public void PopulateItem(Core.IAPManager.CustomProduct prod)
    {
        titleText.text = Core.Singleton<LanguageManager>.Instance.Localise(prod.name);
        // After lifetime ad removal, the title becomes the raw product name up to the first '+',
        // not localised. For example, "100 Gems+No Ads" becomes "100 Gems", and a name with no '+'
        // stays whole.
        if (PlayerPrefs.GetInt("StoreScreen.RemoveAllAdItems", 0) == 1)
        {
            string[] data = prod.name.Split('+');
            titleText.text = data[0];
        }
        costText.text = prod.price;
        gemsAmountText.text = prod.amountToAward.ToString();

        // Only a matching pile is switched on and none is switched off here. An unmatched image
        // name leaves the piles as the prefab set them.
        if (prod.img == "pile1")
        {
            pile1.gameObject.SetActive(true);
        }
        else if (prod.img == "pile2")
        {
            pile2.gameObject.SetActive(true);
        }
        else if (prod.img == "pile3")
        {
            pile3.gameObject.SetActive(true);
        }
        else if (prod.img == "pile4")
        {
            pile4.gameObject.SetActive(true);
        }
        else if (prod.img == "pile5")
        {
            pile5.gameObject.SetActive(true);
        }
        else if (prod.img == "pile6")
        {
            pile6.gameObject.SetActive(true);
        }

        productID = prod.id;
        prodType = prod.type;
        productName = prod.name;
    }

    void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(OnBuyClicked);
    }

    public void OnBuyClicked()
    {
        Debug.Log("OnBuyClicked:" + productID);
        UiManager.Instance.storeScreen.GetComponent<StoreScreen>().isBuyButtonClicked = true;
        Core.Singleton<Core.IAPManager>.Instance.Purchase(productID);

        // The name is written after Purchase returns, so a cancel or failure handler that runs
        // during that call still reads the earlier name.
        UiManager.Instance.storeScreen.GetComponent<StoreScreen>().lastItemClicked = productName;
    }
}
