/*
 * Tests map markers, icons and the two map cameras. Trackers are expected to copy their target's
 * x, z and yaw onto the map layer at height 1005, whatever the target's own height. World spawns
 * the player's car, gives GraphicsManager icon prefabs whose MiniMapIcons swap between the shared
 * Far and Close meshes, and places a camera 10 m behind and left of the player at a yaw of 30
 * degrees. The icon test checks which places get icons, and the last test checks the minimap
 * camera and the pause menu map's recentring, pinch zoom and drag.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The maps, through MiniMap, MenuMap, MiniMapIcons and MiniMapTracker.</summary>
public class MapTests : JobTest
{
    [Fact]
    public void TrackersFollowTheirTargetsOnTheMapLayer()
    {
        GameObject cop = new GameObject("Cop");
        MiniMapTracker copMarker = new GameObject("Cop Marker").AddComponent<MiniMapTracker>();
        copMarker.target = cop.transform;
        MiniMapTracker playerMarker = new GameObject("Player Marker").AddComponent<MiniMapTracker>();
        playerMarker.autoTargetPlayer = true;
        // One frame before any player exists: the auto-targeting marker has nothing to follow yet.
        StandIn.Step();

        // The player's marker waits for the player's car.
        GameObject player = new GameObject("Player") { tag = "Player" };
        player.transform.position = new Vector3(-40, 2, 7);
        cop.transform.SetPositionAndRotation(new Vector3(10, 3, 20), Quaternion.Euler(0, 90, 0));
        StandIn.Step();
        // The cop at height 3 and the player at height 2 both map to 1005.
        Assert.Equal(new Vector3(10, 1005, 20), copMarker.transform.position);
        Assert.Equal(90, copMarker.transform.eulerAngles.y, 3);
        Assert.Equal(new Vector3(-40, 1005, 7), playerMarker.transform.position);

        cop.SetActive(false);
        StandIn.Step();
        // A tracker with an inactive target is parked at (0, 5000, 0).
        Assert.Equal(new Vector3(0, 5000, 0), copMarker.transform.position);

        Object.Destroy(cop);
        StandIn.Step(2);
        // A destroyed target takes its marker with it within two frames, and the marker leaves
        // Trackers; the == null test uses the engine's destroyed-object check.
        Assert.True(copMarker == null);
        Assert.Equal(new[] { playerMarker }, MiniMapTracker.Trackers);
    }

    /// <summary>
    /// Shared meshes compared by reference to tell which one an icon shows.
    /// </summary>
    static readonly Mesh Far = new Mesh { name = "Far" }, Close = new Mesh { name = "Close" };

    /// <summary>The player's car, the current camera and GraphicsManager's map icon prefabs.</summary>
    static void World(Vector3 player)
    {
        TestWorld.SpawnPlayer(player);
        GraphicsManager graphics = GraphicsManager.instance;
        graphics.Garage = Icon("Garage");
        graphics.Repair = Icon("Repair");
        graphics.Race = Icon("Race");
        graphics.EventIndicator = Races.EventIndicator();
        GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(CameraManager));
        camera.transform.SetPositionAndRotation(player + new Vector3(-10, 5, -10), Quaternion.Euler(0, 30, 0));
    }

    static GameObject Icon(string name)
    {
        return StandIn.Prefab(name, root =>
        {
            root.AddComponent<MeshFilter>().sharedMesh = Far;
            root.AddComponent<MeshRenderer>();
            root.AddComponent<MiniMapIcons>().CloseMesh = Close;
        });
    }

    [Fact]
    public void GaragesRepairShopsAndUnlockedEventsGetIcons()
    {
        World(Vector3.zero);
        // A garage with its entry prompt.
        TestWorld.Garage(new Vector3(300, 0, 40));
        TestWorld.RepairShop(new Vector3(-200, 0, 80));
        // Two events; with no race won only the first is open.
        GameObject events = new GameObject("Events");
        events.SetActive(false);
        for (int i = 0; i < 2; i++)
            TestWorld.Child(events, "Event" + i, new Vector3(50 * i, 0, 500)).AddComponent<StartEvent>();
        events.AddComponent<RaceProgression>();
        events.SetActive(true);
        StandIn.Step(2);

        // Sorted text makes the check independent of the order icons were made in; each sits at
        // its place's x and z on the 1005 layer.
        Assert.Equal(new[] { "Garage(Clone) (300.0, 1005.0, 40.0)", "Race(Clone) (0.0, 1005.0, 500.0)", "Repair(Clone) (-200.0, 1005.0, 80.0)" },
            MiniMapIcons.Icons.Select(icon => icon.name + " " + icon.transform.position.ToString("F1")).OrderBy(s => s));
        Assert.Equal(2, Resources.FindObjectsOfTypeAll<MiniMapIcons>().Count(icon => icon.name == "Race(Clone)"));
    }

    [Fact]
    public void TheMiniMapFollowsTheCameraAndTheMenuMapRecentresZoomsAndPans()
    {
        World(new Vector3(100, 0, 50));
        MiniMapIcons icon = MiniMapIcons.Request(2, new Vector3(120, 0, 90));
        GameObject hud = new GameObject("Map Canvas", typeof(Canvas));
        TestWorld.Child(hud, "Minimap Display").AddComponent<RawImage>();
        GameObject display = TestWorld.Child(hud, "Menu Map");
        display.AddComponent<RawImage>();
        GameObject mini = new GameObject("MiniMap");
        mini.SetActive(false);
        MiniMap miniMap = mini.AddComponent<MiniMap>();
        miniMap.m_camera = TestWorld.Child(mini, "Map Camera").AddComponent<Camera>();
        miniMap.m_Transform = miniMap.m_camera.transform;
        mini.SetActive(true);
        StandIn.Step();
        // The minimap camera sits over the main camera, at (90, 40) from the player (100, 50) plus
        // the (-10, -10) offset, at height 1100; the icon turns to the camera's 30 degree yaw and
        // shows Close at this short range.
        Assert.Equal(new Vector3(90, 1100, 40), miniMap.m_Transform.position);
        Assert.Equal(30, icon.transform.eulerAngles.y, 3);
        Assert.Same(Close, icon.GetComponent<MeshFilter>().sharedMesh);

        // The pause menu's map: opened on the player, then pinched and dragged.
        GameObject map = new GameObject("Menu Map Camera", typeof(Camera));
        map.SetActive(false);
        MenuMap menuMap = map.AddComponent<MenuMap>();
        menuMap.minZoom = 100;
        menuMap.maxZoom = 1000;
        menuMap.minimumCorner = new Vector2(-2000, -2000);
        menuMap.maximumCorner = new Vector2(2000, 2000);
        menuMap.Enable();
        Camera camera = map.GetComponent<Camera>();
        // Opened on the player at height 1100 with the orthographic size at minZoom.
        Assert.Equal(new Vector3(100, 1100, 50), map.transform.position);
        Assert.Equal(100, camera.orthographicSize);
        StandIn.SetTouches(new Touch { position = new Vector2(0, 0) }, new Touch { position = new Vector2(100, 0) });
        StandIn.Step();
        // Two fingers closing from 100 to 96 pixels apart zoom out from 100 to 200.
        StandIn.SetTouches(new Touch { position = new Vector2(0, 0) }, new Touch { position = new Vector2(96, 0) });
        StandIn.Step();
        Assert.Equal(200, camera.orthographicSize, 3);
        StandIn.SetTouches(new Touch { position = new Vector2(500, 500) });
        StandIn.Step();
        StandIn.SetTouches(new Touch { position = new Vector2(510, 500) });
        StandIn.Step();
        // Dragging right by 10 moves the map left by 10 x 5, slowed to a fifth when zoomed in this far.
        Assert.Equal(90, map.transform.position.x, 3);
        // Zoomed out to 200, the icon switches back to its Far mesh.
        Assert.Same(Far, icon.GetComponent<MeshFilter>().sharedMesh);

        StandIn.SetTouches();
        // Touches end first; hiding the display must switch the menu map camera off within one
        // frame.
        display.SetActive(false);
        StandIn.Step();
        Assert.False(map.activeSelf);
    }
}
