/*
 * These tests drive the garage's hood, rim, tail-light and paint screens through
 * CustomizerInitializer, the way the garage's buttons and sliders call it, on a GT car. Each
 * screen is opened with its Initialize handler and browsed with NextPart and PreviousPart, which
 * wrap round at both ends. A part is then bought or installed, and the screen is closed. The tests
 * check the state and counter labels, the money, the PlayerPrefs and ArrayPrefs keys saved under
 * the car's name, and which objects, materials or textures are shown. Press runs a handler and
 * then steps one frame so the labels are refreshed before they are read.
 */
using UnityEngine;
using Xunit;

/// <summary>The garage's part, rim, tail-light and paint screens, through the
/// CustomizerInitializer handlers the garage's buttons and sliders call, on Garage.Car.</summary>
public class CustomizerTests : JobTest
{
    readonly GameObject car;

    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own freshly built GT car.
    /// </summary>
    public CustomizerTests() { car = Garage.Car("GT"); }

    static void Press(System.Action handler)
    {
        handler();
        StandIn.Step();
    }

    /// <summary>
    /// This looks up a direct child of the car by name. If no such child exists, Find returns null
    /// and reading .gameObject throws.
    /// </summary>
    GameObject Part(string name) { return car.transform.Find(name).gameObject; }

    [Fact]
    public void BodyPartsBuyInstallAndLeave()
    {
        CustomizerInitializer init = Garage.Menu(car);
        Press(() => init.Initialize("Hood"));
        Assert.Equal("Installed", init.PartState.text);
        // Each hood is followed by its carbon copy: 2 hoods are 4 parts.
        Assert.Equal("1/4", init.PartNumber.text);

        // Two steps from part 1 reach part 3, which is hood 1. The first step is not followed by a
        // frame, and only the final state is checked.
        init.NextPart();
        Press(init.NextPart);
        Assert.Equal("$2,500", init.PartState.text);
        Assert.Equal("3/4", init.PartNumber.text);
        Assert.True(Part("Hood1").activeSelf);
        Assert.False(Part("Hood0").activeSelf);

        // Buying takes 2,500 and installs the part: GTHood2 is set to 1 and GTHood to 2.
        Press(init.PurchasePart);
        Assert.Equal(StatsManager.DefaultMoney - 2500, Garage.Money);
        Assert.Equal(1, PlayerPrefs.GetInt("GTHood2"));
        Assert.Equal(2, PlayerPrefs.GetInt("GTHood"));
        Assert.Equal("Installed", init.PartState.text);

        // The carbon copy of hood 1: an object of its own in carbon fibre, at its own price.
        Press(init.NextPart);
        Assert.Equal("$2,500", init.PartState.text);
        // Parts[3] is the fourth entry, the carbon-fibre twin of hood 1, shown in place of hood 1.
        GameObject carbon = Customizer.Current.Parts[3].Item;
        Assert.True(carbon.activeSelf && !Part("Hood1").activeSelf);
        Assert.Same(CustomWheels.instance.CarbonFiber, carbon.GetComponent<MeshRenderer>().sharedMaterial);

        // The stock hood, owned, is installed for free.
        Press(init.NextPart);
        Assert.Equal("Install", init.PartState.text);
        Press(init.InstallPart);
        // Installing stores 0 as the hood and leaves the money where the single purchase left it.
        Assert.Equal(0, PlayerPrefs.GetInt("GTHood"));
        Assert.Equal(StatsManager.DefaultMoney - 2500, Garage.Money);

        // Leaving after browsing shows the installed part again.
        init.PreviousPart();
        // PreviousPart has moved back to the carbon twin, yet DeInitialize shows the installed
        // stock hood and clears Customizer.Current.
        init.DeInitialize();
        Assert.Null(Customizer.Current);
        Assert.True(Part("Hood0").activeSelf && !carbon.activeSelf);
    }

