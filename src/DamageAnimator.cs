/*
 * Applies one scripted damage event to an animated car when the sibling CarAnimation reaches a set
 * frame. It overwrites one side's health on the car's CarDamage, plays a random crash clip of the
 * chosen size at the car, and can emit sparks and debris at a car-local point. The frame check
 * runs every physics step, so the event fires on each step whose current frame equals the
 * configured one.
 */
using UnityEngine;

public class DamageAnimator : MonoBehaviour
{
    public enum sound
    {
        None,
        Small,
        Medium,
        Large,
        Glass,
    }

    /// <summary>
    /// Cached in Start; FixedUpdate assumes a CarAnimation sits on the same GameObject.
    /// </summary>
    private CarAnimation c;
    /// <summary>
    /// Animation frame index that triggers the damage, sound and particles.
    /// </summary>
    public int frame;
    /// <summary>
    /// Picks which side's health is overwritten; any value other than back, front, left or right
    /// sets topHealth.
    /// </summary>
    public DamageParts.m_DamageNormal Normal;
    /// <summary>
    /// Absolute health value written to that side, not an amount subtracted from it.
    /// </summary>
    public float newHealth;
    public sound Sound;

    public bool particles;
    /// <summary>
    /// Given in the car's local space and converted with TransformPoint, so the emission follows
    /// the car's pose.
    /// </summary>
    public Vector3 emissionPoint;
    // Use this for initialization
    void Start()
    {
        c = GetComponent<CarAnimation>();
    }

    void FixedUpdate()
    {
        if (c.currentFrame != frame)
            return;

        switch (Normal)
        {
            case DamageParts.m_DamageNormal.back:
                c.car.GetComponent<CarDamage>().backHealth = newHealth;
                break;
            case DamageParts.m_DamageNormal.front:
                c.car.GetComponent<CarDamage>().frontHealth = newHealth;
                break;
            case DamageParts.m_DamageNormal.left:
                c.car.GetComponent<CarDamage>().leftHealth = newHealth;
                break;
            case DamageParts.m_DamageNormal.right:
                c.car.GetComponent<CarDamage>().rightHealth = newHealth;
                break;
            default:
                c.car.GetComponent<CarDamage>().topHealth = newHealth;
                break;
        }

        switch (Sound)
        {
            // Each size draws a random clip from its own array, and integer Random.Range excludes
            // the upper bound, so the index stays in range. The last argument grows with size
            // (100, 150, 200), and glass uses the large value.
            case sound.Large:
                AudioManager.PlayClipAtPoint(AudioManager.instance.LargeCrashSounds[Random.Range(0, AudioManager.instance.LargeCrashSounds.Length)], c.car.transform.position, 1f, 200f);
                break;
            case sound.Medium:
                AudioManager.PlayClipAtPoint(AudioManager.instance.MediumCrashSounds[Random.Range(0, AudioManager.instance.MediumCrashSounds.Length)], c.car.transform.position, 1f, 150f);
                break;
            case sound.Small:
                AudioManager.PlayClipAtPoint(AudioManager.instance.SmallCrashSounds[Random.Range(0, AudioManager.instance.SmallCrashSounds.Length)], c.car.transform.position, 1f, 100f);
                break;
            case sound.Glass:
                AudioManager.PlayClipAtPoint(AudioManager.instance.GlassCrashSounds[Random.Range(0, AudioManager.instance.GlassCrashSounds.Length)], c.car.transform.position, 1f, 200f);
                break;
            default:
                break;
        }

        if (!particles)
            return;

        // Sparks and chunks come from the same world point, and the chunks reuse the car's shared
        // material.
        var t = c.car.GetComponent<CarDamage>();
        t.sparkSystem.emit(c.car.transform.TransformPoint(emissionPoint), c.car.transform);
        t.wreckedChunks.emit(c.car.transform.TransformPoint(emissionPoint), c.car.transform, t.materialRenderer.sharedMaterial);
    }
}
