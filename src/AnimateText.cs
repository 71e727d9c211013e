/*
 * Shows a one-second pop-up text. Animate sets the string and restarts the timer, then Update
 * grows the scale from its original value toward double while fading the alpha to zero, and hides
 * the text at the end. It uses unscaled time, so it keeps running during pauses or slow motion.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class AnimateText : MonoBehaviour
{
    Text text;
    RectTransform r;
    float anim;
    Vector2 defaultSize;
    Color defaultColor;
    #region Awake
    private void Awake()
    {
        text = GetComponent<Text>();
        defaultColor = text.color;
        r = GetComponent<RectTransform>();
        defaultSize = text.rectTransform.localScale;

        text.enabled = false;
        // Starts hidden and disabled, so Update only runs after Animate is called.
        enabled = false;
    }
    #endregion
    private void Update()
    {
        anim += Time.unscaledDeltaTime;
        if (anim > 1)
        {
            enabled = false;
            text.enabled = false;
        }
        // At anim 0.5 the scale is 1.5 times the original and the alpha is half the original.
        r.localScale = (1 + anim) * defaultSize;
        text.color = new Color(defaultColor.r, defaultColor.g, defaultColor.b, defaultColor.a * (1-anim));
    }

    public void Animate(string newText)
    {
        enabled = true;
        text.enabled = true;
        anim = 0;
        text.text = newText;
    }
}
