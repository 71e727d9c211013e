/*
 * Loads player settings from PlayerPrefs and ArrayPrefs and pushes them into static state on other
 * systems: control scheme, camera view, speed units, transmission, horizon tilt and quality. It
 * also updates optional labels and highlight objects. Refresh is the central step: Start runs it
 * after one end-of-frame wait, and the control and camera toggles save their new value first and
 * then call it, so everything is reapplied from storage. The static SetQualityLevel clamps a level
 * to 0–4, applies a preset of rendering flags and saves the level. Update also checks for
 * joysticks once every 30 frames.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections;

public class SettingsManager : MonoBehaviour
{
    /// <summary>
    /// Static, so it keeps the last applied view across scenes; Refresh compares the saved view
    /// against it to decide whether cameras need toggling.
    /// </summary>
    public static int CameraMode;
    public Text ControlText;
    public Text CameraText;
    public Text UnitText;
    public static SettingsManager instance;
    public GameObject[] Transmission;
    public Text TransmissionText;
    /// <summary>
    /// When non-empty, Refresh expects at least three entries, for Tilt, Touch and Wheel;
    /// SetControlMode indexes them without a length check.
    /// </summary>
    public GameObject[] Highlights = new GameObject[0];

    public static bool HorizonTilt;
    /// <summary>
    /// Cache of the last level applied by SetQualityLevel; it is 0 until that first runs.
    /// </summary>
    protected static int m_QualityLevel;
    public static int QualityLevel
    {
        get { return m_QualityLevel; }
    }
    public Text horizonText;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
    }
    public void Refresh()
    {
        instance = this;
        SetManual();
        HorizonTilt = ArrayPrefs.GetBool("HorizonTilt", true);
        if (horizonText)
        {
            horizonText.text = HorizonTilt ? "On" : "Off";
        }

        // The default 1 is Touch; 0 is Tilt, and any other value falls to Wheel.
        int controltype = PlayerPrefs.GetInt("Control", 1);
        if (controltype == 0)
        {
            PlayerController.ControlType = PlayerController.Controls.accelerometer;
            if (ControlText)
            {
                ControlText.text = "Tilt";
            }
        }
        else if (controltype == 1)
        {
            PlayerController.ControlType = PlayerController.Controls.touch;
            if (ControlText)
            {
                ControlText.text = "Touch";
            }
        }
        else
        {
            PlayerController.ControlType = PlayerController.Controls.steeringWheel;
            if (ControlText)
            {
                ControlText.text = "Wheel";
            }
        }
        int cameramode = PlayerPrefs.GetInt("Camera", 0);
        if (Highlights.Length > 0)
        {
            Highlights[0].SetActive(controltype == 0);
            Highlights[1].SetActive(controltype == 1);
            Highlights[2].SetActive(controltype == 2);
        }

        // Only a change from the in-memory view calls ToggleViews.ToggleCameras; with both at the
        // default 0, nothing is toggled.
        if (CameraMode != cameramode)
        {
            CameraMode = cameramode;
            ToggleViews.ToggleCameras();
        }

        // Runs on every Refresh, whether or not the view changed.
        swapcamera.forward();

        if (CameraMode == 0)
        {
            if (CameraText)
            {
                CameraText.text = "Far";
            }
        }
        else if (CameraMode == 1)
        {
            if (CameraText)
            {
                CameraText.text = "Near";
            }
        }
        else if (CameraMode == 2)
        {
            if (CameraText)
            {
                CameraText.text = "Bumper";
            }
        }
        else
        {
            // Values other than 0–2 show as Bonnet.
            if (CameraText)
            {
                CameraText.text = "Bonnet";
            }
        }
        bool metric = ArrayPrefs.GetBool("Metric", false);
        if (UnitText)
        {
            UnitText.text = metric ? "Metric" : "Imperial";
        }

        PlayerController.DisplayUnits = metric ? CarPhysics.Unit.KilometersPerHour : CarPhysics.Unit.MilesPerHour;

        // Every Refresh reapplies the full quality preset, with the saved level defaulting to 3
        // (High).
        SetQualityLevel(PlayerPrefs.GetInt("Quality Level", 3));
    }

    // Use this for initialization
    IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();

        Refresh();
    }

    public void ToggleUnits()
    {
        // Reads the stored value rather than a cached one, so the flip is always against what is
        // saved; UnitText must be assigned here.
        bool b = !ArrayPrefs.GetBool("Metric", false);
        UnitText.text = b ? "Metric" : "Imperial";
        PlayerController.DisplayUnits = b ? CarPhysics.Unit.KilometersPerHour : CarPhysics.Unit.MilesPerHour;
        ArrayPrefs.SetBool("Metric", b);
        ArrayPrefs.Save();
    }

    public void ToggleManual()
    {
        ArrayPrefs.SetBool("Manual", !ArrayPrefs.GetBool("Manual"));
        SetManual();
    }

    /// <summary>
    /// Reads the saved Manual flag and applies it three ways: the label, the visibility of every
    /// Transmission object, and the player car's gearbox through CarPhysics.
    /// </summary>
    private void SetManual()
    {
        bool manual = ArrayPrefs.GetBool("Manual");
        if (TransmissionText)
        {
            if (manual)
            {
                TransmissionText.text = "Manual";
            }
            else
            {
                TransmissionText.text = "Auto";
            }

        }

        if (Transmission == null)
        {
            return;
        }
        for (int i = 0; i < Transmission.Length; i++)
        {
            Transmission[i].SetActive(manual);
        }

        CarPhysics.SetPlayerManual(manual);
    }

    /// <summary>
    /// Cycles Tilt → Touch → Wheel → Tilt, saving the new value before Refresh reloads it. Any
    /// other current control type only shows Keyboard and returns without saving or refreshing.
    /// </summary>
    public void ToggleControlMode(Text text)
    {
        if (PlayerController.ControlType == PlayerController.Controls.accelerometer)
        {
            PlayerController.ControlType = PlayerController.Controls.touch;
            PlayerPrefs.SetInt("Control", 1);
            PlayerPrefs.Save();
            if (text)
            {
                text.text = "Touch";
            }
        }
        else if (PlayerController.ControlType == PlayerController.Controls.touch)
        {
            PlayerController.ControlType = PlayerController.Controls.steeringWheel;
            PlayerPrefs.SetInt("Control", 2);
            PlayerPrefs.Save();
            if (text)
            {
                text.text = "Wheel";
            }
        }
        else if (PlayerController.ControlType == PlayerController.Controls.steeringWheel)
        {
            PlayerController.ControlType = PlayerController.Controls.accelerometer;
            PlayerPrefs.SetInt("Control", 0);
            PlayerPrefs.Save();
            if (text)
            {
                text.text = "Tilt";
            }
        }
        else
        {
            if (text)
            {
                text.text = "Keyboard";
            }
            return;
        }
        Refresh();
    }

    /// <summary>
    /// 0 and 1 pick Tilt and Touch, and every other value picks Wheel; Highlights needs three
    /// entries here. Refresh then rereads the saved value and sets the highlights again.
    /// </summary>
    public void SetControlMode(int controlMode)
    {
        switch (controlMode)
        {
            case 0:
                PlayerController.ControlType = PlayerController.Controls.accelerometer;
                PlayerPrefs.SetInt("Control", 0);
                PlayerPrefs.Save();
                Highlights[0].SetActive(true);
                Highlights[1].SetActive(false);
                Highlights[2].SetActive(false);
                break;
            case 1:
                PlayerController.ControlType = PlayerController.Controls.touch;
                PlayerPrefs.SetInt("Control", 1);
                PlayerPrefs.Save();
                Highlights[0].SetActive(false);
                Highlights[1].SetActive(true);
                Highlights[2].SetActive(false);
                break;
            default:
                PlayerController.ControlType = PlayerController.Controls.steeringWheel;
                PlayerPrefs.SetInt("Control", 2);
                PlayerPrefs.Save();
                Highlights[0].SetActive(false);
                Highlights[1].SetActive(false);
                Highlights[2].SetActive(true);
                break;
        }
        Refresh();
    }

    /// <summary>
    /// Cycles 0 Far → 1 Near → 2 Bumper → 3 Bonnet → 0, saving each step; text must not be null.
    /// CameraMode is updated before Refresh, so Refresh sees no change and does not call
    /// ToggleViews.ToggleCameras.
    /// </summary>
    public void ToggleCamera(Text text)
    {
        CameraMode += 1;
        if (CameraMode > 3)
        {
            CameraMode = 0;
        }


        if (CameraMode == 0)
        {
            text.text = "Far";
            PlayerPrefs.SetInt("Camera", 0);
            PlayerPrefs.Save();

        }
        else if (CameraMode == 1)
        {
            text.text = "Near";
            PlayerPrefs.SetInt("Camera", 1);
            PlayerPrefs.Save();

        }
        else if (CameraMode == 2)
        {
            text.text = "Bumper";
            PlayerPrefs.SetInt("Camera", 2);
            PlayerPrefs.Save();

        }
        else
        {
            text.text = "Bonnet";
            PlayerPrefs.SetInt("Camera", 3);
            PlayerPrefs.Save();

        }
        swapcamera.forward();
        Refresh();
    }

    /// <summary>
    /// With loop, levels wrap from 3 to 0, so Ultra (4) is never reached this way. Without loop the
    /// value goes past 4 and SetQualityLevel clamps it back. A missing key reads as 0, so the first
    /// press gives 1.
    /// </summary>
    public void IncreaseQualityLevel(bool loop)
    {
        if (loop)
        {
            int level = PlayerPrefs.GetInt("Quality Level") + 1;
            if (level > 3)
            {
                 level = 0;
            }
            SetQualityLevel(level);
        }
        else
        {
            SetQualityLevel(PlayerPrefs.GetInt("Quality Level") + 1);
        }
    }

    /// <summary>
    /// With loop, 0 wraps to 3 and a saved 4 gives 3; without loop, 0 − 1 is clamped back to 0 by
    /// SetQualityLevel.
    /// </summary>
    public void DecreaseQualityLevel(bool loop)
    {
        if (loop)
        {
            int level = PlayerPrefs.GetInt("Quality Level") - 1;
            if (level < 0)
            {
                level = 3;
            }
            SetQualityLevel(level);
        }
        else
        {
            SetQualityLevel(PlayerPrefs.GetInt("Quality Level") - 1);
        }
    }
    int joystickPollFrame;

    void Update()
    {
        // Counts 0–29 and polls only when the count hits 2, so joysticks are checked once every 30
        // frames.
        joystickPollFrame++;
        joystickPollFrame = joystickPollFrame % 30;
        if (joystickPollFrame == 2)
        {
            string[] s = Input.GetJoystickNames();
            if (s.Length == 0)
            {
                ButtonSelector.ControllerEnabled = false;
            }
            else
            {
                bool found = false;
                for (int i = 0; i < s.Length; i++)
                {
                    // Empty names are not counted; one non-empty name is enough to enable
                    // controller navigation.
                    if (!String.IsNullOrEmpty(s[i]))
                    {
                        found = true;
                    }
                }
                ButtonSelector.ControllerEnabled = found;
            }
        }
    }

    /// <summary>
    /// Flips the static flag instead of rereading storage, so it relies on Refresh having loaded
    /// HorizonTilt first.
    /// </summary>
    public void ToggleHorizonTilt()
    {
        HorizonTilt = !HorizonTilt;
        ArrayPrefs.SetBool("HorizonTilt", HorizonTilt);
        if (horizonText)
        {
            horizonText.text = HorizonTilt ? "On" : "Off";
        }
    }

    /// <summary>
    /// Out-of-range input is clamped first, so 7 becomes 4 and −2 becomes 0, and every stored level
    /// is 0–4. The default branch therefore handles only 0.
    /// </summary>
    public static void SetQualityLevel(int qualityLevel)
    {
        if (qualityLevel > 4)
        {
            qualityLevel = 4;
        }
        else if (qualityLevel < 0)
        {
            qualityLevel = 0;
        }

        switch (qualityLevel)
        {
            default://Very Low
                // The Unity quality index is level + 1 for levels 0–2; High and Ultra both use
                // index 4 and differ only in the flags set below.
                QualitySettings.SetQualityLevel(1);
                BlobShadow.Enabled = true;
                // Through its setter, this flag also rebinds _CarCube to the gloss render texture.
                SetMaterialReflection.isRealtimeReflection = false;
                RealtimeReflection.FacesPerFrame = 0;
                RealtimeReflection.Enabled = false;
                GarageShadows.Enabled = false;
                GarageShadows.HD = false;
                Flare.Disable();
                CameraManager.ChangeBlurState(false);
                CustomHalo.useMultiplier = false;
                Shader.globalMaximumLOD = 299;
                SkidMarks.Enabled = false;
                CarPhysics.SmokeEnabled = false;
                CarPhysics.SkidmarkUpdateMode = CarPhysics.UpdateMode.FixedUpdate;
                break;
            case 1://Low
                QualitySettings.SetQualityLevel(2);
                BlobShadow.Enabled = true;
                SetMaterialReflection.isRealtimeReflection = false;
                RealtimeReflection.FacesPerFrame = 0;
                RealtimeReflection.Enabled = false;
                GarageShadows.Enabled = true;
                GarageShadows.HD = false;
                Flare.Disable();
                CameraManager.ChangeBlurState(false);
                CustomHalo.useMultiplier = false;
                Shader.globalMaximumLOD = 299;
                SkidMarks.Enabled = true;
                CarPhysics.SmokeEnabled = false;
                CarPhysics.SkidmarkUpdateMode = CarPhysics.UpdateMode.FixedUpdate;
                break;
            case 2://Medium
                QualitySettings.SetQualityLevel(3);
                BlobShadow.Enabled = true;
                SetMaterialReflection.isRealtimeReflection = false;
                RealtimeReflection.FacesPerFrame = 0;
                RealtimeReflection.Enabled = false;
                GarageShadows.Enabled = true;
                GarageShadows.HD = false;
                Flare.Disable();
                CameraManager.ChangeBlurState(false);
                CustomHalo.useMultiplier = false;
                Shader.globalMaximumLOD = 350;
                SkidMarks.Enabled = true;
                CarPhysics.SmokeEnabled = true;
                CarPhysics.SkidmarkUpdateMode = CarPhysics.UpdateMode.LateUpdate;
                break;
            case 3://High
                QualitySettings.SetQualityLevel(4);
                BlobShadow.Enabled = false;
                SetMaterialReflection.isRealtimeReflection = false;
                RealtimeReflection.FacesPerFrame = 0;
                RealtimeReflection.Enabled = false;
                GarageShadows.Enabled = true;
                GarageShadows.HD = false;
                Flare.Enable();
                CameraManager.ChangeBlurState(true);
                CustomHalo.useMultiplier = true;
                Shader.globalMaximumLOD = int.MaxValue;
                SkidMarks.Enabled = true;
                CarPhysics.SmokeEnabled = true;
                // This later assignment wins, so High ends with a maximum shader LOD of 350, like
                // Medium.
                Shader.globalMaximumLOD = 350;
                CarPhysics.SkidmarkUpdateMode = CarPhysics.UpdateMode.LateUpdate;
                break;
            case 4://Ultra
                QualitySettings.SetQualityLevel(4);
                BlobShadow.Enabled = false;
                // Ultra is the only level that turns realtime reflection on: outside the Menu
                // scene, GenerateNewCubeMap sets the flag and binds a 128-pixel float cubemap, and
                // FacesPerFrame becomes 2.
                SetMaterialReflection.GenerateNewCubeMap(128);
                RealtimeReflection.FacesPerFrame = 2;
                RealtimeReflection.Enabled = true;
                GarageShadows.Enabled = true;
                GarageShadows.HD = true;
                Flare.Enable();
                CameraManager.ChangeBlurState(true);
                CustomHalo.useMultiplier = true;
                Shader.globalMaximumLOD = int.MaxValue;
                SkidMarks.Enabled = true;
                CarPhysics.SmokeEnabled = true;
                CarPhysics.SkidmarkUpdateMode = CarPhysics.UpdateMode.LateUpdate;
                break;

        }
        // Saved after the preset is applied, and cached in m_QualityLevel for the QualityLevel
        // getter.
        PlayerPrefs.SetInt("Quality Level", qualityLevel);
        PlayerPrefs.Save();
        m_QualityLevel = qualityLevel;
    }
}
