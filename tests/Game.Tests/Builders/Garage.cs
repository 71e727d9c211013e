using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Shared builders of the garage ("Menu") and the showroom: the managers their code reaches, the car
/// selector (CarChooser) with its display models and physics prefabs, and the garage screen
/// (CustomizerInitializer) with the sliders, texts and panels it binds, and the upgrade screen
/// (UpgradeInitializer).
/// </summary>
public static class Garage
{
    /// <summary>The garage with these models: managers, screen and chooser, one frame run, so the
    /// chosen model is shown and its components started.</summary>
    public static CustomizerInitializer Menu(params GameObject[] models)
    {
        return Menu(null, models);
    }

    /// <summary>The same, with physics prefabs that prefab fills (see Chooser).</summary>
    public static CustomizerInitializer Menu(Action<GameObject, int> prefab, params GameObject[] models)
    {
        Managers();
        CustomizerInitializer init = Screen();
        Chooser(models, prefab);
        StandIn.Step();
        return init;
    }

    /// <summary>The persistent managers: StatsManager (money), GraphicsManager (car shaders, neon
    /// material; the one kept from the world when there is one) and CustomWheels (carbon fibre, and
    /// the custom rims it loads from Resources: "Custom 0" and "Custom 1").</summary>
    public static void Managers()
    {
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        managers.AddComponent<StatsManager>();
        GraphicsManager graphics = GraphicsManager.instance ? GraphicsManager.instance : managers.AddComponent<GraphicsManager>();
        graphics.gloss = Shader.Find("Gloss");
        graphics.metallic = Shader.Find("Metallic");
        graphics.bakedMatte = Shader.Find("BakedMatte");
        graphics.pearlescent = Shader.Find("Pearlescent");
        graphics.NeonMat = Mat("Neon");
        CustomWheels wheels = managers.AddComponent<CustomWheels>();
        wheels.AutoLoad = true;
        StandIn.AddResource("Custom 0", Mat("Custom 0"));
        StandIn.AddResource("Custom 1", Mat("Custom 1"));
        wheels.CarbonFiber = Mat("CarbonFiber");
        managers.SetActive(true);
    }

    /// <summary>A car's display model, inactive as CarChooser keeps every model but the one shown;
    /// fill adds and fills its components.</summary>
    public static GameObject Model(string name, Action<GameObject> fill = null)
    {
        GameObject model = new GameObject(name);
        model.SetActive(false);
        fill?.Invoke(model);
        return model;
    }

    /// <summary>A display model with the customizers of the part, rim, tail-light and paint
    /// screens: two hoods ("Hood0" free, "Hood1" $2500), two wheels ("Wheel0", "Wheel1") in the
    /// stock rim material, tail lights (Stock and Blacked textures) and red paint; all under
    /// CarName = name. more adds the car's other components.</summary>
    public static GameObject Car(string name, Action<GameObject> more = null)
    {
        return Model(name, m =>
        {
            Customizer hoods = m.AddComponent<Customizer>();
            hoods.CarName = name;
            hoods.PartType = "Hood";
            hoods.Parts = new[] { new Customizer.item(Child(m, "Hood0"), 0), new Customizer.item(Child(m, "Hood1"), 2500) };
            hoods.Wheels = new Transform[0];
            RimCustomizer rims = m.AddComponent<RimCustomizer>();
            rims.CarName = name;
            rims.defaultMaterial = Mat("Stock rims");
            Child(m, "Wheel0").GetComponent<MeshRenderer>().sharedMaterial = rims.defaultMaterial;
            Child(m, "Wheel1").GetComponent<MeshRenderer>().sharedMaterial = rims.defaultMaterial;
            TailLightChanger lights = m.AddComponent<TailLightChanger>();
            lights.CarName = name;
            lights.Stock = new Texture2D(1, 1) { name = "Stock" };
            lights.Blacked = new Texture2D(1, 1) { name = "Blacked" };
            lights.material = Mat("Tail lights");
            MaterialChanger paint = m.AddComponent<MaterialChanger>();
            paint.CarName = name;
            paint.material = Mat("Paint");
            paint.material.SetColor("_AlphaCol", Color.red);
            more?.Invoke(m);
        });
    }

    /// <summary>The CarChooser over these models, each with a physics prefab (model name +
    /// "Prefab") that prefab fills (e.g. with CarPhysics).</summary>
    public static CarChooser Chooser(GameObject[] models, Action<GameObject, int> prefab = null)
    {
        GameObject root = new GameObject("CarChooser");
        root.SetActive(false);
        CarChooser chooser = root.AddComponent<CarChooser>();
        chooser.CarModels = models.ToList();
        chooser.CorrespondingPrefabs = models.Select((m, i) => StandIn.Prefab(m.name + "Prefab", p => prefab?.Invoke(p, i))).ToArray();
        root.SetActive(true);
        return chooser;
    }

