/*
 * Swaps the material on a car's wheel renderers between defaultMaterial and the entries of
 * CustomWheels.instance.Wheels. Index -1 means default and 0..length-1 picks a custom material.
 * Next and Previous preview the length+1 choices in a cycle, PurchaseCurrent buys the current one,
 * ApplyCurrent stores it, and RestoreDefaults reapplies the stored choice.
 */
using UnityEngine;
using System.Collections.Generic;

public class RimCustomizer : MonoBehaviour
{
    public static RimCustomizer Active;
    public Material defaultMaterial;

	[HideInInspector]
	public int Index;
	MeshRenderer[] Wheels;
	public string CarName;
    /// <summary>
    /// Count of custom rims, static and therefore shared by all instances; set in Start.
    /// </summary>
    static int length;
    public const int PartPrice = 3000;
    public const string PartName = "Rims";

    /// <summary>
    /// Editor reset: CarName comes from an Upgrader on this object, otherwise from a
    /// MaterialChanger, otherwise it stays empty.
    /// </summary>
    void Reset()
    {
        Upgrader Upg = GetComponent<Upgrader>();
        MaterialChanger MC = GetComponent<MaterialChanger>();
        string name = string.Empty;
        if (Upg)
        {
            name = Upg.CarName;
        }else if (MC)
        {
            name = MC.CarName;
        }

        CarName = name;
    }

	void Start ()
    {
        if (Showroom.IsShowroom)
            return;

        // Marks the stock rims as owned, since CarName + PartName + Index with Index -1 produces
        // this same key for OwnsPart.
        PlayerPrefs.SetInt(CarName + "Rims-1", 1);

        MeshRenderer[] Meshes = GetComponentsInChildren<MeshRenderer>();
        List<MeshRenderer> Wheels = new List<MeshRenderer>();
        
        // Wheels are recognised by material: only renderers currently using defaultMaterial are
        // collected.
        for(int i = 0; i < Meshes.Length; i++)
        {
            if(Meshes[i].sharedMaterial == defaultMaterial)
            Wheels.Add(Meshes[i]);
        }
        this.Wheels = Wheels.ToArray();
        Wheels.Clear();
        Wheels = null;

        if (!CustomWheels.instance)
            return;

        length = CustomWheels.instance.Wheels.Length;
        RestoreDefaults();
	}

    public void InitializeWheels()
    {
        Active = this;
    }

    public void DeInitialize()
    {
        Active = null;
        RestoreDefaults();
    }

    public static void deInitialize()
    {
        Active.DeInitialize();
    }

	public void RestoreDefaults()
    {
        Index = PlayerPrefs.GetInt(CarName + PartName, -1);

        if (Index == -1)
            for (int i = 0; i < Wheels.Length; i++)
                Wheels[i].sharedMaterial = defaultMaterial;
        else
            for (int i = 0; i < Wheels.Length; i++)
                Wheels[i].sharedMaterial = CustomWheels.instance.Wheels[Index];
    }

    public void Next()
    {
		Index++;
        // With length 3, Next from 2 gives 3, then 3 - 4 = -1, wrapping to the default rims.
        while (Index >= length)
        {
            Index-= (length + 1);
        }

        if (Index == -1)
            for (int i = 0; i < Wheels.Length; i++)
                Wheels[i].sharedMaterial = defaultMaterial;
        else
            for (int i = 0; i < Wheels.Length; i++)
                Wheels[i].sharedMaterial = CustomWheels.instance.Wheels[Index];

    }

    public void Previous()
    {
        Index--;
        // With length 3, Previous from -1 gives -2, then -2 + 4 = 2, the last custom rim.
        while(Index < -1)
        {
            Index += (length + 1);
        }

        if (Index == -1)
            for (int i = 0; i < Wheels.Length; i++)
                Wheels[i].sharedMaterial = defaultMaterial;
        else
            for (int i = 0; i < Wheels.Length; i++)
                Wheels[i].sharedMaterial = CustomWheels.instance.Wheels[Index];
    }


    public void PurchaseCurrent()
	{
        // An already owned part returns here without being applied.
        if (OwnsPart(CarName + PartName + Index))
            return;

        if(StatsManager.manager.Purchase(PartPrice))
        {
            SetPartOwned(CarName + PartName + Index);
            ApplyCurrent();
        }
        else
        {
            GameObjectExtension.Find("InsufficientFunds").SetActive(true);
        }
	}

    public void ApplyCurrent()
    {
        PlayerPrefs.SetInt(CarName + PartName, Index);
    }

    public static bool OwnsPart(string key)
    {
        return PlayerPrefs.GetInt(key, 0) == 1;
    }

    public static void SetPartOwned(string key)
    {
        PlayerPrefs.SetInt(key, 1);
        PlayerPrefs.Save();
    }

}
