/*
 * Sets up a test scene: hides the pursuit and race windows, spawns the player, applies per-layer
 * cull distances and sets isTest. It refills player health every frame and saves the time of day
 * on quit or pause.
 */
using UnityEngine;
using System.Linq;

public class TestZone : MonoBehaviour 
{
	public Transform spawnPos;
    public static bool isTest = false;
    public float[] LayerCullDistances;

	void Start ()
	{
		GameObjectExtension.Find("Pursuit Window").SetActive(false);
        GameObjectExtension.Find("Race Window").SetActive(false);
		CarPhysics.PlayerTransform.position = spawnPos.position;
		CarPhysics.PlayerTransform.rotation = spawnPos.rotation;
		CameraManager.LayerCullDistances = LayerCullDistances;
		// Max throws on an empty array, so LayerCullDistances needs at least one entry.
		CameraManager.customFarClip = LayerCullDistances.Max();
		CameraManager.UpdateDistances();
        isTest = true;
	}

	void Update ()
	{
		CarDamage.player.currentHealth = CarDamage.player.maxHealth;
	}

    public void Quit()
    {
        LoadLevel.loadLevel("Menu", true);
		Save();
    }

    void OnDestroy()
    {
        // Resets the camera overrides and the flag so later scenes are unaffected.
        CameraManager.LayerCullDistances = null;
        CameraManager.customFarClip = -1;
        isTest = false;
    }

	void OnApplicationQuit() { Save(); }
	void OnApplicationPause() { Save(); }
	void Save()
	{
		PlayerPrefs.SetFloat("Time", DaylightCycle.instance.time);
		PlayerPrefs.Save();
	}
}
