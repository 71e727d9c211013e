/*
 * Controls a car's dust particles and dust sound. On every third physics step it measures the
 * car's speed and turns emission on only over a dust zone, while grounded, and when faster than 3
 * m/s or skidding. Speed then scales the volume, emission rate and particle alpha.
 */
using UnityEngine;

public class Dust : MonoBehaviour
{
    private Transform m_transform;
    private CarPhysics CP;
    private ParticleSystem.EmissionModule emission;
    private ParticleSystem p;
    private ParticleSystem.MainModule m;
    private AudioSource dustSound;
    private Vector3 lastPosition;

    private void Awake()
    {
        // The CarPhysics component is looked up on this object and its parents, and every
        // FixedUpdate uses it.
        CP = GetComponentInParent<CarPhysics>();
        m_transform = transform;
        p = GetComponent<ParticleSystem>();
        m = p.main;
        emission = p.emission;
        // Emission and sound start off until FixedUpdate decides.
        emission.enabled = false;
        dustSound = GetComponent<AudioSource>();
        dustSound.Stop();
        dustSound.rolloffMode = AudioRolloffMode.Logarithmic;
        dustSound.minDistance = 10;
        dustSound.maxDistance = 200;
    }

    private void OnEnable()
    {
        p.Play();
    }

    /// <summary>
    /// Starting at 2 makes the first step run. After that, the counter lets every third step
    /// through: 3 runs, then 1 and 2 skip.
    /// </summary>
    private int b = 2;

    private void FixedUpdate()
    {
        b++;
        if (b <= 2)
        {
            return;
        }
        else
        {
            b = 0;
        }

        float speed;
        if (CP.enabled)
        {
            speed = CP.GetSpeedFloat(CarPhysics.Unit.MetersPerSecond);
        }
        else
        {
            // With physics disabled, speed is estimated from the displacement since lastPosition,
            // divided by fixedDeltaTime.
            speed = (CP.transform.position - lastPosition).magnitude / Time.fixedDeltaTime;
            lastPosition = CP.transform.position;
        }

        emission.enabled = (DustZone.InDustZone(m_transform.position) && CP.isGrounded && (speed > 3 || CP.Skidding));
        if (emission.enabled)
        {
            if (!dustSound.isPlaying) { dustSound.Play(); }
        }
        else
        {
            dustSound.Stop();
        }

        float point;
        if (CP.Skidding)
        {
            // Skidding adds 10 m/s. Skidding at 15 m/s gives point 0.5, so volume 0.15, emission
            // rate 9 and alpha 0.375; 50 m/s or more saturates at 1.
            point = (speed + 10) / 50;
        }
        else
        {
            point = speed / 50;
        }

        point = Mathf.Clamp01(point);
        dustSound.volume = 0.3f * point;
        emission.rate = Mathf.Lerp(3, 15, point);

        m.startColor = new Color(1f, 1f, 1f, 0.75f * point);
    }
}
