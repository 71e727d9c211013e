/*
 * Checks that the day's clock drives the open world's lighting. The first test builds a camera
 * with bloom, City's managers, a DaylightCycle at time 300 with a multiplier of 20, a street lamp,
 * a traffic car's lights and a sun flare. It then compares the light, ambient sky, lamp, car
 * lights, traffic density, flare and bloom at noon against their values forty seconds later. The
 * second test moves the camera away from a CustomHalo and checks its quad's alpha and visibility.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Day and night, through DaylightCycle's clock in the open world.</summary>
public class DayNightTests : JobTest
{
    [Fact]
    public void TimeRunsFromNoonIntoTheNightAndTheWorldFollows()
    {
        // The CameraManager makes this the camera that the bloom and the halo checks depend on.
        Camera camera = City.Make<Camera>("Main Camera", c => c.gameObject.AddComponent<CameraManager>());
        CustomBloom bloom = camera.gameObject.AddComponent<CustomBloom>();

        City.Managers();

        DaylightCycle cycle = City.Make<DaylightCycle>("DaylightCycle", d =>
        {
            // With these two values, the forty-second run below ends near 300 + 40 × 20 = 1100.
            d.time = 300;
            d.timeMultiplier = 20;
            d.Light = TestWorld.Child(d.gameObject, "Sunlight").transform;
            d.Light.gameObject.AddComponent<Light>();
            d.skyMaterial = new Material((Shader)null);
            d.SunBackMaterial = new Material((Shader)null);
            d.sunMaterial = new Material((Shader)null);
            // The ambient sky is asserted to equal exactly these colours, white at noon and black
            // at night.
            d.DaySky = Color.white;
            d.NightSky = Color.black;
        });
        new GameObject("Sun");

        Light street = null;
        // The lamp starts at 2, so the noon assert of 0 shows the day switched it off, and the
        // night assert of 2 shows it restored.
        City.Make<StreetLight>("StreetLight", s => { street = TestWorld.Child(s.gameObject, "Lamp").AddComponent<Light>(); street.intensity = 2; });

        Transform front = null;
        City.Make<CarLights>("TrafficCar", c =>
        {
            c.RearLights = new Transform[0];
            // The asserts read a first child of this transform that the test never adds itself.
            front = TestWorld.Child(c.gameObject, "FrontLight").transform;
            c.FrontLights = new[] { front };
            c.AdditionalLights = new GameObject[0];
            c.HeadLight = TestWorld.Child(c.gameObject, "HeadLight").transform;
        });

        Image flareGlow = null;
        City.Make<Flare>("Flare", f =>
        {
            f.gameObject.AddComponent<RectTransform>();
            f.Sun = TestWorld.Child(f.gameObject, "Sun").AddComponent<RectTransform>();
            flareGlow = TestWorld.Child(f.gameObject, "Glow").AddComponent<Image>();
            f.ColoredGraphics = new Graphic[] { flareGlow };
            f.UncoloredGraphics = new Graphic[0];
            f.Rotating = f.Distance = f.SunRays = new RectTransform[0];
        });

        // Noon, with the camera looking at the sun.
        StandIn.Step(3);
        // A light shines along its forward, so the negated forward turns the camera back toward
        // the sun, which the flare asserts below need.
        camera.transform.forward = -cycle.Light.forward;
        // The extra frames let the flare and bloom react to the new camera direction before the
        // noon asserts.
        StandIn.Step(3);
        Assert.Equal(0.9f, cycle.light.intensity, 3);
        Assert.Equal(Color.white, RenderSettings.ambientSkyColor);
        Assert.Equal(0f, street.intensity);
        Assert.False(front.GetChild(0).gameObject.activeSelf);
        Assert.Equal(1f, WaypointTraffic.DensityMultiplier);
        Assert.True(flareGlow.enabled);
        Assert.Equal(cycle.light.color, flareGlow.color);
        Assert.Equal(0.6f, bloom.Intensity, 3);

        // Forty seconds at twenty minutes a second: past dusk (720) into the night.
        StandIn.RunSeconds(40);
        // The range allows ten either side of the expected 1100.
        Assert.InRange(cycle.time, 1090f, 1110f);
        Assert.Equal(0.35f, cycle.light.intensity, 3);
        Assert.Equal(Color.black, RenderSettings.ambientSkyColor);
        Assert.Equal(2f, street.intensity);
        Assert.True(front.GetChild(0).gameObject.activeSelf);
        Assert.True(Object.FindObjectOfType<CarLights>().GetComponentInChildren<Light>().enabled);
        Assert.Equal(0.75f, WaypointTraffic.DensityMultiplier);
        Assert.False(flareGlow.enabled);
        Assert.Equal(0.8f, bloom.Intensity, 3);
    }

    [Fact]
    public void AHaloFadesOverTheLastFifthOfItsReach()
    {
        Camera camera = City.Make<Camera>("Main Camera", c => c.gameObject.AddComponent<CameraManager>());
        QualitySettings.lodBias = 1;
        MeshFilter quad = null;
        City.Make<CustomHalo>("Halo", h =>
        {
            h.TurnCutoff = 1;
            quad = TestWorld.Child(h.gameObject, "Quad").AddComponent<MeshFilter>();
            quad.gameObject.AddComponent<MeshRenderer>();
            // Four vertices give the mesh a colours array whose first alpha the loop reads.
            quad.sharedMesh = new Mesh { vertices = new Vector3[4] };
        });
        // 150 m of reach: full at 60 m, 0.375 at 140 m of the fade from 121.5 m.
        foreach ((float distance, float alpha) in new[] { (60f, 1f), (140f, 0.375f) })
        {
            camera.transform.position = new Vector3(0f, 0f, -distance);
            StandIn.Step();
            Assert.Equal(alpha, quad.mesh.colors[0].a, 3);
        }
        // Out of reach it is hidden; back up close it shows again.
        camera.transform.position = new Vector3(0f, 0f, -160f);
        StandIn.Step();
        Assert.False(quad.GetComponent<MeshRenderer>().enabled);
        // Moving back to 60 m checks that hiding is undone, not permanent.
        camera.transform.position = new Vector3(0f, 0f, -60f);
        StandIn.Step();
        Assert.True(quad.GetComponent<MeshRenderer>().enabled);
    }
}