    [Fact]
    public void RimsBuyForThreeThousandAndPutBackStock()
    {
        CustomizerInitializer init = Garage.Menu(car);
        MeshRenderer[] wheels = { Part("Wheel0").GetComponent<MeshRenderer>(), Part("Wheel1").GetComponent<MeshRenderer>() };
        Material stock = wheels[0].sharedMaterial;

        Press(init.InitializeRim);
        Assert.Equal("Installed", init.PartState.text);
        // Stock and the two rims loaded before the missing "Custom 2".
        Assert.Equal("1/3", init.PartNumber.text);

        // The second entry is custom rim 0. It is priced at 3,000 and previewed on both wheels.
        Press(init.NextPart);
        Assert.Equal("$3,000", init.PartState.text);
        Assert.Equal("2/3", init.PartNumber.text);
        Assert.All(wheels, w => Assert.Same(CustomWheels.instance.Wheels[0], w.sharedMaterial));

        // After the purchase, GTRims0 is 1 and GTRims holds 0. The wheels still show Wheels[0]
        // after leaving, at the end of this test.
        Press(init.PurchasePart);
        Assert.Equal(StatsManager.DefaultMoney - 3000, Garage.Money);
        Assert.Equal(1, PlayerPrefs.GetInt("GTRims0"));
        Assert.Equal(0, PlayerPrefs.GetInt("GTRims"));
        Assert.Equal("Installed", init.PartState.text);

        // Past the last custom rim the stock rims come round again, owned.
        init.NextPart();
        // Two steps from entry 2 pass rim 1 and wrap round to the stock rims. The player owns
        // these, so the label reads Install.
        Press(init.NextPart);
        Assert.Equal("Install", init.PartState.text);
        Assert.All(wheels, w => Assert.Same(stock, w.sharedMaterial));
        // The test steps back to rim 1 without buying it and then leaves. DeInitializeRim restores
        // the installed rim 0, not the browsed rim or stock, and clears RimCustomizer.Active.
        init.PreviousPart();
        init.DeInitializeRim();
        Assert.Null(RimCustomizer.Active);
        Assert.All(wheels, w => Assert.Same(CustomWheels.instance.Wheels[0], w.sharedMaterial));
    }

    [Fact]
    public void TailLightsBuyForOneThousandThenSwitchBackFree()
    {
        CustomizerInitializer init = Garage.Menu(car);
        TailLightChanger lights = car.GetComponent<TailLightChanger>();

        Press(init.InitializeTailLights);
        Assert.Equal("Installed", init.PartState.text);
        Assert.Equal("1/2", init.PartNumber.text);

        Press(init.NextPart);
        Assert.Equal("$1,000", init.PartState.text);
        Assert.Equal("2/2", init.PartNumber.text);
        // While browsing, the Blacked texture is already previewed on the light material, before
        // it is paid for.
        Assert.Same(lights.Blacked, lights.material.mainTexture);

        // Buying for 1,000 sets both the owned flag and the installed flag, and it passes the
        // Blacked texture to ApplyCustomizations.
        Press(init.PurchasePart);
        Assert.Equal(StatsManager.DefaultMoney - 1000, Garage.Money);
        Assert.True(ArrayPrefs.GetBool("GTOwnsTailLights") && ArrayPrefs.GetBool("GTTailLights"));
        Assert.Same(lights.Blacked, ApplyCustomizations.texture);
        Assert.Equal("Installed", init.PartState.text);

        // Back on the stock lights, which the player owns, installing is free. It turns the
        // installed flag off and passes the Stock texture on.
        Press(init.PreviousPart);
        Assert.Equal("Install", init.PartState.text);
        Press(init.InstallPart);
        Assert.Equal(StatsManager.DefaultMoney - 1000, Garage.Money);
        Assert.False(ArrayPrefs.GetBool("GTTailLights"));
        Assert.Same(lights.Stock, ApplyCustomizations.texture);
        Assert.Equal("Installed", init.PartState.text);
        init.DeInitialize();
        // Leaving the tail-light screen clears TailLightChanger.instance.
        Assert.Null(TailLightChanger.instance);
    }

