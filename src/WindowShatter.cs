/*
 * Hides window objects and reveals glass particle objects with a sound once the chosen side of the
 * car falls more than shatterThreshold below its max health. FixedUpdate checks every physics step
 * and calls Shatter without override, so on its own it shatters once.
 */
using UnityEngine;

public class WindowShatter : MonoBehaviour
{
    public GameObject[] windows;
    public ParticleSystem[] Glass;
    public AudioSource shatterSound;
    public CarDamage Damage;
    public DamageParts.m_DamageNormal DamageNormal;
    public float shatterThreshold;

    float health;
    float maxHealth;
    void FixedUpdate()
    {
        if (DamageNormal == DamageParts.m_DamageNormal.front)
        {
            health = Damage.frontHealth;
            maxHealth = Damage.maxFrontHealth;
            if (health < maxHealth - shatterThreshold)
                Shatter(false);
        }
        else if (DamageNormal == DamageParts.m_DamageNormal.back)
        {
            health = Damage.backHealth;
            maxHealth = Damage.maxBackHealth;
            if (health < maxHealth - shatterThreshold)
                Shatter(false);
        }
        else if (DamageNormal == DamageParts.m_DamageNormal.left)
        {
            health = Damage.leftHealth;
            maxHealth = Damage.maxLeftHealth;
            if (health < maxHealth - shatterThreshold)
                Shatter(false);
        }
        else if (DamageNormal == DamageParts.m_DamageNormal.right)
        {
            health = Damage.rightHealth;
            maxHealth = Damage.maxRightHealth;
            if (health < maxHealth - shatterThreshold)
                Shatter(false);
        }
        else
        {
            health = Damage.topHealth;
            maxHealth = Damage.maxTopHealth;
            if (health < maxHealth - shatterThreshold)
                Shatter(false);
        }
    }
    bool canShatter = true;
    /// <summary>
    /// Returns true when it shattered. overrideCanShatter forces it to run even after an earlier
    /// shatter, and particles start by activating their GameObjects.
    /// </summary>
    public bool Shatter(bool overrideCanShatter)
    {
        if (canShatter || overrideCanShatter)
        {
            for (int i = 0; i < Glass.Length; i++)
            {
                Glass[i].gameObject.SetActive(true);
            }
            shatterSound.Play();
            canShatter = false;
            for (int i = 0; i < windows.Length; i++)
            {
                windows[i].SetActive(false);
            }
            return true;
        }
        return false;
    }
}
