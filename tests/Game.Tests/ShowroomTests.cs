/*
 * Tests buying a car in the showroom. Open builds the scene and leaves car 0 selected. Each test
 * moves the chooser and steps a frame so the panel's labels follow the new index. It then drives
 * StartPurchase with FinishPurchase or Back and checks money, ArrayPrefs ownership and the car
 * chosen to drive. Prefs set before Open (money, race progress, owned cars) decide the label's
 * text and colour.
 */
using UnityEngine;
using Xunit;

/// <summary>Buying a car in the showroom, browsed with CarChooser, bought through PurchaseCar's
/// buttons.</summary>
public class ShowroomTests : JobTest
{
    CarChooser chooser;
    PurchaseCar shop;

    /// <summary>The showroom scene's part: StatsManager, the Showroom (its Start marks the scene as
    /// the showroom), three cars (tiers 1, 1, 2) and the buy panel.</summary>
    void Open()
    {
        new GameObject("StatsManager").AddComponent<StatsManager>();
        Camera camera = new GameObject("Camera").AddComponent<Camera>();
        Material screen = Garage.Mat("Screen");
        GameObject room = new GameObject("Showroom");
        // The room is inactive while its fields are filled, so Unity defers Awake and OnEnable on
        // Showroom until every reference is set at the SetActive(true) below.
        room.SetActive(false);
        Showroom showroom = room.AddComponent<Showroom>();
        showroom.Neon = showroom.background = showroom.Screen = showroom.SecondaryScreen = showroom.m_Screen = showroom.m_secondaryScreen = screen;
        showroom.cameras = showroom.m_Cameras = new[] { camera };
        showroom.reflectionCamera = showroom.secondaryCamera1 = showroom.secondaryCamera2 = camera;
        showroom.lights = new Light[0];
        showroom.ReflectionMaterials = new Material[0];
        room.SetActive(true);

        // The chooser's index picks the price and tier below by position, so car 1 is the $12000
        // tier-1 car.
        chooser = Garage.Chooser(new[] { Garage.Model("Car0"), Garage.Model("Car1"), Garage.Model("Car2") });

        GameObject panel = new GameObject("BuyPanel");
        // The same deferral as the room: PurchaseCar only wakes once prices, tiers, labels and
        // both hidden dialogs are assigned.
        panel.SetActive(false);
        shop = panel.AddComponent<PurchaseCar>();
        shop.Prices = new[] { 10000, 12000, 30000 };
        shop.tier = new[] { 1, 1, 2 };
        shop.showText = Garage.Label("Label");
        shop.ConfirmationText = Garage.Label("Confirmation");
        shop.ConfirmPurchase = new GameObject("ConfirmPurchase");
        shop.InsufficientFunds = new GameObject("InsufficientFunds");
        shop.ConfirmPurchase.SetActive(false);
        shop.InsufficientFunds.SetActive(false);
        shop.Normal = Color.white;
        panel.SetActive(true);
        // One frame lets the panel write its label for car 0; the second test reads it straight
        // after Open.
        StandIn.Step();
    }

    [Fact]
    public void BuyingAStarterCarTakesItsPriceAndOwnsIt()
    {
        Open();
        // Next moves from car 0 to car 1, and the step lets the panel pick up the new index before
        // the label asserts.
        chooser.Next();
        StandIn.Step();
        Assert.True(chooser.CarModels[1].activeSelf && !chooser.CarModels[0].activeSelf);
        Assert.Equal("Buy for $12000", shop.showText.text);
        Assert.Equal(Color.white, shop.showText.color);
        Assert.Equal("Buy this vehicle for $12000?", shop.ConfirmationText.text);

        shop.StartPurchase();
        Assert.True(shop.ConfirmPurchase.activeSelf);
        shop.FinishPurchase();
        StandIn.Step();
        Assert.False(shop.ConfirmPurchase.activeSelf);
        // The price of car 1, 12000, is taken from the starting money.
        Assert.Equal(StatsManager.DefaultMoney - 12000, Garage.Money);
        Assert.True(ArrayPrefs.GetBool("OwnsCar1"));
        Assert.Equal("Owned", shop.showText.text);
        // The car bought is the one chosen to drive.
        Assert.Equal(1, PlayerPrefs.GetInt(CarChooser.Key));
        Assert.Same(chooser.CorrespondingPrefabs[1], SpawnPlayer.Prefab);
    }

    [Fact]
    public void TooLittleMoneyShowsInsufficientFundsAndOwnsNothing()
    {
        // 5000 is below car 0's 10000 price, so the label turns red and StartPurchase opens
        // InsufficientFunds, not the confirmation.
        PlayerPrefs.SetInt("Money", 5000);
        Open();
        Assert.Equal("Buy for $10000", shop.showText.text);
        Assert.Equal(Color.red, shop.showText.color);

        shop.StartPurchase();
        Assert.True(shop.InsufficientFunds.activeSelf);
        Assert.False(shop.ConfirmPurchase.activeSelf);
        shop.Back();
        StandIn.Step();
        Assert.False(shop.InsufficientFunds.activeSelf);
        Assert.Equal(5000, Garage.Money);
        Assert.False(ArrayPrefs.GetBool("OwnsCar0"));
        Assert.Null(SpawnPlayer.Prefab);
    }

    [Theory]
    [InlineData(9, true, "Locked")]
    [InlineData(10, true, "Buy for $30000")]
    [InlineData(10, false, "Locked")]
    public void ATierTwoCarIsLockedUntilTierTwoWithAStarterOwned(int progress, bool ownsStarter, string label)
    {
        // Only progress 10 together with an owned starter car unlocks the tier-2 car; progress 9,
        // or no starter car, leaves it locked.
        PlayerPrefs.SetInt(RaceProgression.Progress, progress);
        ArrayPrefs.SetBool("OwnsCar0", ownsStarter);
        Open();
        // Previous from index 0 wraps round to the last car, index 2, the tier-2 car.
        chooser.Previous();
        StandIn.Step();
        Assert.Equal(2, chooser.index);
        Assert.Equal(label, shop.showText.text);
    }
}
