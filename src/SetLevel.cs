/*
 * Stores a race number in PlayerPrefs and sets SpawnPlayer.Position, either whole or one axis at a
 * time.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SetLevel : MonoBehaviour {
    public void SetRace(int race) {
        PlayerPrefs.SetInt("Race", race);
        PlayerPrefs.Save();
    }

    public void SetPositionX(float x) {
        // Vector3 is a struct, so the copy is edited and assigned back. Editing only pos would
        // leave SpawnPlayer.Position unchanged.
        Vector3 pos = SpawnPlayer.Position;
        pos.x = x;
        SpawnPlayer.Position = pos;
    }

    public void SetPositionY(float y) {
        Vector3 pos = SpawnPlayer.Position;
        pos.y = y;
        SpawnPlayer.Position = pos;
    }

    public void SetPositionZ(float z) {
        Vector3 pos = SpawnPlayer.Position;
        pos.z = z;
        SpawnPlayer.Position = pos;
    }

    public void SetPosition(Vector3 position) {
        SpawnPlayer.Position = position;
    }
}
