/*
 * Exposes a prefab-name array through the static instance set in Awake.
 */
using UnityEngine;

public class PlayerPrefabs : MonoBehaviour {

    public string[] Prefabs;

    public static PlayerPrefabs instance;

    void Awake()
    {
        instance = this;
    }

}
