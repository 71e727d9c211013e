/*
 * Drives a car customization menu by wiring UI sliders and buttons to whichever editor is active
 * on the chosen car, and each frame it refreshes the part status display, the paint type label and
 * the tuning values. Part editing is routed by priority: Customizer.Current first, then
 * RimCustomizer.Active, then TailLightChanger.instance. The status, navigation, purchase and
 * install methods all follow that same order. Every Initialize method broadcasts a message to the
 * current car of the CarChooser found in Start, so Start must run before any of them.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomizerInitializer : MonoBehaviour
{
    /// <summary>
    /// Set in Start and cleared in OnDestroy, so it is null before the first frame and after the
    /// menu is destroyed.
    /// </summary>
    public static CustomizerInitializer instance;
    public Text Cash;
    /// <summary>
    /// The first CarChooser found in Start; every Initialize method reaches the car through its
    /// CurrentCar.
    /// </summary>
    private CarChooser c;

	// Use this for initialization
	void Start ()
    {
        instance = this;
        // FindObjectsOfTypeAll also returns inactive objects, so the chooser is found even when
        // disabled; indexing [0] throws if none exists.
        c = Resources.FindObjectsOfTypeAll<CarChooser>()[0];
        // Each slider forwards its changes to the matching setter. The four tuning sliders get no
        // listener here because Update copies their values every frame.
        RideHeight.onValueChanged.AddListener(delegate { setRideHeight(); });
        Camber.onValueChanged.AddListener(delegate { setCamber(); });

        Hue.onValueChanged.AddListener(delegate { SetHue(); });
        Saturation.onValueChanged.AddListener(delegate { SetSaturation(); });
        Value.onValueChanged.AddListener(delegate { SetValue(); });

        m_Hue.onValueChanged.AddListener(delegate { SetPearlHue(); });
        m_Saturation.onValueChanged.AddListener(delegate { SetPearlSaturation(); });
        m_Value.onValueChanged.AddListener(delegate { SetPearlValue(); });

        NeonHue.onValueChanged.AddListener(delegate { SetNeonHue(); });
        NeonSaturation.onValueChanged.AddListener(delegate { SetNeonSaturation(); });
    }

    /// <summary>
    /// Both suspension setters forward the raw slider value and need SuspensionSliders.Current to
    /// be non-null whenever those sliders change.
    /// </summary>
    void setCamber()
    {
        SuspensionSliders.Current.SetCamber(Camber.value);

    }
    void setRideHeight()
    {
        SuspensionSliders.Current.SetRideHeight(RideHeight.value);

    }

    [Header("Parts")]
    public Text PartState;
    public GameObject Purchase;
    public GameObject Install;
    public GameObject Installed;
    public Text PartNumber;

    [Header("Suspension")]
    public Slider RideHeight;
    public Slider Camber;

    [Header("Color")]
    public Text paintType;
    public Slider Hue, Saturation, Value;
    public Material SaturationMat, ValueMat;

    [Header("Pearlescent Color")]
    public Slider m_Hue, m_Saturation, m_Value;
    public Material m_SaturationMat, m_ValueMat;
    public GameObject pearlescentWindow; 

    [Header("Neon")]
    public Slider NeonHue, NeonSaturation;
    public GameObject NeonOff, NeonNotPurchased;
    public Text NeonText;

    [Header("Tuning")]
    public Slider GearRatios, SteerBias, NitroBias, RestrictorPlate;

    // Update is called once per frame
    void Update ()
    {
        // Customizer.Current wins over RimCustomizer.Active, which wins over the tail lights;
        // DeInitialize, NextPart, PreviousPart, PurchasePart and InstallPart use the same order.
        if (Customizer.Current != null)
        {
            // The ownership key is car name + part type + index, e.g. car "A", type "Hood", index
            // 2 gives "AHood2".
            if (Customizer.OwnsPart(Customizer.Current.CarName + Customizer.Current.PartType + Customizer.Current.Index))
            {
                // The installed index is stored under car name + part type and defaults to 0, so
                // an owned part at index 0 reads as installed when nothing was saved.
                if (Customizer.Current.Index == PlayerPrefs.GetInt(Customizer.Current.CarName + Customizer.Current.PartType, 0))
                {
                    PartState.text = "Installed";
                    Installed.SetActive(true);
                    Install.SetActive(false);
                    Purchase.SetActive(false);
                }
                else
                {
                    PartState.text = "Install";
                    Installed.SetActive(false);
                    Install.SetActive(true);
                    Purchase.SetActive(false);
                }
            }
            else
            {
                // Unowned parts show their price from the Parts array, formatted with group
                // separators by N0, e.g. 2500 becomes "$2,500" under an English culture.
                PartState.text = "$" + Customizer.Current.Parts[Customizer.Current.Index].Price.ToString("N0");
                Installed.SetActive(false);
                Install.SetActive(false);
                Purchase.SetActive(true);
            }

            // Shown one-based: index 0 of 5 parts reads "1/5".
            PartNumber.text = (Customizer.Current.Index + 1).ToString() + "/" + Customizer.Current.Parts.Length.ToString();
        }
        else if (RimCustomizer.Active != null)
        {
            if (RimCustomizer.OwnsPart(RimCustomizer.Active.CarName + "Rims" + RimCustomizer.Active.Index))
            {
                // The saved rim index defaults to -1 rather than 0, so with nothing saved only
                // Index -1 can read as installed.
                if (RimCustomizer.Active.Index == PlayerPrefs.GetInt(RimCustomizer.Active.CarName + "Rims", -1))
                {
                    PartState.text = "Installed";
                    Installed.SetActive(true);
                    Install.SetActive(false);
                    Purchase.SetActive(false);
                }
                else
                {
                    PartState.text = "Install";
                    Installed.SetActive(false);
                    Install.SetActive(true);
                    Purchase.SetActive(false);
                }
            }
            else
            {
                // Every rim shows the same fixed price of 3000.
                PartState.text = "$" + 3000.ToString("N0");
                Installed.SetActive(false);
                Install.SetActive(false);
                Purchase.SetActive(true);
            }

            // The counter is offset by 2 and the total by 1, so Index -1 reads as slot 1; e.g.
            // Index 0 with 4 wheels shows "2/5".
            PartNumber.text = (RimCustomizer.Active.Index + 2).ToString() + "/" + (CustomWheels.instance.Wheels.Length + 1).ToString();
        }
        else if (TailLightChanger.instance != null)
        {
            // There are only two tail-light choices: the custom set (2/2) and the stock one (1/2).
            if (TailLightChanger.instance.Custom)
            {
                // The TailLights flag means the custom set is installed; OwnsTailLights means it
                // was bought.
                if (ArrayPrefs.GetBool(TailLightChanger.instance.CarName + "TailLights", false))
                {
                    PartState.text = "Installed";
                    Installed.SetActive(true);
                    Install.SetActive(false);
                    Purchase.SetActive(false);
                }
                else if (ArrayPrefs.GetBool(TailLightChanger.instance.CarName + "OwnsTailLights", false))
                {
                    PartState.text = "Install";
                    Installed.SetActive(false);
                    Install.SetActive(true);
                    Purchase.SetActive(false);
                }
                else
                {
                    PartState.text = "$1,000";
                    Installed.SetActive(false);
                    Install.SetActive(false);
                    Purchase.SetActive(true);
                }

                PartNumber.text = "2/2";
            }
            else
            {
                // Stock lights read as installed exactly when the custom set is not.
                if (ArrayPrefs.GetBool(TailLightChanger.instance.CarName + "TailLights", false))
                {
                    PartState.text = "Install";
                    Installed.SetActive(false);
                    Install.SetActive(true);
                    Purchase.SetActive(false);
                }
                else
                {
                    PartState.text = "Installed";
                    Installed.SetActive(true);
                    Install.SetActive(false);
                    Purchase.SetActive(false);
                }

                PartNumber.text = "1/2";
            }
        }

        if (MaterialChanger.Active != null)
        {
            // Type codes 1 to 4 map to named finishes, and 0 or any other value falls to Gloss.
            // Only pearlescent (4) shows the extra pearl color window.
            switch(MaterialChanger.Active.GetMaterialType)
            {
                case 4:
                    pearlescentWindow.SetActive(true);
                    paintType.text = "Pearlescent";
                    break;
                case 3:
                    paintType.text = "Chrome";
                    pearlescentWindow.SetActive(false);
                    break;
                case 2:
                    paintType.text = "Matte";
                    pearlescentWindow.SetActive(false);
                    break;
                case 1:
                    paintType.text = "Metallic";
                    pearlescentWindow.SetActive(false);
                    break;
                default:
                    paintType.text = "Gloss";
                    pearlescentWindow.SetActive(false);
                    break;
            }
        }

        // Slider values are pushed into the tuning component every frame, so the sliders drive it.
        // Anything that changes CarTuning values must also update the sliders, or the next frame
        // overwrites them.
        if (CarTuning.instance)
        {
            CarTuning.instance.gearRatio = GearRatios.value;
            CarTuning.instance.steerBias = SteerBias.value;
            CarTuning.instance.NitroBias = NitroBias.value;
            CarTuning.instance.restrictorPlate = RestrictorPlate.value;
        }
    }

    void OnDestroy()
    {
        // Clears the statics so that a reloaded menu does not reach a destroyed instance or a
        // leftover part editor.
        c = null;
        instance = null;
        Customizer.Current = null;
    }

    public void Initialize(string PartType)
    {
        // BroadcastMessage reaches the car object and every child, so any component there with an
        // InitializeCustomizer method receives the part type.
        c.CurrentCar.BroadcastMessage("InitializeCustomizer", PartType);
    }

    public void InitializeTailLights()
    {
        c.CurrentCar.BroadcastMessage("InitializeTailLights");
    }

    public void DeInitialize()
    {
        // SetInstalled runs on the Customizer instance, so it must happen before Current is
        // cleared.
        if (Customizer.Current)
        {
            Customizer.Current.SetInstalled();
            Customizer.Current = null;
        }
        else if (RimCustomizer.Active)
        {
            RimCustomizer.deInitialize();
        }
        else
        {
            // Reached whenever neither the part editor nor the rim editor is active, so
            // TailLightChanger.instance must exist then.
            TailLightChanger.instance.DeInitializeTailLights();
        }
    }

    public void NextPart()
    {
        if (Customizer.Current)
        {
            Customizer.Current.NextPart();
        }
        else if(RimCustomizer.Active)
        {
            RimCustomizer.Active.Next();
        }
        else
        {
            // Tail lights have only two choices, so both NextPart and PreviousPart toggle them
            // with Switch.
            TailLightChanger.instance.Switch();
        }
    }

    public void PreviousPart()
    {
        if (Customizer.Current)
        {
            Customizer.Current.PreviousPart();
        }
        else if (RimCustomizer.Active)
        {
            RimCustomizer.Active.Previous();
        }
        else
        {
            TailLightChanger.instance.Switch();
        }
    }

    public void PurchasePart()
    {
        if (Customizer.Current)
        {
            Customizer.Current.PurchaseCurrent();
        }
        else if(RimCustomizer.Active)
        {
            RimCustomizer.Active.PurchaseCurrent();
        }
        else
        {
            TailLightChanger.instance.Purchase();
        }
    }

    public void InstallPart()
    {
        if (Customizer.Current)
        {
            Customizer.Current.ApplyCurrent();
        }
        else if (RimCustomizer.Active)
        {
            RimCustomizer.Active.ApplyCurrent();
        }
        else
        {
            // The tail-light branch calls Purchase for installing as well, so both buttons share
            // that one entry point.
            TailLightChanger.instance.Purchase();
        }
    }

    public void InitializeSuspension()
    {
        c.CurrentCar.BroadcastMessage("TuneSuspension");
    }

    public void RevertSuspension()
    {
        SuspensionSliders.Current.Revert();
    }

    public void SaveSuspension()
    {
        SuspensionSliders.Current.Save();
    }

    public void DeInitializeSuspension()
    {
        // Reverting before dropping Current discards unsaved changes; call SaveSuspension first to
        // keep them.
        RevertSuspension();
        SuspensionSliders.Current = null;
    }

    public void InitializeColor()
    {
        c.CurrentCar.BroadcastMessage("ActiveColor");
    }

    public void DeInitializeColor()
    {
        // Same pattern as suspension: unsaved paint changes are reverted before the active
        // material editor is cleared.
        RevertColor();
        MaterialChanger.Active = null;
    }

    public void SetHue()
    {
        // Slider events can fire with no paint editor active, so the setter does nothing then.
        if (!MaterialChanger.Active)
            return;
        MaterialChanger.Active.ChangeHue(Hue.value);
        // Refreshes the two preview materials: ValueMat gets the current hue and saturation at
        // full value, and SaturationMat gets the current hue at full saturation and value.
        ValueMat.SetColor("_Color2", HSBColor.ToColor(new HSBColor(Hue.value, Saturation.value, 1, 1)));
        SaturationMat.SetColor("_Color2", HSBColor.ToColor(new HSBColor(Hue.value, 1, 1, 1)));
    }

    public void SetSaturation()
    {
        if(!MaterialChanger.Active)
            return;
        // Only ValueMat depends on saturation; SaturationMat is built from hue alone, so it is
        // left unchanged.
        ValueMat.SetColor("_Color2", HSBColor.ToColor(new HSBColor(Hue.value, Saturation.value, 1, 1)));
        MaterialChanger.Active.ChangeSaturation(Saturation.value);
    }

    public void SetValue()
    {
        if (!MaterialChanger.Active)
            return;
        // Neither preview material depends on value, so only the car is updated.
        MaterialChanger.Active.ChangeValue(Value.value);
    }

    /// <summary>
    /// The pearl setters mirror the base paint setters but read the m_ sliders and refresh their
    /// own preview materials.
    /// </summary>
    public void SetPearlHue()
    {
        if (!MaterialChanger.Active)
            return;
        MaterialChanger.Active.ChangePearlHue(m_Hue.value);
        m_ValueMat.SetColor("_Color2", HSBColor.ToColor(new HSBColor(m_Hue.value, m_Saturation.value, 1, 1)));
        m_SaturationMat.SetColor("_Color2", HSBColor.ToColor(new HSBColor(m_Hue.value, 1, 1, 1)));
    }

    public void SetPearlSaturation()
    {
        if (!MaterialChanger.Active)
            return;
        m_ValueMat.SetColor("_Color2", HSBColor.ToColor(new HSBColor(m_Hue.value, m_Saturation.value, 1, 1)));
        MaterialChanger.Active.ChangePearlSaturation(m_Saturation.value);
    }

    public void SetPearlValue()
    {
        if (!MaterialChanger.Active)
            return;
        MaterialChanger.Active.ChangePearlValue(m_Value.value);
    }

    /// <summary>
    /// Unlike the color setters, these have no null check and need an active MaterialChanger.
    /// </summary>
    public void NextMatType()
    {
        MaterialChanger.Active.NextMatType();
    }

    public void PrevMatType()
    {
        MaterialChanger.Active.PrevMatType();
    }

    public void SaveColor()
    {
        MaterialChanger.Active.Save();
    }

    public void RevertColor()
    {
        MaterialChanger.Active.RestoreDefaults();
    }

    public void InitializeRim()
    {
        c.CurrentCar.BroadcastMessage("InitializeWheels");
    }

    public void DeInitializeRim()
    {
        RimCustomizer.deInitialize();
    }

    public void InitializeTuning()
    {
        c.CurrentCar.BroadcastMessage("InitializeTuning");
        // The sliders are loaded from the tuning component after the broadcast; otherwise the next
        // Update would copy the old slider values over it.
        SteerBias.value = CarTuning.instance.steerBias;
        RestrictorPlate.value = CarTuning.instance.restrictorPlate;
        GearRatios.value = CarTuning.instance.gearRatio;
        NitroBias.value = CarTuning.instance.NitroBias;
    }

    public void ApplyTuning()
    {
        CarTuning.instance.Apply();
    }

    public void RevertTuning()
    {
        CarTuning.instance.Revert();
        // Same resync after reverting: without it, Update would write the pre-revert slider values
        // back.
        SteerBias.value = CarTuning.instance.steerBias;
        RestrictorPlate.value = CarTuning.instance.restrictorPlate;
        GearRatios.value = CarTuning.instance.gearRatio;
        NitroBias.value = CarTuning.instance.NitroBias;
    }

    public void DeInitializeTuning()
    {
        CarTuning.instance.DeInitialize();
    }

    public void InitializeNeon()
    {
        c.CurrentCar.BroadcastMessage("InitializeNeon");
    }

    public void DeInitializeNeon()
    {
        // Neon is torn down by a broadcast to the car, unlike the other DeInitialize methods,
        // which call a static editor.
        c.CurrentCar.BroadcastMessage("DeInitializeNeon");
    }

    public void RevertNeon()
    {
        NeonCustomizer.instance.RestoreDefaults();
    }

    public void ToggleNeon()
    {
        NeonCustomizer.instance.ToggleNeon();
    }

    public void SetNeonHue()
    {
        NeonCustomizer.instance.ChangeHue(NeonHue.value);
        // The neon hue preview reuses the paint SaturationMat and uses a three-argument HSBColor.
        SaturationMat.SetColor("_Color2", HSBColor.ToColor(new HSBColor(NeonHue.value, 1, 1)));
    }

    public void SetNeonSaturation()
    {
        NeonCustomizer.instance.ChangeSaturation(NeonSaturation.value);
    }

    public void SetNeon()
    {
        // Saves the current neon settings through NeonCustomizer.instance, which must exist, as in
        // the other neon methods.
        NeonCustomizer.instance.Save();
    }
}
