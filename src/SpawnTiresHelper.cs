/*
 * Calls Spawn on every SpawnTires below this object, inactive ones included, on Awake.
 */
using UnityEngine;

public class SpawnTiresHelper : MonoBehaviour
{
    void Awake()
    {
        SpawnTires[] wheel_map = GetComponentsInChildren <SpawnTires>(true);

        for(int i = 0; i < wheel_map.Length; i ++)
        {
            wheel_map[ i ].Spawn();
        }
    }
}
