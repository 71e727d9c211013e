/*
 * Keeps one car's tuning values in PlayerPrefs, under keys made of CarName plus a fixed suffix.
 * Revert loads them, copies them into the static ApplyCustomizations fields and, if a
 * CustomizerInitializer exists, into its controls. Apply writes the current fields back and saves.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarTuning : MonoBehaviour
{
    public static CarTuning instance;

    public string CarName;
    public float gearRatio;
    public float steerBias;
    public float NitroBias = 1.0f;
    public float restrictorPlate;

    private void OnEnable()
    {
        // In the showroom the fields keep whatever they already hold instead of being reloaded
        // from saved values.
        if (Showroom.IsShowroom)
            return;
        Revert();
    }

    public void InitializeTuning()
    {
        instance = this;
    }
    public void DeInitialize()
    {
        instance = null;
        Revert();
    }

    public void Apply()
    {
        PlayerPrefs.SetFloat(CarName + "GearRatio", gearRatio);
        PlayerPrefs.SetFloat(CarName + "SteerBias", steerBias);
        PlayerPrefs.SetFloat(CarName + "NitroBias", NitroBias);
        PlayerPrefs.SetFloat(CarName + "RestrictorPlate", restrictorPlate);
        PlayerPrefs.Save();
    }

    public void Revert()
    {
        // These defaults apply when no key has been saved yet, so an untuned car gets 0.5, 0.5,
        // 3.0 and 0, overriding the field initializers.
        gearRatio = PlayerPrefs.GetFloat(CarName + "GearRatio", 0.5f);
        steerBias = PlayerPrefs.GetFloat(CarName + "SteerBias", 0.5f);
        NitroBias = PlayerPrefs.GetFloat(CarName + "NitroBias", 3.0f);
        restrictorPlate = PlayerPrefs.GetFloat(CarName + "RestrictorPlate", 0f);

        ApplyCustomizations.GearRatio = gearRatio;
        ApplyCustomizations.steerBias = steerBias;
        ApplyCustomizations.NitroPower = NitroBias;
        ApplyCustomizations.RestrictorPlate = restrictorPlate;

        // Without a customizer UI the static values are still updated; only the control values are
        // skipped.
        if (!CustomizerInitializer.instance)
            return;

        CustomizerInitializer.instance.GearRatios.value = gearRatio;

        CustomizerInitializer.instance.SteerBias.value = steerBias;

        CustomizerInitializer.instance.RestrictorPlate.value = restrictorPlate;
    }
}
