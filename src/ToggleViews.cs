/*
 * Keeps active one of four forward and reverse view pairs chosen by SettingsManager.CameraMode and
 * checks the mode again every frame. Each instance is in the static AllViews list from Awake to
 * OnDestroy, so the static methods act on all of them. Disable clears each toggle flag and
 * deactivates all eight objects, which stay off because Toggle does nothing while the flag is
 * false. Enable sets the flags and applies the mode at once instead of waiting for Update.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleViews : MonoBehaviour
{
    /// <summary>
    /// All eight view fields of each listed instance must be assigned, because the static methods
    /// call SetActive on them without null checks.
    /// </summary>
    public static List<ToggleViews> AllViews = new List<ToggleViews>();
    public GameObject FarForward;
    public GameObject FarReverse;
    public GameObject CloseForward;
    public GameObject CloseReverse;
    public GameObject BumperForward;
    public GameObject BumperReverse;
    public GameObject BonnetForward;
    public GameObject BonnetReverse;
    public bool toggle = true;
    private int lastGet;

    private void Awake()
    {
        // The mode is applied before registering, so the right pair is already active before the
        // first Update.
        Toggle();
        AllViews.Add(this);
    }

    private void OnDestroy()
    {
        AllViews.Remove(this);
    }

    // Update is called once per frame
    private void Update()
    {
        // Polling each frame means a CameraMode change takes effect within one frame, even without
        // ToggleCameras.
        Toggle();
    }

    public static void Disable()
    {
        for (var i = 0; i < AllViews.Count; i++)
        {
            AllViews[i].toggle = false;
            AllViews[i].FarForward.SetActive(false);
            AllViews[i].FarReverse.SetActive(false);
            AllViews[i].CloseForward.SetActive(false);
            AllViews[i].CloseReverse.SetActive(false);
            AllViews[i].BumperForward.SetActive(false);
            AllViews[i].BumperReverse.SetActive(false);
            AllViews[i].BonnetForward.SetActive(false);
            AllViews[i].BonnetReverse.SetActive(false);
        }
    }

    public static void Enable()
    {
        for (var i = 0; i < AllViews.Count; i++)
        {
            AllViews[i].toggle = true;
        }
        // This applies the chosen pair immediately after re-enabling, rather than waiting for each
        // instance's next Update.
        ToggleCameras();
    }

    public static void ToggleCameras()
    {
        for (var i = 0; i < AllViews.Count; i++)
        {
            AllViews[i].Toggle();
        }
    }

    /// <summary>
    /// Exactly one pair stays active: mode 0 far, 1 close, 2 bumper, 3 or any other value bonnet,
    /// so mode 7 shows the bonnet pair. While toggle is false, nothing is changed.
    /// </summary>
    public void Toggle()
    {
        if (toggle)
        {
            switch (SettingsManager.CameraMode)
            {
                case 0:
                    FarForward.SetActive(true);
                    FarReverse.SetActive(true);
                    CloseForward.SetActive(false);
                    CloseReverse.SetActive(false);
                    BumperForward.SetActive(false);
                    BumperReverse.SetActive(false);
                    BonnetForward.SetActive(false);
                    BonnetReverse.SetActive(false);
                    break;
                case 1:
                    FarForward.SetActive(false);
                    FarReverse.SetActive(false);
                    CloseForward.SetActive(true);
                    CloseReverse.SetActive(true);
                    BumperForward.SetActive(false);
                    BumperReverse.SetActive(false);
                    BonnetForward.SetActive(false);
                    BonnetReverse.SetActive(false);
                    break;
                case 2:
                    FarForward.SetActive(false);
                    FarReverse.SetActive(false);
                    CloseForward.SetActive(false);
                    CloseReverse.SetActive(false);
                    BumperForward.SetActive(true);
                    BumperReverse.SetActive(true);
                    BonnetForward.SetActive(false);
                    BonnetReverse.SetActive(false);
                    break;
                case 3:
                default:
                    FarForward.SetActive(false);
                    FarReverse.SetActive(false);
                    CloseForward.SetActive(false);
                    CloseReverse.SetActive(false);
                    BumperForward.SetActive(false);
                    BumperReverse.SetActive(false);
                    BonnetForward.SetActive(true);
                    BonnetReverse.SetActive(true);
                    break;
            }
        }
    }
}
