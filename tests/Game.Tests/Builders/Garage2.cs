using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builders of the garage ("Menu") for the neon, suspension, tuning and upgrade screens: the
/// managers their code reaches, the car selector (CarChooser) with its display models and physics
/// prefabs, the garage screen (CustomizerInitializer) and the upgrade screen (UpgradeInitializer).
/// </summary>
public static class Garage2
{
    /// <summary>The garage with car 0 owned: managers, screen and chooser over these models (each
    /// with a physics prefab that prefab fills), one frame run so the chosen model is shown.</summary>
    public static CustomizerInitializer Menu(Action<GameObject> prefab, params GameObject[] models)
    {
        ArrayPrefs.SetBool("OwnsCar0", true);
        Managers();
        CustomizerInitializer init = Screen();
        GameObject root = new GameObject("CarChooser");
        root.SetActive(false);
        CarChooser chooser = root.AddComponent<CarChooser>();
        chooser.CarModels = models.ToList();
        chooser.CorrespondingPrefabs = models.Select(m => StandIn.Prefab(m.name + "Prefab", prefab)).ToArray();
        root.SetActive(true);
        StandIn.Step();
        return init;
    }

    /// <summary>The persistent managers: StatsManager (money) and GraphicsManager (neon material).</summary>
    public static void Managers()
    {
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        managers.AddComponent<StatsManager>();
        managers.AddComponent<GraphicsManager>().NeonMat = Mat("Neon");
        managers.SetActive(true);
    }

    /// <summary>A car's display model, inactive as CarChooser keeps every model but the one shown.</summary>
    public static GameObject Model(string name, Action<GameObject> fill)
    {
        GameObject model = new GameObject(name);
        model.SetActive(false);
        fill(model);
        return model;
    }

    /// <summary>The garage screen: CustomizerInitializer with every slider (0..1), text, panel and
    /// preview material it binds, and the InsufficientFunds window.</summary>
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
    /// mixers) that sounds their clicks.</summary>
    public static UpgradeInitializer Upgrades()
    {
        StandIn.AddResource("Gameplay", Resources.Load<AudioMixer>("Gameplay"));
        StandIn.AddResource("Music", Resources.Load<AudioMixer>("Music"));
        new GameObject("AudioManager", typeof(AudioManager));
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

    /// <summary>A pointer click on the object, as a player's tap.</summary>
    public static void Click(GameObject target)
    {
        ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    public static Material Mat(string name)
    {
        return new Material(Shader.Find("Standard")) { name = name };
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
