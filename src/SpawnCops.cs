/*
 * Creates police vehicles, hands each to TrafficPool.Pool and keeps them in static lists that cap
 * how many exist. A repeating check requests a standard cop only when none exist, while special
 * and SWAT requests are public coroutines for other code to start. OnDestroy resets the static
 * state, since statics outlive this component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpawnCops : MonoBehaviour {

    public static SpawnCops instance;

    public GameObject[] copPrefabs;
    public GameObject[] specialPrefabs;

    public GameObject SwatPrefab;
    public static GameObject SwatCar;

    public static bool canSpawnCops = true;
    public static List<GameObject> StandardCops = new List<GameObject>();
    public static List<GameObject> SpecialCops = new List<GameObject>();

    public static int copCount
    {
        get
        {
            return StandardCops.Count + SpecialCops.Count;
        }
    }

	void Start () {
        instance = this;
        // The first check comes after a random whole 0 to 29 seconds, then every 20 seconds.
        InvokeRepeating("waitForCop", Random.Range(0, 30), 20.0f);

        // A stored Race value of 0 or more turns spawning off; the default -1 leaves it on.
        if(PlayerPrefs.GetInt("Race",-1)>=0)
        {
            canSpawnCops = false;
        }

        Debug.Log(canSpawnCops);
    }

    private void OnDestroy()
    {
        instance = null;
        StandardCops.Clear();
        SpecialCops.Clear();
        SwatCar = null;
        canSpawnCops = true;
    }

    void waitForCop()
    {
        if(copCount==0)
        {
            StartCoroutine(RequestCop());
        }
    }

    /// <summary>
    /// Every request waits 1 second before checking canSpawnCops and its cap, so a call made while
    /// spawning is off does nothing. This one allows at most 2 standard cops and 4 cops in all.
    /// </summary>
    public IEnumerator RequestCop()
    {
        yield return new WaitForSeconds(1.0f);

        if(canSpawnCops == false)
        {
            yield break;
        }

        if(StandardCops.Count >= 2 || copCount>=4)
        {
            yield break;
        }

        GameObject cop = Instantiate(copPrefabs[Random.Range(0, copPrefabs.Length)], Vector3.zero, Quaternion.identity);
        StandardCops.Add(cop);
        TrafficPool.Pool(cop);
    }

    /// <summary>
    /// Level indexes specialPrefabs directly; at most 2 special cops.
    /// </summary>
    public IEnumerator RequestSpecialCop(int Level)
    {
        yield return new WaitForSeconds(1.0f);

        if (canSpawnCops == false)
        {
            yield break;
        }

        if (SpecialCops.Count >= 2)
        {
            yield break;
        }

        GameObject cop = Instantiate(specialPrefabs[Level], Vector3.zero, Quaternion.identity);
        SpecialCops.Add(cop);
        TrafficPool.Pool(cop);
    }

    public IEnumerator RequestSwat()
    {
        yield return new WaitForSeconds(1.0f);

        if (canSpawnCops == false)
        {
            yield break;
        }

        // Only one SWAT car is allowed at a time.
        if (SwatCar != null)
        {
            yield break;
        }

        SwatCar = Instantiate(SwatPrefab, Vector3.zero, Quaternion.identity);
        TrafficPool.Pool(SwatCar);
        Debug.Log("Requ");
    }

    /// <summary>
    /// Level is clamped to at most the last prefab index; this variant allows up to 4 special cops.
    /// </summary>
    public IEnumerator RequestSpecialCopOverride(int Level)
    {
        Level = Mathf.Clamp(Level, -1, specialPrefabs.Length - 1);
        yield return new WaitForSeconds(1.0f);

        if (canSpawnCops == false)
        {
            yield break;
        }

        if (SpecialCops.Count >= 4)
        {
            yield break;
        }

        GameObject cop = Instantiate(specialPrefabs[Level], Vector3.zero, Quaternion.identity);
        SpecialCops.Add(cop);
        TrafficPool.Pool(cop);
    }

}
