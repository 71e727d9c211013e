/*
 * Tests performance upgrades on a GT model. Open gives 100000 money, an UpgradeSystem for an
 * inline-4 of the given size and a prefab with stock CarPhysics, then opens the upgrade screen.
 * Row(i) is the i-th button under the screen's Viewport, and Buy clicks the part button. The tests
 * pick category rows and part rows, read PartText (price, Installed or Install), and check money,
 * the GT-prefixed ownership and index prefs, and the ApplyCustomizations statics.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Performance upgrades through the upgrade screen's category handlers, its rows and
/// buy button, the model's UpgradeSystem and the ApplyCustomizations statics.</summary>
public class UpgradeTests : JobTest
{
    UpgradeInitializer up;

    /// <summary>The garage on a car with an inline-4 of this size: its model carries the UpgradeSystem,
    /// its prefab the stock CarPhysics (torque 7, brakes 8, grip 0.9, shift 0.3 s, five gears).</summary>
    void Open(int engineSize)
    {
        // 100000 covers every purchase until the test lowers it; after a $4,500 tire it reads
        // 95500.
        PlayerPrefs.SetInt("Money", 100000);
        GameObject model = Garage.Model("GT", m =>
        {
            UpgradeSystem system = m.AddComponent<UpgradeSystem>();
            system.CarName = "GT";
            system.EngineType = Upgrades.EngineType.Inline;
            system.Cylinders = 4;
            system.EngineSize = engineSize;
        });
        Garage.Menu((p, n) =>
        {
            CarPhysics car = p.AddComponent<CarPhysics>();
            car.MaxTorque = 7;
            car.maxBrakeForce = 8;
            car.MaxGrip = 0.9f;
            car.shiftDelay = 0.3f;
            car.Gears = new CarPhysics.Gear[5];
            // The upshift speeds go 30, 60, 90, 120, 150.
            for (int i = 0; i < 5; i++) car.Gears[i].upshiftSpeed = 30 * (i + 1);
        }, model);
        up = Garage.UpgradeScreen();
    }

    /// <summary>
    /// In the tire list row 0 is stock, and later rows are shifted by one from the part index: row
    /// 3 is tire 2 and row 10 is tire 9.
    /// </summary>
    Button Row(int i) { return up.Viewport.GetChild(i).GetComponent<Button>(); }

    void Buy() { Ui.Click(up.PartButton.gameObject); }

    [Fact]
    public void TiresAreBoughtPutBackToStockAndReinstalledFreeTooDearOnesRefused()
    {
        Open(1);
        up.InitializeTires();
        Assert.Equal("Stock", Row(0).GetComponentInChildren<Text>().text);
        Assert.Equal("Installed", up.PartText.text);
        Assert.Equal("0.90 g", up.GripText.text);

        // Row 3's grip is 0.94 against the stock 0.90, so the gain is 0.04; the bar fills (0.94 -
        // 0.8) / 0.55, about 0.2545.
        Ui.Click(Row(3).gameObject);
        Assert.Equal("$4,500", up.PartText.text);
        Assert.Equal("0.94 g", up.GripGainText.text);
        Assert.Equal(Color.green, up.GripGainText.color);
        Assert.Equal((0.94f - 0.8f) / 0.55f, up.GripGain.fillAmount, 4);
        Buy();
        Assert.Equal(95500, PlayerPrefs.GetInt("Money"));
        Assert.True(ArrayPrefs.GetBool("GTOwnsTire2"));
        Assert.Equal(2, PlayerPrefs.GetInt("GTTireIndex"));
        Assert.Equal(0.04f, ApplyCustomizations.Grip, 4);
        Assert.Equal("Installed", up.PartText.text);
        Assert.Equal("0.94 g", up.GripText.text);

        Ui.Click(Row(0).gameObject);
        Assert.Equal("Install", up.PartText.text);
        Buy();
        // Going back to stock stores tire index -1.
        Assert.Equal(-1, PlayerPrefs.GetInt("GTTireIndex"));
        Ui.Click(Row(3).gameObject);
        Assert.Equal("Install", up.PartText.text);
        Buy();
        Assert.Equal(2, PlayerPrefs.GetInt("GTTireIndex"));
        // Reinstalling an owned tire costs nothing, so the money stays at 95500.
        Assert.Equal(95500, PlayerPrefs.GetInt("Money"));

        // 40000 is below the $50,000 tire in row 10, so the purchase is refused and nothing
        // changes.
        PlayerPrefs.SetInt("Money", 40000);
        Ui.Click(Row(10).gameObject);
        Assert.Equal("$50,000", up.PartText.text);
        Buy();
        Assert.True(GameObject.Find("InsufficientFunds").activeSelf);
        Assert.False(ArrayPrefs.GetBool("GTOwnsTire9"));
        Assert.Equal(2, PlayerPrefs.GetInt("GTTireIndex"));
        Assert.Equal(40000, PlayerPrefs.GetInt("Money"));
    }

    [Fact]
    public void EnginesOutsideTheSizeRangeCannotBePickedTheBoughtOneShowsInstalledOnReopening()
    {
        Open(3);
        up.InitializeEngine();
        // Row 5 opens the inline-4 engines; the fitted one is shown as Installed.
        Ui.Click(Row(5).gameObject);
        Assert.Equal("Inline-4", up.PartIdentifier.text);
        Assert.Equal("Installed", up.PartText.text);
        // Size-1 engines (rows 1 and 2) are below the size-3 car's range (2 to 5).
        Assert.False(Row(1).interactable || Row(2).interactable);
        Ui.Click(Row(1).gameObject);
        Assert.Equal("Installed", up.PartText.text);

        Ui.Click(Row(3).gameObject);
        Assert.Equal("$25,000", up.PartText.text);
        Buy();
        Assert.Equal(75000, PlayerPrefs.GetInt("Money"));
        // The purchase is stored under engine type 6 and index 2, and that pair also becomes the
        // fitted engine.
        Assert.True(ArrayPrefs.GetBool("GTOwnsEngine6,2"));
        Assert.Equal(new[] { 6, 2 }, new[] { PlayerPrefs.GetInt("GTEngineType"), PlayerPrefs.GetInt("GTEngineIndex") });
        Assert.Equal(0.5f, ApplyCustomizations.Power, 4);

        // Back returns to the engine categories; reopening the inline list marks the bought row 3
        // with PushedColor.
        up.Back();
        Ui.Click(Row(5).gameObject);
        Assert.Equal("Installed", up.PartText.text);
        Assert.Equal(up.PushedColor, Row(3).colors.normalColor);

        // V6 opens on its first engine in range (row 3, size 2), not on the size-1 one before it.
        up.Back();
        Ui.Click(Row(8).gameObject);
        Assert.Equal("$40,000", up.PartText.text);
        Assert.Equal(up.PushedColor, Row(3).colors.normalColor);
    }
}
