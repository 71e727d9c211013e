/*
 * Fades this image's alpha between 0 and its starting value while nitro is active, at rate 3, so
 * each way takes about a third of a second.
 */
using UnityEngine;
using UnityEngine.UI;

public class UINitro : MonoBehaviour {
    Image image;
    Color color;
    float anim;

    void Start() {
        image = GetComponent<Image>();
        image.enabled = true;
        color = image.color;
    }

    void LateUpdate() {
        if (PlayerController.Instance.NitroActive)
            anim += Time.deltaTime * 3;
        else
            anim -= Time.deltaTime * 3;

        anim = Mathf.Clamp(anim, 0, 1);

        image.color = new Color(color.r, color.g, color.b, color.a * anim);
    }
}
