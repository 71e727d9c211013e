using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J37: the cheats, through ShowCheatWindow's button handlers.</summary>
public class CheatTests : JobTest
{
    [Fact]
    public void TheSequenceOpensTheWindowWhoseButtonsGiveMoneyCarsAndProgress()
    {
        new GameObject("Stats").AddComponent<StatsManager>();
        ShowCheatWindow cheats = Cheats();
        GameObject window = cheats.cheatWindow;
        StandIn.Step();

        // Twenty alternating presses, then a wrong one: the count starts over.
        for (int i = 0; i < 20; i++) cheats.Increment(i % 2 == 1);
        cheats.Increment(true);
        for (int i = 0; i < 20; i++) cheats.Increment(i % 2 == 1);
        Assert.False(window.activeSelf);
        cheats.Increment(false);
        Assert.True(window.activeSelf);

        cheats.UnlockAllThings();
        Assert.Equal(StatsManager.DefaultMoney + 10000000, PlayerPrefs.GetInt("Money"));
        Assert.True(ArrayPrefs.GetBool("OwnsCar0") && ArrayPrefs.GetBool("OwnsCar99"));
        cheats.SetRace30();
        Assert.Equal(30, RaceProgression.GetProgress());
    }

    /// <summary>The hidden button pair's handler and the closed cheat window.</summary>
    static ShowCheatWindow Cheats()
    {
        ShowCheatWindow cheats = new GameObject("Secret").AddComponent<ShowCheatWindow>();
        cheats.cheatWindow = new GameObject("Cheats");
        cheats.cheatWindow.SetActive(false);
        return cheats;
    }

    /// <summary>The player's car with its chase HUD, and cops set on it, 30 m behind.</summary>
    static ChaseAI[] Chase(int count)
    {
        GameObject hud = new GameObject("Chase HUD", typeof(Canvas));
        TestWorld.Child(hud, "Cops").AddComponent<Text>().tag = "UI/NumberOfCops";
        TestWorld.Child(hud, "Escape Timer").AddComponent<Text>().tag = "UI/EscapeTimer";
        foreach (string text in new[] { "Time Text", "Pursuit Text", "Fine Text" })
            TestWorld.Child(hud, text).AddComponent<Text>();
        TestWorld.Child(hud, "Cop Text Animation").AddComponent<AnimateText>();
        TestWorld.Child(hud, "Cop Image").AddComponent<Image>();
        GameObject prefab = TestWorld.PlayerCarPrefab();
        prefab.AddComponent<ChaseUI>();
        CarPhysics player = TestWorld.SpawnPlayer(Vector3.zero, 0, prefab);

        PoliceSpeechManager radio = new GameObject("Police Radio").AddComponent<PoliceSpeechManager>();
        radio.BullhornStop = radio.UnitNumbers = new[] { Resources.Load<AudioClip>("Bullhorn") };
        GameObject cop = TestWorld.PlayerCarPrefab("Cop");
        cop.tag = "Untagged";
        Object.DestroyImmediate(cop.GetComponent<PlayerController>());
        cop.AddComponent<ChaseAI>();
        return Enumerable.Range(0, count).Select(i =>
        {
            ChaseAI ai = Object.Instantiate(cop, new Vector3(5 * i, 0, -30), Quaternion.identity).GetComponent<ChaseAI>();
            ai.Target = player;
            return ai;
        }).ToArray();
    }

    [Fact]
    public void LosingTheCopsEndsTheChase()
    {
        ChaseAI[] cops = Chase(2);
        ShowCheatWindow cheats = Cheats();
        // Not wanted yet: nothing to lose.
        cheats.LoseCops();
        StandIn.RunSeconds(1);
        Assert.All(cops, cop => Assert.NotNull(cop));
        Assert.True(ChaseManager.isPlayerWanted);
        Assert.Equal(2, ChaseManager.player.Pursuers.Count);

        cheats.LoseCops();
        StandIn.Step();
        Assert.All(cops, cop => Assert.True(cop == null));
        Assert.Empty(ChaseManager.player.Pursuers);
        StandIn.RunSeconds(12);
        Assert.False(ChaseManager.isPlayerWanted);
    }

    /// <summary>The player's car with its damage model: the painted body it dents, the lights it
    /// moves (their own flares are left off), and the effects it spawns.</summary>
    static CarPhysics DamageablePlayer()
    {
        TestWorld.Managers();
        GraphicsManager graphics = GraphicsManager.instance;
        graphics.WreckedChunks = StandIn.Prefab("WreckedChunks", root => { root.AddComponent<ParticleSystem>(); root.AddComponent<WreckedChunks>(); });
        graphics.Sparks = StandIn.Prefab("Sparks", root => { root.AddComponent<ParticleSystem>(); root.AddComponent<Sparks>(); });
        graphics.BlownSparks = StandIn.Prefab("BlownSparks");
        graphics.HealthMeter = new Material(Shader.Find("HealthMeter"));
        GameObject car = TestWorld.PlayerCarPrefab();
        StandIn.Prefab("Damage model", _ =>
        {
            GameObject body = car.transform.Find("Body").gameObject;
            body.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.forward, Vector3.right }, normals = new[] { Vector3.up, Vector3.up, Vector3.up }, triangles = new[] { 0, 1, 2 } };
            MeshRenderer paint = body.AddComponent<MeshRenderer>();
            paint.sharedMaterial = new Material(Shader.Find("Standard")) { name = "Paint" };
            CarLights lights = TestWorld.Child(car, "Lights").AddComponent<CarLights>();
            lights.enabled = false;
            lights.FrontLights = lights.RearLights = lights.ReverseLights = new Transform[0];
            lights.HeadLight = lights.transform;
            car.AddComponent<CarDamage>().materialRenderer = paint;
        });
        return TestWorld.SpawnPlayer(Vector3.zero, 0, car);
    }

    [Fact]
    public void RepairMendsTheBodyAndTyres()
    {
        // A car saved dented, with its tyres blown.
        PlayerPrefs.SetFloat("Health", 900);
        PlayerPrefs.SetFloat("Front Health", 100);
        ArrayPrefs.SetBool("Blown Tires", true);
        CarPhysics car = DamageablePlayer();
        float grip = car.MaxGrip;
        Assert.Equal(900, CarDamage.player.currentHealth);
        Assert.True(CarDamage.player.TiresBlown);

        Cheats().Repair();
        Assert.Equal(2500, CarDamage.player.currentHealth);
        Assert.Equal(500, CarDamage.player.frontHealth);
        Assert.False(CarDamage.player.TiresBlown);
        Assert.True(car.MaxGrip > grip);
        // The health meter shows it full.
        StandIn.Step();
        Assert.Equal(0.125f, GraphicsManager.instance.HealthMeter.GetFloat("_Cutoff"), 3);
    }
}
