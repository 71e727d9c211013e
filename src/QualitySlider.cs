/*
 * Lets a settings screen step through quality levels 0–4 locally and show each as a label. The
 * choice is applied only when Apply hands it to SettingsManager.SetQualityLevel, which saves it;
 * Revert reloads the saved value.
 */
using UnityEngine;
using UnityEngine.UI;

public class QualitySlider : MonoBehaviour
{
    int quality;
    public Text qualityText;

    void Start()
    {
        // A missing key defaults to 3, shown as High.
        quality = PlayerPrefs.GetInt("Quality Level", 3);
        SetText();
    }

    public void SetText()
    {
        switch (quality)
        {
            case 0:
                qualityText.text = "Very Low";
                break;
            case 1:
                qualityText.text = "Low";
                break;
            case 2:
                qualityText.text = "Medium";
                break;
            case 3:
                qualityText.text = "High";
                break;
            // Level 4 lands here, as would any stored value outside 0–3.
            default:
                qualityText.text = "Ultra";
                break;
        }
    }

    public void Increase()
    {
        quality++;
        if (quality > 4)
        {
            quality = 0;
        }
        SetText();
    }


    public void Decrease()
    {
        quality--;
        if (quality < 0)
        {
            quality = 4;
        }
        SetText();
    }

    public void Apply()
    {
        SettingsManager.SetQualityLevel(quality);
    }

    public void Revert()
    {
        quality = PlayerPrefs.GetInt("Quality Level", 3);
        SetText();
    }
}
