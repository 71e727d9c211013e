/*
 * Runs a repeating day cycle of 1440 time units, with the sun turning a full 360° over each cycle
 * because angle is time / 4. Update advances time when Active, wraps it, and calls Apply every
 * third frame. Apply splits the cycle into four quarters and blends sky, sun-back and light
 * colours, light intensity and angle, ambient colours, bloom, night blend, street lights, flare
 * and traffic density. SetTime and AddTime apply at once and, at the end of the frame, re-render
 * environment maps and retest car lights.
 */
using System.Collections;
using UnityEngine;

public class DaylightCycle : MonoBehaviour
{
    public static DaylightCycle instance;
    public bool Active = true;
    /// <summary>
    /// Position in the cycle; Apply reads 0–360 as dawn-to-noon, 360–720 as noon-to-dusk, 720–1080
    /// as dusk-to-midnight and 1080–1440 as midnight-to-dawn.
    /// </summary>
    public float time = 200f;
    /// <summary>
    /// Time units added per real second while Active.
    /// </summary>
    public float timeMultiplier = 1f;
    /// <summary>
    /// Apply runs once per this many frames.
    /// </summary>
    private static int UpdateRate = 3;
    public Material skyMaterial;
    public Material SunBackMaterial;

    public Transform Light;

    /// <summary>
    /// The Dawn, Noon, Dusk and Midnight colour sets are the endpoints that Apply blends between
    /// within each quarter.
    /// </summary>
    [Header("Dawn")]
    public Color top;

    public Color horizon;
    public Color sunBack;

    [Header("Noon")]
    public Color Top;

    public Color Horizon;
    public Color SunBack;

    [Header("Dusk")]
    public Color m_Top;

    public Color m_Horizon;
    public Color m_SunBack;

    [Header("Midnight")]
    public Color m_top;

    public Color m_horizon;
    public Color m_sunBack;

    /// <summary>
    /// Night and day ambient sets; Apply blends between them with a factor of 0.5–1 in the day
    /// quarters and 0–0.5 in the night quarters.
    /// </summary>
    [Header("Ambient Lighting")]
    public Color DaySky;

    public Color DayEquator;
    public Color DayGround;

    public Color NightSky;
    public Color NightEquator;
    public Color NightGround;

    public Light light
    {
        get; private set;
    }

    private Transform sun;

    [Header("Misc")]
    public Material sunMaterial;

    private void Start()
    {
        // Light must be assigned and carry a Light component; Apply writes to it every call.
        light = Light.GetComponent<Light>();

        instance = this;

        // Wraps this object in a new parent tilted (0,-30,35). The sun object, found by name, gets
        // a pivot with the same tilt, so turning it about local X traces a tilted arc.
        GameObject parent = new GameObject();
        parent.name = "Daylight Cycle";
        transform.parent = parent.transform;
        transform.position = parent.transform.position;
        parent.transform.eulerAngles = new Vector3(0, -30, 35);

        Transform pivot = new GameObject().transform;
        sun = GameObjectExtension.Find("Sun").transform;
        pivot.position = sun.position;
        pivot.parent = sun.parent;
        pivot.eulerAngles = new Vector3(0, -30, 35);
        sun.parent = pivot;

        CarLights.ForceTestAll();
    }

    private void OnDestroy()
    {
        instance = null;
    }

    private int update = 0;

    private void Update()
    {
        if (Active)
        {
            time += Time.deltaTime * timeMultiplier;
        }

        // update cycles 0, 1, 2, so Apply runs on every third frame. Wrapping still happens every
        // frame, even when Active is false.
        update++;
        update %= UpdateRate;
        // Loops handle values several cycles out of range: 3000 becomes 1560, then 120.
        while (time > 1440)
        {
            time -= 1440;
        }

        while (time < 0)
        {
            time += 1440;
        }

        if (update == 1)
        {
            Apply(time);
        }
    }

    public static void AddTime(float value)
    {
        // Needs a live instance; negative values are allowed because SetTime wraps through Apply
        // and Update.
        SetTime(instance.time + value);
    }

    public static void SetTime(float time)
    {
        instance.time = time;

        // Applies immediately instead of waiting for Update's every-third-frame call. The
        // coroutines wait for the end of the frame, so reflection maps and car lights see the new
        // lighting.
        instance.Apply(time);
        instance.StartCoroutine(RenderMaps());
        instance.StartCoroutine(testLights());
    }

    private static IEnumerator testLights()
    {
        yield return new WaitForEndOfFrame();
        CarLights.ForceTestAll();
    }

