/*
 * Flashes a full white image whenever the component is enabled or Flash is called, then fades it
 * at twice unscaled time, so the flash lasts half a second.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlashTransition : MonoBehaviour {
    public Image image;

    public void Flash()
    {
        image.enabled = true;
        image.color = new Color(1, 1, 1, 1);
    }

    void OnEnable()
    {
        Flash();
    }

    // Update is called once per frame
    void Update () {
        float a = image.color.a;
        a -= Time.unscaledDeltaTime * 2;
        // Once the image is hidden, its alpha stays at the last value; Flash resets it to 1.
        if (a <= 0)
        {
            image.enabled = false;
        }
        else
        {
            image.color = new Color(1, 1, 1, a);
        }
    }
}
