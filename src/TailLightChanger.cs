/*
 * Toggles a car's tail-light texture between Stock and Blacked. Switch only previews the change.
 * Purchase charges 1000 the first time the blacked version is confirmed and then stores the
 * choice, and Revert reapplies the stored choice to the material and to ApplyCustomizations.
 */
using UnityEngine;

public class TailLightChanger : MonoBehaviour
{
    public string CarName;
    public Texture Stock;
    public Texture Blacked;
    public bool Custom { get; private set; }

    public Material material;
    public static TailLightChanger instance;

    private void OnEnable()
    {
        // The showroom always shows the stock texture.
        if (Showroom.IsShowroom)
        {
            material.mainTexture = Stock;
            return;
        }

        Revert();
    }

    public void InitializeTailLights()
    {
        instance = this;
        Revert();
    }

    public void DeInitializeTailLights()
    {
        Revert();
        instance = null;
    }

    public void Revert()
    {
        Custom = ArrayPrefs.GetBool(CarName + "TailLights", false);

        if (Custom == true)
        {
            material.mainTexture = Blacked;
            ApplyCustomizations.texture = Blacked;
        }

        else
        {
            material.mainTexture = Stock;
            ApplyCustomizations.texture = Stock;
        }
    }

    public void Switch()
    {
        Custom = !Custom;

        if (Custom == true)
        {
            material.mainTexture = Blacked;
        }
        else
        {
            material.mainTexture = Stock;
        }
    }

    public void Purchase()
    {
        // Only confirming unowned blacked lights costs money; choosing stock or lights already
        // owned just saves. A failed purchase leaves the preview unsaved.
        if ((Custom == true) && (ArrayPrefs.GetBool(CarName + "OwnsTailLights", false) == false))
        {
            if (StatsManager.manager.Purchase(1000))
            {
                ArrayPrefs.SetBool(CarName + "OwnsTailLights", true);
                ArrayPrefs.SetBool(CarName + "TailLights", true);
            }
            else
            {
                GameObjectExtension.Find("InsufficientFunds").SetActive(true);
                return;
            }
        }

        ArrayPrefs.SetBool(CarName + "TailLights", Custom);
        Revert();
        PlayerPrefs.Save();
    }
}
