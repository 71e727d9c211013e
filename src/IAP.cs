using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The game's store client. On start it registers the cash packs with the store; Controller stays
/// null until the store is ready. A paid purchase adds the pack's cash, the number in its id
/// ("25000_dollars" gives 25,000), through StatsManager.AddCash; a failed one adds nothing.
/// </summary>
public class IAP : MonoBehaviour, IStoreListener
{
    public static IAP instance;
    public static IStoreController Controller;

    private const string Suffix = "_dollars";
    /// <summary>
    /// The cash packs PurchaseButtons sells.
    /// </summary>
    private static readonly string[] Products = { "10000_dollars", "25000_dollars", "50000_dollars", "100000_dollars", "200000_dollars" };

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // The store is set up once per run; a later IAP reuses it.
        if (Controller != null)
            return;
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        for (int i = 0; i < Products.Length; i++)
            builder.AddProduct(Products[i], ProductType.Consumable);
        UnityPurchasing.Initialize(this, builder);
    }

    public void BuyProductID(string productId)
    {
        if (Controller == null)
        {
            Debug.Log("BuyProductID " + productId + ": the store is not ready");
            return;
        }
        Product product = Controller.products.WithID(productId);
        if (product == null || !product.availableToPurchase)
        {
            Debug.Log("BuyProductID " + productId + ": not a product on sale");
            return;
        }
        Controller.InitiatePurchase(product);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Controller = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("The store failed to start: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        string id = e.purchasedProduct.definition.id;
        int cash = Cash(id);
        if (cash > 0)
            StatsManager.AddCash(cash);
        else
            Debug.LogError("Unrecognized product: " + id);
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log("Purchase of " + product.definition.id + " failed: " + failureReason);
    }

    /// <summary>
    /// The cash a pack gives, 0 for anything that is not one of the packs.
    /// </summary>
    private static int Cash(string id)
    {
        int cash;
        if (System.Array.IndexOf(Products, id) < 0 || !int.TryParse(id.Substring(0, id.Length - Suffix.Length), out cash))
            return 0;
        return cash;
    }
}
