/*
 * Sets wheel camber and body ride height, storing both per car in PlayerPrefs. Ride height is an
 * offset from the Body y captured in Start, and it also caps the camber allowed. Revert reloads
 * the stored values, runs Save to apply and re-store them, and updates the sliders when Current is
 * set.
 */
using UnityEngine;

public class SuspensionSliders : MonoBehaviour
{
    public static SuspensionSliders Current;
    public string CarName;
    [Header("Camber")]
    public Transform[] Wheels;
    public float[] CamberMultiplier;

    [Header("Ride Height")]
    public float Min;
	public float Max;
	public Transform Body;
    float DefaultY;
    /// <summary>
    /// Ride-height factor: InverseLerp gives 0..1, then (x-0.5)/0.5 and 1-x turn that into 2 at
    /// Min, 1 at the midpoint and 0 at Max, and values of 1 or more are pinned to 1. The camber cap
    /// is inv*14+1: 15 at or below the midpoint, 1 at Max, and 8 for a height three quarters of the
    /// way up.
    /// </summary>
    float inv;
    private float Camber;
    private float RideHeight;

    void Start()
    {
        if (Showroom.IsShowroom)
            return;

        DefaultY = Body.localPosition.y;
        Revert();
    }

    void TuneSuspension()
    {
        Current = this;
        Revert();
    }

    public void SetCamber(float camber)
    {
        CustomizerInitializer.instance.Camber.maxValue = (inv * 14) + 1f;
		camber = Mathf.Clamp(camber, 0f, (inv*14)+1f);
        for (int i = 0; i < Wheels.Length; i++)
        {
            // CamberMultiplier is read in step with Wheels, so it needs at least as many entries;
            // each one scales that wheel's z rotation.
            Wheels[i].localEulerAngles = new Vector3(0, 0, camber * CamberMultiplier[i]);
        }
        Camber = camber;
    }

    public void SetRideHeight(float Height)
    {
        Height = Mathf.Clamp(Height, Min, Max);
        inv = Mathf.InverseLerp(Min, Max, Height);

        inv = (inv - 0.5f) / 0.5f;
		inv = 1 - inv;

        if (inv < 1f)
            SetCamber(Mathf.Clamp(Camber, 0f, (inv * 14) + 1f));
        else
        {
            inv = 1f;
        }

        Vector3 pos = Body.localPosition;
        pos.y = DefaultY + Height;
        Body.localPosition = pos;
        RideHeight = Height;
	}

    public void Revert()
    {
        Camber = PlayerPrefs.GetFloat(CarName + "Camber", 0f);
        RideHeight = PlayerPrefs.GetFloat(CarName + "RideHeight", 0);
        Save();

        if (!Current)
            return;

        CustomizerInitializer.instance.RideHeight.maxValue = Max;
        CustomizerInitializer.instance.RideHeight.minValue = Min;

        CustomizerInitializer.instance.Camber.value = PlayerPrefs.GetFloat(CarName + "Camber", 0f);
        CustomizerInitializer.instance.RideHeight.value = PlayerPrefs.GetFloat(CarName + "RideHeight", 0);
    }

    public void Save()
	{
        float camber = Camber;
        PlayerPrefs.SetFloat(CarName + "Camber", camber);
        for (int i = 0; i < Wheels.Length; i++)
        {
            Wheels[i].localEulerAngles = new Vector3(0, 0, camber * CamberMultiplier[i]);
        }

        float RideHeight = this.RideHeight;
        PlayerPrefs.SetFloat(CarName + "RideHeight", RideHeight);

        inv = Mathf.InverseLerp(Min, Max, RideHeight);

        inv = (inv - 0.5f) / 0.5f;
        inv = 1 - inv;

        if (inv < 1f)
            SetCamber(Mathf.Clamp(PlayerPrefs.GetFloat(CarName + "Camber"), 0f, (inv * 14) + 1f));
        else
        {
            inv = 1f;
        }

        Vector3 pos = Body.localPosition;
        pos.y = DefaultY + RideHeight;
        Body.localPosition = pos;

        PlayerPrefs.Save();
	}
}
