using UnityEngine;
using Xunit;

/// <summary>J36: the maps, through MiniMap, MenuMap, MiniMapIcons and MiniMapTracker.</summary>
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
        StandIn.Step();

        // The player's marker waits for the player's car.
        GameObject player = new GameObject("Player") { tag = "Player" };
        player.transform.position = new Vector3(-40, 2, 7);
        cop.transform.SetPositionAndRotation(new Vector3(10, 3, 20), Quaternion.Euler(0, 90, 0));
        StandIn.Step();
        Assert.Equal(new Vector3(10, 1005, 20), copMarker.transform.position);
        Assert.Equal(90, copMarker.transform.eulerAngles.y, 3);
        Assert.Equal(new Vector3(-40, 1005, 7), playerMarker.transform.position);

        cop.SetActive(false);
        StandIn.Step();
        Assert.Equal(new Vector3(0, 5000, 0), copMarker.transform.position);

        Object.Destroy(cop);
        StandIn.Step(2);
        Assert.True(copMarker == null);
        Assert.Equal(new[] { playerMarker }, MiniMapTracker.Trackers);
    }
}
