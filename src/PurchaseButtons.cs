/*
 * Fills five in-game currency pack labels with store prices and passes button presses on as IAP
 * purchases. Start polls once a frame until IAP.Controller exists, then reads each product's
 * metadata.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class PurchaseButtons : MonoBehaviour {
    /// <summary>
    /// The amount, a blank line, then the localized price and ISO currency code on one line.
    /// </summary>
    public const string defaultString = "{0}\n\n{1} {2}";
    public Text Ten;
    public Text TwentyFive;
    public Text Fifty;
    public Text OneHundred;
    public Text TwoHundred;

	// Use this for initialization
	IEnumerator Start () {
        while (IAP.Controller == null) yield return null;
        ProductMetadata meta;
        // Each label reads its own fixed product ID; the amount shown is a literal beside it.
        meta = IAP.Controller.products.WithID("10000_dollars").metadata;
        Ten.text = string.Format(defaultString, "10,000", meta.localizedPrice, meta.isoCurrencyCode);
        meta = IAP.Controller.products.WithID("25000_dollars").metadata;
        TwentyFive.text = string.Format(defaultString, "25,000", meta.localizedPrice, meta.isoCurrencyCode);
        meta = IAP.Controller.products.WithID("50000_dollars").metadata;
        Fifty.text = string.Format(defaultString, "50,000", meta.localizedPrice, meta.isoCurrencyCode);
        meta = IAP.Controller.products.WithID("100000_dollars").metadata;
        OneHundred.text = string.Format(defaultString, "100,000", meta.localizedPrice, meta.isoCurrencyCode);
        meta = IAP.Controller.products.WithID("200000_dollars").metadata;
        TwoHundred.text = string.Format(defaultString, "200,000", meta.localizedPrice, meta.isoCurrencyCode);
    }
    public void Purchase(int amount)
    {
        // Only the five pack amounts map to product IDs; any other value buys nothing.
        switch (amount)
        {
            case 10000:
                IAP.instance.BuyProductID("10000_dollars");
                break;
            case 25000:
                IAP.instance.BuyProductID("25000_dollars");
                break;
            case 50000:
                IAP.instance.BuyProductID("50000_dollars");
                break;
            case 100000:
                IAP.instance.BuyProductID("100000_dollars");
                break;
            case 200000:
                IAP.instance.BuyProductID("200000_dollars");
                break;
        }
    }
}
