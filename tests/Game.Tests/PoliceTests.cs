using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A patrol car notices the player and gives chase (TrafficCop, ChaseAI,
/// CarPhysics), ChaseManager escalates, the HUD follows (ChaseUI, CopRadar, UISirens); the player
/// escapes or is busted; the chase challenge set by RaceProgression is met by ChaseChallenge.</summary>
public class PoliceTests : JobTest
{
    CarPhysics player;
    TrafficCop cop;

    ChaseManager Chase { get { return player.GetComponent<ChaseManager>(); } }
    float Mph { get { return player.GetSpeed(CarPhysics.Unit.MilesPerHour); } }
    float Distance { get { return (cop.transform.position - player.transform.position).magnitude; } }
    static string Hud(string name) { return GameObject.Find(name).GetComponent<Text>().text; }

    /// <summary>The player's car at the origin, facing +z on a gamepad, and a patrol car on the road
    /// beside it coming the other way from 240 m ahead (traffic keeps within 250 m of the camera).</summary>
    void Patrol(bool damageable = false)
    {
        player = TestPolice.Player(Vector3.zero, damageable);
        WaypointTraffic[] road = TestPolice.Road(new Vector3(6f, 0f, 240f), new Vector3(6f, 0f, -260f), 50f, 15f);
        cop = TestPolice.Patrol(TestWorld.CopCarPrefab(), road[0]);
    }

    /// <summary>Full throttle until the car goes faster than mph, then off: the car coasts on.</summary>
    void Accelerate(float mph)
    {
        StandIn.SetAxis("TriggerRight", 1f);
        Assert.True(StandIn.RunUntil(() => Mph > mph, 3000));
        StandIn.SetAxis("TriggerRight", 0f);
    }

    [Fact]
    public void PatrolCarLetsADriverWithinTheSpeedLimitPass()
    {
        Patrol();
        Accelerate(60f);
        StandIn.RunSeconds(6f);
        Assert.True(cop.transform.position.z < player.transform.position.z - 20f);
        Assert.False(cop.isChasing);
        Assert.False(cop.GetComponent<ChaseAI>().enabled);
        Assert.Null(Chase);
        Assert.False(ChaseManager.isPlayerWanted);
        Assert.Equal("", Hud("Fine Text"));
    }

    [Fact]
    public void SpeedingPastAPatrolCarStartsAChase()
    {
        Patrol();
        StandIn.SetAxis("TriggerRight", 1f);
        Assert.True(StandIn.RunUntil(() => cop.isChasing, 1000));
        float noticed = Mph;
        Assert.InRange(noticed, 85f, 95f);
        Assert.InRange(Distance, 0f, 50f);
        ChaseAI ai = cop.GetComponent<ChaseAI>();
        Assert.True(ai.enabled);
        Assert.Same(player, ai.Target);
        Assert.True(cop.sirens.activeSelf);
        StandIn.Step();
        // The player is wanted: a ChaseManager on the car, the HUD counting one cop, the fine
        // starting at twice the speed.
        Assert.Same(Chase, ChaseManager.player);
        Assert.True(ChaseManager.isPlayerWanted);
        Assert.Equal("x1", Hud("Cops"));
        Assert.InRange(ChaseUI.instance.fine, Mathf.RoundToInt(2 * noticed) - 2, Mathf.RoundToInt(2 * noticed) + 2);
        Assert.Equal("$" + ChaseUI.instance.fine.ToString("N0"), Hud("Fine Text"));
        // The siren overlay flashes and the radar shows full heat with the cop this close.
        Image red = GameObject.Find("Red").GetComponent<Image>(), blue = GameObject.Find("Blue").GetComponent<Image>();
        Assert.True(red.enabled != blue.enabled);
        Assert.Equal(5, HeatBars());

        // Each second adds $20, and $10 more above 100 mph.
        StandIn.RunUntil(() => Chase.ChaseTime > 2.5f);
        int fine = ChaseUI.instance.fine;
        StandIn.RunSeconds(1f);
        Assert.InRange(Mph, 100f, 150f);
        Assert.Equal(fine + 30, ChaseUI.instance.fine);
        Assert.Matches(@"^00:03\.\d\d$", Hud("Time Text"));
        Assert.Equal(Color.red, GameObject.Find("Time Text").GetComponent<Text>().color);

        // The cop turned round and pursues, helped along while far behind (CopRubberBander).
        StandIn.RunSeconds(4f);
        Assert.InRange(Distance, 100f, 250f);
        Assert.True(cop.transform.forward.z > 0.95f);
        Assert.True(cop.GetComponent<Rigidbody>().velocity.z > 30f);
        Assert.Contains(cop.transform, Chase.Pursuers);
        CarPhysics copCar = cop.GetComponent<CarPhysics>();
        Assert.True(copCar.MaxTorque > player.MaxTorque + 1f);
        Assert.Equal(CopRadar.GetCopHeat(Distance), HeatBars());
        Assert.True(HeatBars() < 5);
        Assert.False(red.enabled || blue.enabled);
    }

    /// <summary>A chase that has run level x 15 s (as a resumed chase sets ChaseTime) steps up a
    /// level 15 s later: the regular cops are topped up to two, above level 2 two special cops and
    /// road blocks follow, every ninth level the helicopter, above level 18 SWAT.</summary>
    [Theory]
    [InlineData(1, false, false, false, 0)]
    [InlineData(8, true, true, false, 0)]
    [InlineData(18, true, false, true, 5)]
    public void ChaseEscalatesWithChaseTime(int level, bool specials, bool helicopter, bool swat, int seed)
    {
        Patrol();
        TestPolice.Road(new Vector3(0f, 0f, 100f), new Vector3(0f, 0f, 2900f), 100f, 25f);
        StandIn.SetAxis("TriggerRight", 1f);
        Assert.True(StandIn.RunUntil(() => ChaseManager.isPlayerWanted, 1000));
        ChaseManager chase = Chase;
        chase.ChaseTime = level * 15f;
        // The road block is of a random kind; this seed, set just before the level rises, lays a
        // spike strip.
        StandIn.RunUntil(() => chase.ChaseTime > level * 15f + 14.9f);
        if (seed > 0) Random.InitState(seed);
        StandIn.RunUntil(() => chase.aggressiveness > level, 200);
        Assert.Equal(level + 1, chase.aggressiveness);
        Vector3 camera = CameraManager.TransformCurrent.position;
        StandIn.RunSeconds(1.2f);
        Assert.True(ChaseManager.isPlayerWanted && chase.wanted);
        Assert.Equal(2, SpawnCops.StandardCops.Count);
        Assert.Equal(specials ? 2 : 0, SpawnCops.SpecialCops.Count);
        Assert.Equal(swat, SpawnCops.SwatCar != null);
        // The new cops wait in the traffic pool for the spawner to put them on the roads.
        Assert.All(SpawnCops.StandardCops.FindAll(c => c != cop.gameObject), c => Assert.Contains(c, TrafficPool.PooledObjects));
        Assert.Equal(helicopter, Helicopter.instance.gameObject.activeSelf);
        Assert.Equal(helicopter, Chase.Pursuers.Contains(Helicopter.instance.transform));
        // A road block across a road 300 to 400 m from where the camera was.
        GameObject roadBlock = GameObject.Find("RoadBlockCar(Clone)");
        Assert.Equal(specials, roadBlock != null);
        if (roadBlock) Assert.InRange((roadBlock.transform.position - camera).magnitude, 280f, 420f);
        Assert.Equal(seed > 0, Object.FindObjectOfType<SpikeStrips>() != null);
    }

    [Fact]
    public void OutrunningThePoliceForTenSecondsEscapes()
    {
        player = TestPolice.Player(new Vector3(0f, 0f, -1500f));
        // A chase challenge is pending: the race at progress 5 set it.
        PlayerPrefs.SetInt(RaceProgression.Progress, 5);
        RaceProgression.IncrementProgress(5);
        Assert.True(ArrayPrefs.GetBool("ChaseChallenge", false));
        Accelerate(150f);
        StandIn.SetAxis("TriggerRight", 1f);
        // The patrol car ahead notices the car speeding by and turns round after it, too late.
        float z = player.transform.position.z;
        WaypointTraffic[] road = TestPolice.Road(new Vector3(6f, 0f, z + 200f), new Vector3(6f, 0f, z - 300f), 50f, 15f);
        cop = TestPolice.Patrol(TestWorld.CopCarPrefab(), road[0]);
        Assert.True(StandIn.RunUntil(() => ChaseManager.isPlayerWanted, 600));
        ChaseManager chase = Chase;
        Assert.True(StandIn.RunUntil(() => chase.isEscaping, 1200));
        Assert.InRange(Distance, 250f, 300f);
        Assert.Equal("x0", Hud("Cops"));
        StandIn.RunSeconds(5f);
        Assert.Equal("Escaping in 5", Hud("Escape"));
        StandIn.RunSeconds(5.1f);
        Assert.Equal("Escaped!", Hud("Escape"));
        Assert.True(chase.Escaped);
        // ChaseChallenge.Escape ran: the challenge is met.
        Assert.False(ArrayPrefs.GetBool("ChaseChallenge", true));
        Assert.False(ArrayPrefs.GetBool("ShowChallenge", true));
        // The cop ends the pursuit and is gone; a second later the player is no longer wanted.
        StandIn.Step();
        Assert.True(cop == null);
        StandIn.RunSeconds(1f);
        Assert.False(chase.enabled);
        Assert.False(ChaseManager.isPlayerWanted);
        Assert.False(chase.wanted);
        StandIn.RunSeconds(1.5f);
        Assert.False(GameObject.Find("Escape").GetComponent<Text>().enabled);
    }

    [Fact]
    public void StoppingBesideACopForTheArrestTimeIsBusted()
    {
        Patrol(damageable: true);
        PoliceStation station = TestPolice.Station(new Vector3(500f, 0f, 300f));
        StandIn.SetAxis("TriggerRight", 1f);
        Assert.True(StandIn.RunUntil(() => ChaseManager.isPlayerWanted, 1000));
        StandIn.SetAxis("TriggerRight", 0f);
        StandIn.SetAxis("TriggerLeft", 1f);
        StandIn.RunUntil(() => Mph < 3f);
        StandIn.SetAxis("TriggerLeft", 0f);
        StandIn.SetKey(PlayerController.Handbrake, true);
        ChaseManager chase = Chase;
        // The cop pulls up alongside: the 3 s arrest timer runs down while it stays there.
        Assert.True(StandIn.RunUntil(() => chase.isArresting, 1200));
        Assert.True(StandIn.RunUntil(() => chase.Busted, 1200));
        Assert.True(chase.ArrestTimer < 0f);
        Assert.InRange(Distance, 0f, 16f);
        int fine = ChaseUI.instance.fine;
        StandIn.Step();
        // EndChase.Fail: the bust camera turns to the cop and the "Busted Canvas" takes the fine.
        Assert.Same(Object.FindObjectOfType<EndChase>().endChaseCam, CameraManager.current);
        GameObject canvas = GameObject.Find("Busted Canvas(Clone)");
        Assert.NotNull(canvas);
        Assert.False(player.Enabled);
        Assert.Equal(StatsManager.DefaultMoney - fine, PlayerPrefs.GetInt("Money"));
        Assert.True(ArrayPrefs.GetBool("Busted", false));
        StandIn.RunSeconds(7.5f);
        Assert.True(canvas.transform.Find("Busted").gameObject.activeSelf && canvas.transform.Find("Restart").gameObject.activeSelf);
        Assert.Equal("$" + fine.ToString("N0"), canvas.transform.Find("Busted/Fine").GetComponent<Text>().text);
        // 17 s on, the player is taken to the police station, repaired and no longer wanted.
        Assert.True(StandIn.RunUntil(() => !ArrayPrefs.GetBool("Busted", true), 1200));
        Assert.Equal(station.transform.position, player.transform.position);
        Assert.True(canvas == null);
        Assert.False(ChaseManager.isPlayerWanted);
        Assert.False(chase.enabled);
        Assert.Equal(StatsManager.DefaultMoney - fine, PlayerPrefs.GetInt("Money"));
        // The station camera flies to the driving camera, then the player drives on.
        Assert.True(station.enabled);
        Assert.False(player.Enabled);
        StandIn.RunSeconds(6.5f);
        Assert.True(player.Enabled);
        Assert.True(PlayerController.Instance.enabled);
    }

    /// <summary>The chase challenge comes with the race finished at progress 5, 15, 25 and so on;
    /// replaying an earlier race moves nothing.</summary>
    [Theory]
    [InlineData(15, 15, true)]
    [InlineData(6, 6, false)]
    [InlineData(15, 3, false)]
    public void FinishingTheFrontierRaceSetsAChaseChallengeEveryTenRaces(int progress, int race, bool challenge)
    {
        new GameObject("RaceProgression").AddComponent<RaceProgression>();
        StandIn.Step();
        PlayerPrefs.SetInt(RaceProgression.Progress, progress);
        RaceProgression.IncrementProgress(race);
        Assert.Equal(race == progress ? progress + 1 : progress, RaceProgression.GetProgress());
        Assert.Equal(challenge, ArrayPrefs.GetBool("ChaseChallenge", false));
        Assert.Equal(challenge, ArrayPrefs.GetBool("ShowChallenge", false));
    }

    [Fact]
    public void WreckingACopDuringTheChaseMeetsTheChaseChallenge()
    {
        Patrol();
        PlayerPrefs.SetInt(RaceProgression.Progress, 5);
        RaceProgression.IncrementProgress(5);
        GameObject notice = TestWorld.Child(GameObject.Find("Canvas"), "ChaseChallenge");
        StandIn.SetAxis("TriggerRight", 1f);
        Assert.True(StandIn.RunUntil(() => ChaseManager.isPlayerWanted, 1000));
        // A battered patrol car comes the other way in the player's lane; the player runs into it.
        StandIn.RunUntil(() => player.transform.position.z > 400f);
        WaypointTraffic[] lane = TestPolice.Road(new Vector3(0f, 0f, 640f), new Vector3(0f, 0f, 140f), 50f, 15f);
        TrafficCop second = TestPolice.Patrol(TestWorld.CopCarPrefab(), lane[0]);
        CarDamage damage = second.GetComponent<CarDamage>();
        damage.currentHealth = 100f;
        Assert.True(StandIn.RunUntil(() => damage.isWrecked, 300));
        Assert.False(second.GetComponent<CarPhysics>().Enabled);
        Assert.True(ChaseManager.isPlayerWanted);
        // ChaseChallenge.Complete46: the challenge is met and its notice hidden.
        Assert.False(ArrayPrefs.GetBool("ChaseChallenge", true));
        Assert.False(ArrayPrefs.GetBool("ShowChallenge", true));
        Assert.False(notice.activeSelf);
    }

    static int HeatBars()
    {
        int on = 0;
        for (int i = 0; i < 5; i++) if (GameObject.Find("Heat" + i)) on++;
        return on;
    }
}