    public static IEnumerator RenderMaps()
    {
        yield return new WaitForEndOfFrame();
        SetMaterialReflection.RenderEnvironmentMaps();
    }

    /// <summary>
    /// 0 in full day and 1 in full night; the shader receives 0.75 times this value.
    /// </summary>
    public float nightBlend
    {
        get; private set;
    }

    public void Apply(float time)
    {
        while (time > 1440)
        {
            time -= 1440;
        }

        while (time < 0)
        {
            time += 1440;
        }

        // For example, time 360 gives a 90° light and sun angle.
        float angle = time / 4;

        if (time < 360)
        {
            // point rises from 0 to 1 over times 0–180 and then holds at 1 until 360. At time 45,
            // point is 0.25, nBlend is 0.5 and _NightBlend is 0.375; the flare reaches full
            // intensity at time 60.
            float point = time / 180f;
            point = Mathf.Clamp01(point);

            CameraManager.SetBloomIntensity(Mathf.Lerp(0.7f, 0.6f, point));
            CameraManager.SetBloomThreshold(Mathf.Lerp(0.85f, 0.95f, point));

            float nBlend = Mathf.Clamp01(1 - 2 * point);
            nightBlend = nBlend;
            Shader.SetGlobalFloat("_NightBlend", nBlend * 0.75f);

            Flare.intensity = Mathf.Clamp01(point * 3);

            StreetLight.LightIntensity = nBlend;

            SunBackMaterial.SetColor("_Color", Color.Lerp(sunBack, SunBack, point));
            skyMaterial.SetColor("_SkyTopColor", Color.Lerp(top, Top, point));
            skyMaterial.SetColor("_SkyHorizonColor", Color.Lerp(horizon, Horizon, point));
            light.intensity = point * 0.9f;
            // Lerp clamps its factor, so with point × 1.5 the light turns fully white at point
            // 2/3, which is time 120.
            light.color = Color.Lerp(new Color(1, 0.5f, 0, 1), Color.white, point * 1.5f);
            Light.localEulerAngles = new Vector3(angle, 0, 0);

            // Remaps point to 0.5–1, so ambient light in the day quarters never drops below
            // halfway between night and day.
            point = 0.5f * point + 0.5f;

            RenderSettings.ambientSkyColor = Color.Lerp(NightSky, DaySky, point);
            RenderSettings.ambientEquatorColor = Color.Lerp(NightEquator, DayEquator, point);
            RenderSettings.ambientGroundColor = Color.Lerp(NightGround, DayGround, point);

            WaypointTraffic.DensityMultiplier = 1;
        }
        else if (time < 720)
        {
            // Mirror of the first quarter: point = (720 − time) / 180 holds at 1 until 540 and
            // falls to 0 at 720, blending from dusk colours toward noon.
            float point = -time + 720;
            point /= 180f;
            point = Mathf.Clamp01(point);

            CameraManager.SetBloomIntensity(Mathf.Lerp(0.7f, 0.6f, point));
            CameraManager.SetBloomThreshold(Mathf.Lerp(0.85f, 0.95f, point));

            float nBlend = Mathf.Clamp01(1 - 2 * point);
            nightBlend = nBlend;
            Shader.SetGlobalFloat("_NightBlend", nBlend * 0.75f);

            Flare.intensity = Mathf.Clamp01(point * 3);

            StreetLight.LightIntensity = nBlend;

            SunBackMaterial.SetColor("_Color", Color.Lerp(m_SunBack, SunBack, point));
            skyMaterial.SetColor("_SkyTopColor", Color.Lerp(m_Top, Top, point));
            skyMaterial.SetColor("_SkyHorizonColor", Color.Lerp(m_Horizon, Horizon, point));
            light.intensity = point * 0.9f;
            light.color = Color.Lerp(new Color(1, 0.5f, 0, 1), Color.white, point * 1.5f);
            Light.localEulerAngles = new Vector3(angle, 0, 0);

            point = 0.5f * point + 0.5f;
            RenderSettings.ambientSkyColor = Color.Lerp(NightSky, DaySky, point);
            RenderSettings.ambientEquatorColor = Color.Lerp(NightEquator, DayEquator, point);
            RenderSettings.ambientGroundColor = Color.Lerp(NightGround, DayGround, point);

            WaypointTraffic.DensityMultiplier = 1;
        }
        else if (time < 1080)
        {
            // point goes from 0 at time 720 to 1 at 810, blending dusk toward midnight while night
            // blend and street lights stay fully on.
            float point = time - 720;
            point /= 90f;
            point = Mathf.Clamp01(point);

            CameraManager.SetBloomIntensity(Mathf.Lerp(0.7f, 0.8f, point));
            CameraManager.SetBloomThreshold(Mathf.Lerp(0.85f, 0.75f, point));

            Shader.SetGlobalFloat("_NightBlend", 0.75f);
            nightBlend = 1;
            StreetLight.LightIntensity = 1;

            SunBackMaterial.SetColor("_Color", Color.Lerp(m_SunBack, m_sunBack, point));
            skyMaterial.SetColor("_SkyTopColor", Color.Lerp(m_Top, m_top, point));
            skyMaterial.SetColor("_SkyHorizonColor", Color.Lerp(m_Horizon, m_horizon, point));
            light.intensity = point * 0.35f;
            light.color = Color.Lerp(new Color(1, 0.5f, 0, 1), new Color(0.8f, 0.8f, 1, 1), point);
            // Adding 180 makes the light repeat its daytime arc: time 900 gives 225 + 180 = 405°,
            // the same as time 180.
            Light.localEulerAngles = new Vector3(180 + angle, 0, 0);

            // Maps point to 0.5–0. Traffic density is therefore 1 at the start of the quarter and
            // falls to 0.75 at full night.
            point = -0.5f * point + 0.5f;

            RenderSettings.ambientSkyColor = Color.Lerp(NightSky, DaySky, point);
            RenderSettings.ambientEquatorColor = Color.Lerp(NightEquator, DayEquator, point);
            RenderSettings.ambientGroundColor = Color.Lerp(NightGround, DayGround, point);
            WaypointTraffic.DensityMultiplier = 0.75f + point / 2;
        }
        else
        {
            // point = (1440 − time) / 90 stays 1 until 1350 and reaches 0 at 1440. There it
            // matches the first quarter's point of 0 on dawn colours, so the wrap is seamless.
            float point = -time + 1440;
            point /= 90f;
            point = Mathf.Clamp01(point);
            CameraManager.SetBloomIntensity(Mathf.Lerp(0.7f, 0.8f, point));
            CameraManager.SetBloomThreshold(Mathf.Lerp(0.85f, 0.75f, point));

            Shader.SetGlobalFloat("_NightBlend", 0.75f);
            nightBlend = 1;
            StreetLight.LightIntensity = 1;

            SunBackMaterial.SetColor("_Color", Color.Lerp(sunBack, m_sunBack, point));
            skyMaterial.SetColor("_SkyTopColor", Color.Lerp(top, m_top, point));
            skyMaterial.SetColor("_SkyHorizonColor", Color.Lerp(horizon, m_horizon, point));
            light.intensity = point * 0.35f;
            light.color = new Color(0.8f, 0.8f, 1, 1);
            light.color = Color.Lerp(new Color(1, 0.5f, 0, 1), new Color(0.8f, 0.8f, 1, 1), point);
            Light.localEulerAngles = new Vector3(180 + angle, 0, 0);

            point = -0.5f * point + 0.5f;

            RenderSettings.ambientSkyColor = Color.Lerp(NightSky, DaySky, point);
            RenderSettings.ambientEquatorColor = Color.Lerp(NightEquator, DayEquator, point);
            RenderSettings.ambientGroundColor = Color.Lerp(NightGround, DayGround, point);
            WaypointTraffic.DensityMultiplier = 0.75f + point / 2;
        }

        // The sun disc takes the light colour in the day half and a fixed orange in the night
        // half.
        TestFlare();
        if (time < 720)
        {
            sunMaterial.SetColor("_Color", light.color);
        }
        else
        {
            sunMaterial.SetColor("_Color", new Color(1, 0.5f, 0, 1));
        }

        // Global tint for shaders: light colour scaled by intensity, plus the ambient equator
        // colour.
        Shader.SetGlobalColor("_LightingColor", light.color * light.intensity + RenderSettings.ambientEquatorColor);
        // The visible sun uses angle without the 180° offset, so it keeps moving below the horizon
        // while the light is flipped.
        sun.localEulerAngles = new Vector3(angle, 0, 0);
    }

    private void TestFlare()
    {
        // Reads the field time, not Apply's argument, and shows the flare only in the day half,
        // tinted with the light colour.
        if (time < 720)
        {
            Flare.enabled = true;
            Flare.FlareColor = light.color;
        }
        else
        {
            Flare.enabled = false;
        }
    }
}
