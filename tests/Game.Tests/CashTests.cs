/*
 * These tests cover the game's cash. PurchaseButtons labels its five packs from the catalogue that
 * StandInStore is given, and it adds money only once the store reports payment. DisplayCash and
 * GarageUI keep the money text and the one visible garage panel in step with PlayerPrefs. Each
 * fact first builds its scene objects. It then advances frames with StandIn.Step so that startup
 * and Update code run before the asserts.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>Cash packs (PurchaseButtons, IAP, the store stand-in) and the cash display and
/// the garage's screens.</summary>
public class CashTests : JobTest
{
    [Fact]
    public void PacksShowStorePricesAndOnlyAPaidPurchaseGrantsTheCash()
    {
        // Each tuple gives a product id, a price string, a decimal price and a currency code. The
        // labels asserted below are built from the decimal price and the code ("1.99 USD"), not
        // from the "$1.99" string.
        StandInStore.SetCatalogue(("10000_dollars", "$0.99", 0.99m, "USD"), ("25000_dollars", "$1.99", 1.99m, "USD"),
            ("50000_dollars", "$3.99", 3.99m, "USD"), ("100000_dollars", "$6.99", 6.99m, "USD"), ("200000_dollars", "$9.99", 9.99m, "USD"));
        new GameObject("IAP", typeof(IAP));
        GameObject store = new GameObject("CashStore");
        // The store stays inactive until all five Text fields are assigned. Its PurchaseButtons
        // therefore starts up only after the labels exist, on SetActive(true).
        store.SetActive(false);
        PurchaseButtons buttons = store.AddComponent<PurchaseButtons>();
        Text[] texts = Enumerable.Range(0, 5).Select(i => Garage.Label("Pack" + i)).ToArray();
        buttons.Ten = texts[0]; buttons.TwentyFive = texts[1]; buttons.Fifty = texts[2]; buttons.OneHundred = texts[3]; buttons.TwoHundred = texts[4];
        store.SetActive(true);
        StandIn.Step(2);
        Assert.Equal("25,000\n\n1.99 USD", buttons.TwentyFive.text);
        Assert.Equal("200,000\n\n9.99 USD", buttons.TwoHundred.text);

        // StandInStore.Pays is still false, so this purchase leaves the balance at the 15,500 it
        // started with.
        buttons.Purchase(25000);
        Assert.Equal(15500, Garage.Money);

        // Once payment succeeds, the same pack adds its 25,000: 15,500 + 25,000 = 40,500.
        StandInStore.Pays = true;
        buttons.Purchase(25000);
        Assert.Equal(40500, Garage.Money);
    }

    [Fact]
    public void CashDisplayFollowsMoneyAndGarageUIShowsOnePanel()
    {
        new GameObject("StatsManager", typeof(StatsManager));
        Text cash = new GameObject("Cash", typeof(DisplayCash)).GetComponent<Text>();
        GameObject[] panels = { new GameObject("Main"), new GameObject("Parts"), new GameObject("Upgrades") };
        GarageUI ui = new GameObject("GarageUI").AddComponent<GarageUI>();
        ui.UIObjects = panels;
        // One frame lets DisplayCash write the balance and lets GarageUI leave only the first of
        // its three panels active.
        StandIn.Step();
        Assert.Equal("$15,500", cash.text);
        Assert.Equal(new[] { true, false, false }, panels.Select(p => p.activeSelf));

        // Money is changed directly in PlayerPrefs, and the display picks it up on the next frame,
        // written with thousands separators.
        PlayerPrefs.SetInt("Money", 1234567);
        ui.SetUI(2);
        StandIn.Step();
        Assert.Equal("$1,234,567", cash.text);
        Assert.Equal(new[] { false, false, true }, panels.Select(p => p.activeSelf));
    }
}
