using UnityEngine;

/// <summary>
/// Each view that ToggleViews shows is a pair of a forward and a reverse camera; forward() makes
/// the forward camera of every pair the one that renders.
/// </summary>
public class swapcamera : MonoBehaviour
{
    public static void forward()
    {
        for (int i = 0; i < ToggleViews.AllViews.Count; i++)
        {
            ToggleViews view = ToggleViews.AllViews[i];
            SetCameras(view.FarForward, true);
            SetCameras(view.CloseForward, true);
            SetCameras(view.BumperForward, true);
            SetCameras(view.BonnetForward, true);
            SetCameras(view.FarReverse, false);
            SetCameras(view.CloseReverse, false);
            SetCameras(view.BumperReverse, false);
            SetCameras(view.BonnetReverse, false);
        }
    }

    static void SetCameras(GameObject view, bool on)
    {
        if (!view)
            return;
        Camera[] cameras = view.GetComponentsInChildren<Camera>(true);
        for (int i = 0; i < cameras.Length; i++)
            cameras[i].enabled = on;
    }
}
