/*
 * Plays a short exhaust backfire burst. Play starts the particle system and a 3D sound, and a 0.15
 * s coroutine blocks repeat triggers. Each LateUpdate keeps a light on only during the early part
 * of the burst. While the light is on, it drops a flash effect onto the ground below, turned to
 * the car's yaw. The light is registered with UILighting while the component is enabled, and
 * SpawnBackfire creates an instance as a child of a given transform.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Backfire : MonoBehaviour
{
    public ParticleSystem particles;
    public GameObject flashEffect;
    Transform flashTransform;
    public Transform pivot;
    public new Light light;
    /// <summary>
    /// Defaults to physics layers 0 and 3 for the downward ground raycast.
    /// </summary>
    public LayerMask ground = (1 << 3) | (1 << 0);
    Transform m_transform;
    MeshFilter m;
    public AudioSource backFireSound;

    // Start is called before the first frame update
    void Start()
    {
        flashTransform = flashEffect.transform;
        m_transform = transform;
        flashEffect.SetActive(false);
        // Builds the audio source at runtime, replacing any reference set in the inspector: full
        // 3D blend, logarithmic rolloff from 10 to 500 units.
        backFireSound = gameObject.AddComponent<AudioSource>();
        backFireSound.playOnAwake = false;
        backFireSound.spatialBlend = 1;
        backFireSound.minDistance = 10;
        backFireSound.maxDistance = 500;
        backFireSound.rolloffMode = AudioRolloffMode.Logarithmic;
        backFireSound.outputAudioMixerGroup = AudioManager.GetMasterGroups();
        backFireSound.clip = AudioManager.instance.Backfire;
    }
    private void OnEnable()
    {
        // Coroutines stop when the GameObject is deactivated, so the flag is reset here to keep a
        // cut-short cooldown from blocking Play.
        CanFire = true;
        UILighting.Lights.Add(light);
    }
    private void OnDisable()
    {
        UILighting.Lights.Remove(light);
    }

    bool CanFire = true;
    public void Play()
    {
        if (!CanFire)
            return;
        StartCoroutine(Fire());
        particles.Play();
        backFireSound.Play();
        // Called directly so the light and flash react in the same frame the burst starts.
        LateUpdate();
    }
    IEnumerator Fire()
    {
        CanFire = false;
        yield return new WaitForSeconds(.15f);
        CanFire = true;
    }
    public static Backfire SpawnBackfire(Transform parent)
    {
        Transform g = Instantiate(GraphicsManager.instance.BackFire, parent.position, parent.rotation).transform;
        g.parent = parent;
        return g.GetComponent<Backfire>();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // The light shows while playing and before 75% of the main duration, e.g. a 0.4 s duration
        // lights it for the first 0.3 s.
        light.enabled = particles.time < particles.main.duration * .75f && particles.isPlaying;
        if (light.enabled)
        {
            RaycastHit hit;
            if (Physics.Raycast(m_transform.position, Vector3.down, out hit, 10, ground.value))
            {
                flashEffect.SetActive(true);
                flashTransform.position = hit.point;
                flashTransform.up = hit.normal;
                // The pivot takes only the car's yaw; local x and z angles are then zeroed so the
                // flash stays level.
                pivot.eulerAngles = new Vector3(0, m_transform.eulerAngles.y, 0);
                Vector3 dir = pivot.localEulerAngles;
                dir.x = 0;
                dir.z = 0;
                pivot.localEulerAngles = dir;
            }
            else
                flashEffect.SetActive(false);
        }
        else
            flashEffect.SetActive(false);
    }
}