    /// <summary>The garage screen: CustomizerInitializer with every slider (0..1), text, panel and
    /// preview material it binds, and the InsufficientFunds window the customizers open.</summary>
    public static CustomizerInitializer Screen()
    {
        Panel("InsufficientFunds");
        GameObject ui = new GameObject("CustomizerInitializer");
        ui.SetActive(false);
        CustomizerInitializer init = ui.AddComponent<CustomizerInitializer>();
        init.PartState = Label("PartState");
        init.PartNumber = Label("PartNumber");
        init.paintType = Label("PaintType");
        init.NeonText = Label("NeonText");
        init.Purchase = Panel("Purchase");
        init.Install = Panel("Install");
        init.Installed = Panel("Installed");
        init.pearlescentWindow = Panel("PearlescentWindow");
        init.NeonOff = Panel("NeonOff");
        init.NeonNotPurchased = Panel("NeonNotPurchased");
        Slider[] s = Enumerable.Range(0, 14).Select(i => new GameObject("Slider" + i).AddComponent<Slider>()).ToArray();
        init.RideHeight = s[0]; init.Camber = s[1];
        init.Hue = s[2]; init.Saturation = s[3]; init.Value = s[4];
        init.m_Hue = s[5]; init.m_Saturation = s[6]; init.m_Value = s[7];
        init.NeonHue = s[8]; init.NeonSaturation = s[9];
        init.GearRatios = s[10]; init.SteerBias = s[11]; init.NitroBias = s[12]; init.RestrictorPlate = s[13];
        init.SaturationMat = Mat("Saturation");
        init.ValueMat = Mat("Value");
        init.m_SaturationMat = Mat("PearlSaturation");
        init.m_ValueMat = Mat("PearlValue");
        ui.SetActive(true);
        return init;
    }

    /// <summary>The upgrade screen: UpgradeInitializer with its row prefab (button, click sound,
    /// label), the scroll view's viewport, the part pane with its buy button, the stat bars and
    /// texts, the event system the rows are selected through and the AudioManager (with blank
    /// mixers) that sounds their clicks; one frame run, so the rows are made.</summary>
    public static UpgradeInitializer UpgradeScreen()
    {
        TestWorld.Audio(new GameObject("AudioManager"));
        new GameObject("EventSystem", typeof(EventSystem));
        GameObject ui = new GameObject("UpgradeInitializer");
        ui.SetActive(false);
        UpgradeInitializer up = ui.AddComponent<UpgradeInitializer>();
        up.UpgradeButton = StandIn.Prefab("UpgradeButton", row =>
        {
            row.AddComponent<RectTransform>().sizeDelta = new Vector2(300, 40);
            row.AddComponent<Button>();
            row.AddComponent<ButtonSounds>();
            Label("Text").transform.SetParent(row.transform, false);
        });
        GameObject scroll = new GameObject("ScrollView", typeof(RectTransform), typeof(ScrollRect), typeof(ScrollViewHandler));
        up.Viewport = new GameObject("Viewport", typeof(RectTransform)).GetComponent<RectTransform>();
        up.Viewport.SetParent(scroll.transform, false);
        up.PartPane = Panel("PartPane");
        up.BackButton = Panel("BackButton");
        up.MultiLayerBackButton = Panel("MultiLayerBackButton");
        up.PartIdentifier = Label("PartIdentifier");
        up.PushedColor = Color.yellow;
        up.PartButton = new GameObject("PartButton").AddComponent<Button>();
        up.PartText = Label("PartText");
        up.Brand = Bar("Brand");
        up.Brands = new Sprite[0];
        up.TopSpeed = Bar("TopSpeed"); up.Acceleration = Bar("Acceleration"); up.Brakes = Bar("Brakes"); up.Grip = Bar("Grip"); up.Nitro = Bar("Nitro");
        up.TopSpeedGain = Bar("TopSpeedGain"); up.AccelerationGain = Bar("AccelerationGain"); up.BrakeGain = Bar("BrakeGain"); up.GripGain = Bar("GripGain"); up.NitroGain = Bar("NitroGain");
        up.TopSpeedText = Label("TopSpeedText"); up.AccelerationText = Label("AccelerationText"); up.BrakeText = Label("BrakeText"); up.GripText = Label("GripText"); up.NitroText = Label("NitroText");
        up.TopSpeedGainText = Label("TopSpeedGainText"); up.AccelerationGainText = Label("AccelerationGainText"); up.BrakeGainText = Label("BrakeGainText"); up.GripGainText = Label("GripGainText"); up.NitroGainText = Label("NitroGainText");
        ui.SetActive(true);
        StandIn.Step();
        return up;
    }

    /// <summary>The player's money as the garage's screens read it (StatsManager's default until
    /// some is saved).</summary>
    public static int Money { get { return PlayerPrefs.GetInt("Money", StatsManager.DefaultMoney); } }

    public static Material Mat(string name)
    {
        return new Material(Shader.Find("Standard")) { name = name };
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name, typeof(MeshRenderer));
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    public static Text Label(string name)
    {
        return new GameObject(name).AddComponent<Text>();
    }

    static Image Bar(string name)
    {
        return new GameObject(name).AddComponent<Image>();
    }

    public static GameObject Panel(string name)
    {
        GameObject panel = new GameObject(name);
        panel.SetActive(false);
        return panel;
    }
}