    [Theory]
    [InlineData("Hood", "GTHood2")]
    [InlineData("Rims", "GTRims0")]
    [InlineData("TailLights", "GTOwnsTailLights")]
    public void TooLittleMoneyBuysNoPart(string screen, string ownedKey)
    {
        // A balance of 500 is below every price tried here: 2,500 for the hood, 3,000 for the rim
        // and 1,000 for the tail lights.
        PlayerPrefs.SetInt("Money", 500);
        CustomizerInitializer init = Garage.Menu(car);
        if (screen == "Hood") init.Initialize(screen);
        else if (screen == "Rims") init.InitializeRim();
        else init.InitializeTailLights();
        init.NextPart();
        // On the hood screen a second step is needed to pass the stock hood's carbon twin and
        // reach hood 1. On the other screens one step already reaches a paid item.
        if (screen == "Hood") init.NextPart();

        Press(init.PurchasePart);
        // The failed purchase shows an InsufficientFunds object and leaves the money and the owned
        // key unchanged. The installed key is never created.
        Assert.True(GameObject.Find("InsufficientFunds"));
        Assert.Equal(500, Garage.Money);
        Assert.Equal(0, PlayerPrefs.GetInt(ownedKey));
        Assert.False(PlayerPrefs.HasKey("GT" + screen));
    }

    static void AssertRgb(float r, float g, float b, Color c)
    {
        // Only red, green and blue are compared, each within 1e-4, and alpha is ignored.
        Assert.Equal(new[] { r, g, b }, new[] { c.r, c.g, c.b }, (x, y) => Mathf.Abs(x - y) < 1e-4f);
    }

    [Fact]
    public void PaintFromSlidersAndTypesSavedThenReverted()
    {
        CustomizerInitializer init = Garage.Menu(car);
        Material paint = car.GetComponent<MaterialChanger>().material;
        // The first showing saves the car's own colour as its default.
        Assert.Equal(1f, PlayerPrefs.GetFloat("GT Default R"));

        // The paint screen opens on Gloss with the hue slider at 0.
        Press(init.InitializeColor);
        Assert.Equal("Gloss", init.paintType.text);
        Assert.Equal(0f, init.Hue.value);
        // Hue 1/3 is green, and at value 0.5 the paint's _AlphaCol becomes (0, 0.5, 0). ValueMat's
        // _Color2 shows the same hue at full value, (0, 1, 0).
        init.Hue.value = 1f / 3;
        init.Value.value = 0.5f;
        AssertRgb(0, 0.5f, 0, paint.GetColor("_AlphaCol"));
        AssertRgb(0, 1, 0, init.ValueMat.GetColor("_Color2"));

        Press(init.NextMatType);
        Assert.Equal("Metallic", init.paintType.text);
        Assert.Same(GraphicsManager.instance.metallic, paint.shader);
        // Four steps from Gloss reach Pearlescent, which SaveColor later stores as material type 4
        // and which opens the pearlescent window.
        init.NextMatType();
        init.NextMatType();
        Press(init.NextMatType);
        Assert.Equal("Pearlescent", init.paintType.text);
        Assert.True(init.pearlescentWindow.activeSelf);
        // With m_Saturation at 1, the _GrazeCol becomes pure red (1, 0, 0), so its green, saved as
        // GTPearlG, is 0.
        init.m_Saturation.value = 1;
        AssertRgb(1, 0, 0, paint.GetColor("_GrazeCol"));

        // SaveColor stores the paint's green of 0.5 as GT G, the material type as 4 and the pearl
        // green as 0.
        init.SaveColor();
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("GT G"), 4);
        Assert.Equal(4, PlayerPrefs.GetInt("GTMatType"));
        Assert.Equal(0f, PlayerPrefs.GetFloat("GTPearlG"));

        // Unsaved changes go on leaving; the saved paint and its sliders come back.
        init.Hue.value = 2f / 3;
        // Stepping back from Pearlescent gives Chrome, whose _AlphaCol alpha is 0.4.
        Press(init.PrevMatType);
        Assert.Equal("Chrome", init.paintType.text);
        Assert.Equal(0.4f, paint.GetColor("_AlphaCol").a);
        // Leaving without saving restores the saved green, the pearlescent shader and the hue
        // slider at 1/3, and it clears MaterialChanger.Active.
        init.DeInitializeColor();
        Assert.Null(MaterialChanger.Active);
        AssertRgb(0, 0.5f, 0, paint.GetColor("_AlphaCol"));
        Assert.Same(GraphicsManager.instance.pearlescent, paint.shader);
        Assert.Equal(1f / 3, init.Hue.value, 4);
    }
}
