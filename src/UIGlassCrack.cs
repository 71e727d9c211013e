/*
 * Fades in the crack overlay's UILighting tint as player health drops from 1500 to 25.
 */
using UnityEngine;

public class UIGlassCrack : MonoBehaviour
{

    UILighting UL;

    void Start()
    {
        UL = GetComponent<UILighting>();
    }

    void LateUpdate()
    {
        UL.color = new Color(1, 1, 1, Mathf.InverseLerp(1500f, 25, CarDamage.player.currentHealth));
    }
}
