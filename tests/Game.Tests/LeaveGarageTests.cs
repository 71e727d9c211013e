using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Leaving the garage through its drive button in the car chosen there (CarChooser),
/// spawned in "OpenWorld" by SpawnPlayer with the garage's customisations, driven out by the
/// nearest ExitGarage.</summary>
public class LeaveGarageTests : JobTest
{
    static readonly Vector3 Spawn = new Vector3(300, 0.6f, -200);

    /// <summary>The open world's part the spawn reads: ground, the effect prefabs, camera, HUD, the
    /// race texts it hides, and two garage exits, the one at the spawn driving for 2 s, the far one
    /// for 0.5 s.</summary>
    static void OpenWorld(UnityEngine.SceneManagement.Scene scene)
    {
        City.Managers();
        City.Make<Camera>("Main Camera", c => c.gameObject.AddComponent<CameraManager>());
        TestWorld.Hud();
        Races.Hud();
        City.Make<ExitGarage>("Exit", e => e.transform.position = Spawn);
        City.Make<ExitGarage>("FarExit", e => { e.transform.position = new Vector3(-600, 0, 500); e.DriveTime = 0.5f; });
    }

    [Fact]
    public void TheChosenCarSpawnsCustomisedAtTheSavedSpawnAndIsDrivenOut()
    {
        ArrayPrefs.SetBool("OwnsCar0", true);
        ArrayPrefs.SetBool("OwnsCar2", true);
        ArrayPrefs.SetVector3("SpawnPosition", Spawn);
        ArrayPrefs.SetVector3("SpawnRotation", new Vector3(0, 90, 0));
        // Kept from the startup: the world's managers and the player spawner, whose genuine check
        // quits the stand-in; the run goes on behind it.
        TestWorld.Managers();
        new GameObject("SpawnPlayer").AddComponent<SpawnPlayer>();
        Assert.True(StandIn.QuitRequested);

        GameObject model = Garage.Car("Car2", m =>
        {
            m.AddComponent<NeonCustomizer>().CarName = "Car2";
            m.AddComponent<CarTuning>().CarName = "Car2";
            m.AddComponent<UpgradeSystem>().CarName = "Car2";
        });
        Material lights = Garage.Mat("Prefab tail lights");
        CustomizerInitializer ui = Garage.Menu((p, i) =>
        {
            TestWorld.PlayerCar(p);
            p.GetComponent<ApplyCustomizations>().TailLightMaterial = lights;
        }, Garage.Model("Car0"), Garage.Model("Car1"), model);
        CarChooser chooser = CarChooser.instance;
        Texture blacked = model.GetComponent<TailLightChanger>().Blacked;
        Assert.Same(chooser.CorrespondingPrefabs[0], SpawnPlayer.Prefab);
        // The arrow passes over the car not owned.
        chooser.Next();
        StandIn.Step();
        Assert.Same(chooser.CorrespondingPrefabs[2], SpawnPlayer.Prefab);

        ui.InitializeTailLights();
        ui.NextPart();
        ui.PurchasePart();
        ui.DeInitialize();
        ui.InitializeNeon();
        ui.ToggleNeon();
        ui.DeInitializeNeon();
        ui.NitroBias.maxValue = 5;
        ui.InitializeTuning();
        ui.GearRatios.value = 0.8f;
        ui.NitroBias.value = 4;
        StandIn.Step();
        ui.ApplyTuning();
        ui.DeInitializeTuning();
        UpgradeInitializer up = Garage.UpgradeScreen();
        up.InitializeNitro();
        Ui.Click(up.Viewport.GetChild(3).gameObject);
        Ui.Click(up.PartButton.gameObject);
        Assert.Equal(StatsManager.DefaultMoney - 1000 - 5000 - 2000, PlayerPrefs.GetInt("Money"));

        // The garage's drive button.
        GameObject drive = new GameObject("Drive");
        drive.SetActive(false);
        LoadLevel load = drive.AddComponent<LoadLevel>();
        load.LevelToLoad = "OpenWorld";
        load.LoadingScreen = StandIn.Prefab("LoadingScreen", s => s.AddComponent<Canvas>());
        drive.AddComponent<Button>().onClick.AddListener(() => load.loadLevel(true));
        drive.SetActive(true);
        StandIn.SceneContents["OpenWorld"] = OpenWorld;
        Ui.Click(drive);

        // Time is held while the zones around the spawn load.
        Assert.True(StandIn.RunUntil(() => CarPhysics.Player != null, 600));
        CarPhysics car = CarPhysics.Player;
        Assert.Equal("Car2Prefab(Clone)", car.name);
        StandIn.Step();
        Vector3 held = car.transform.position;
        Assert.True(Vector3.Distance(Spawn, held) < 0.01f);
        StandIn.Step(3);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(held, car.transform.position);
        Assert.True(StandIn.RunUntil(() => Time.timeScale == 1f, 600));

        Assert.Equal(0.8f, car.gearRatio);
        Assert.Equal(5f, PlayerController.nitroLimit);
        Assert.Equal(3f * 4f / 3f, PlayerController.nitroPower, 4);
        Assert.Same(blacked, lights.mainTexture);
        Assert.NotNull(Object.FindObjectOfType<NeonUnderglow>());

        // The exit at the spawn drives the car out for 2 s, then hands it back to the player.
        Assert.False(ArrayPrefs.GetBool("In Garage", true));
        StandIn.RunSeconds(1.9f);
        Assert.False(PlayerController.Instance.enabled);
        Assert.InRange(car.transform.position.x, Spawn.x + 2, Spawn.x + 10);
        Assert.Equal(Spawn.z, car.transform.position.z, 1);
        StandIn.RunSeconds(0.2f);
        Assert.True(PlayerController.Instance.enabled);
    }
}
