/*
 * Each frame, casts a ray straight up from this object to decide whether it is under cover. From
 * that result it drives the mixer's "Echo Factor", the tunnel flag and sun direction that
 * BlobShadow reads, and the reflection cubemaps that SetMaterialReflection assigns. A second
 * directional light copies the scene's "Directional Light" and has its intensity scaled by anim as
 * cover is entered or left. Start must run before LateUpdate, since it builds the helper
 * transform, the second light and the cubemap references. OnDestroy clears the flag and restores
 * the default reflections.
 */
using UnityEngine;
using UnityEngine.Audio;

public class TunnelEcho : MonoBehaviour
{

    /// <summary>
    /// Hits farther than this count as open sky, and only hits within 5 units count as being in a
    /// tunnel.
    /// </summary>
    public const float RaycastLength = 20f;

    /// <summary>
    /// Static so other scripts can read it without a reference; it is rewritten every LateUpdate
    /// and reset to false in OnDestroy.
    /// </summary>
    public static bool isInTunnel = false;

    public LayerMask LayersToMask;

    public AudioMixer mixer;

    Transform m_transform;
    float EchoFactor;

    Light m_light;
    Light s_light;
    Cubemap blackCubemap;
    Cubemap tunnelSpec;
    Cubemap tunnelGloss;
    Cubemap tunnelMetallic;
    Cubemap tunnelMatte;
    Transform helper;

    /// <summary>
    /// Fade factor for the second light's intensity, kept in 0..1; it moves at 4 per second, so a
    /// full fade takes a quarter second.
    /// </summary>
    float anim = 1;

    void Start()
    {
        // Hidden, unsaved transform used only to turn the adjusted Euler angles into a sun
        // direction for BlobShadow.
        helper = new GameObject().transform;
        helper.hideFlags = HideFlags.HideAndDontSave;

        GetComponent<AudioListener>().velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;

        m_transform = transform;
        m_light = GameObject.Find("Directional Light").GetComponent<Light>();

        s_light = new GameObject().AddComponent<Light>();
        s_light.type = LightType.Directional;
        s_light.shadows = LightShadows.Soft;
        s_light.shadowStrength = m_light.shadowStrength;
        s_light.shadowResolution = UnityEngine.Rendering.LightShadowResolution.FromQualitySettings;
        s_light.shadowBias = m_light.shadowBias;
        s_light.shadowNormalBias = m_light.shadowNormalBias;
        s_light.shadowNearPlane = m_light.shadowNearPlane;
        s_light.enabled = false;

        blackCubemap = GraphicsManager.instance.BlackCubemap;
        tunnelGloss = GraphicsManager.instance.TunnelGloss;
        tunnelMatte = GraphicsManager.instance.TunnelMatte;

        tunnelSpec = blackCubemap;
        tunnelMetallic = blackCubemap;
    }

    void OnDestroy()
    {
        if (helper)
        {
            Destroy(helper.gameObject);
        }

        TunnelEcho.isInTunnel = false;

        if (RealtimeReflection.Enabled)
        {
            SetMaterialReflection.AssignSpec(SetMaterialReflection.DefaultSpec);
            SetMaterialReflection.AssignMetallic(SetMaterialReflection.DefaultMetallic);
        }
        else
        {
            SetMaterialReflection.AssignSpec(SetMaterialReflection.DefaultSpec);
            SetMaterialReflection.AssignCubemap(SetMaterialReflection.DefaultCubemap);
            SetMaterialReflection.AssignMetallic(SetMaterialReflection.DefaultMetallic);
        }
    }

    void LateUpdate()
    {
        s_light.transform.eulerAngles = m_light.transform.eulerAngles;

        RaycastHit hit;
        // Any hit within 20 units keeps the echo at the full 0.75, while only a hit within 5 units
        // also counts as being in a tunnel.
        if (Physics.Raycast(m_transform.position, Vector3.up, out hit, RaycastLength, LayersToMask.value))
        {
            if (hit.distance <= 5)
            {
                TunnelEcho.isInTunnel = true;

                anim -= Time.unscaledDeltaTime * 4;

                if (anim <= 0)
                {
                    anim = 0;
                    s_light.enabled = false;
                }
                else
                {
                    s_light.color = m_light.color;
                    s_light.intensity = m_light.intensity * anim;
                }
            }
            else
            {
                TunnelEcho.isInTunnel = false;

                anim += Time.deltaTime * 4;

                if (anim >= 1)
                {
                    anim = 1;
                }
                else
                {
                    s_light.color = m_light.color;
                    s_light.intensity = m_light.intensity * anim;
                }
            }

            mixer.SetFloat("Echo Factor", 0.75f);
            EchoFactor = 0.75f;
        }
        else
        {
            TunnelEcho.isInTunnel = false;
            // With nothing overhead the echo decays at 0.75 per second, so from full it reaches 0
            // after one second and is then held at 0.
            EchoFactor -= Time.deltaTime * 0.75f;

            if (EchoFactor < 0)
            {
                EchoFactor = 0;
            }

            mixer.SetFloat("Echo Factor", EchoFactor);

            anim += Time.unscaledDeltaTime * 4;

            if (anim >= 1)
            {
                anim = 1;
            }
            else
            {
                s_light.color = m_light.color;
                s_light.intensity = m_light.intensity * anim;
            }
        }

        // Passed on after the raycast branch so that BlobShadow gets this frame's result.
        BlobShadow.isInTunnel = isInTunnel;

        if (isInTunnel)
        {
            // Under cover the shadow direction is forced straight down, whatever the sun's angle.
            BlobShadow.Sun = Vector3.down;

            if (!RealtimeReflection.Enabled)
            {
                SetMaterialReflection.AssignCubemap(tunnelGloss);
                SetMaterialReflection.AssignSpec(tunnelSpec);
                SetMaterialReflection.AssignMetallic(tunnelMetallic);
                SetMaterialReflection.AssignMatte(tunnelMatte);
            }
            else
            {
                SetMaterialReflection.AssignSpec(blackCubemap);
                SetMaterialReflection.AssignMetallic(blackCubemap);
                SetMaterialReflection.AssignMatte(tunnelMatte);
            }
        }
        else
        {
            float x = m_light.transform.localEulerAngles.x;

            if (x < 0)
            {
                x += 360;
            }

            if (x > 360)
            {
                x -= 360;
            }

            float lightY = m_light.transform.localEulerAngles.y;
            float lightZ = m_light.transform.localEulerAngles.z;

            // Mathf.Lerp clamps its fraction. Pitches above 135 up to 170 map to 135, then fall to
            // 90 at 180, so 175 gives 112.5. Pitches below 45 run from 90 at 0 to 45 at 10, so 5
            // gives 67.5.
            if (x > 135)
            {
                x = Mathf.Lerp(135, 90, (x - 170) / 10);
            }
            else if (x < 45)
            {
                x = Mathf.Lerp(90, 45, x / 10);
            }

            // Giving the helper the light's parent makes the local angles mean the same thing, so
            // helper.forward is the adjusted sun direction.
            helper.parent = m_light.transform.parent;
            helper.localEulerAngles = new Vector3(x, lightY, lightZ);

            BlobShadow.Sun = helper.forward;

            if (RealtimeReflection.Enabled)
            {
                SetMaterialReflection.AssignSpec(SetMaterialReflection.DefaultSpec);
                SetMaterialReflection.AssignMetallic(SetMaterialReflection.DefaultMetallic);
                SetMaterialReflection.AssignDefaultMatte();
            }
            else
            {
                SetMaterialReflection.AssignSpec(SetMaterialReflection.DefaultSpec);
                SetMaterialReflection.AssignDefaultCubemap();
                SetMaterialReflection.AssignMetallic(SetMaterialReflection.DefaultMetallic);
                SetMaterialReflection.AssignDefaultMatte();
            }
        }
    }
}
