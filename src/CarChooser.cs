using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The garage and showroom car selector. CarModels[i] is the model shown for car i and
/// CorrespondingPrefabs[i] the physics prefab that is driven in the world. The chosen car is saved
/// under "CurrentCar" and, once owned, becomes SpawnPlayer.Prefab, the car spawned on leaving.
/// </summary>
public class CarChooser : MonoBehaviour
{
    public static CarChooser instance;

    public const string Key = "CurrentCar";

    public int index;
    public GameObject[] CorrespondingPrefabs;
    public List<GameObject> CarModels = new List<GameObject>();

    public GameObject CurrentPrefab { get { return CorrespondingPrefabs[index]; } }
    public GameObject CurrentCar { get { return CarModels[index]; } }

    /// <summary>
    /// The index whose model is shown; -1 until the first Update shows one.
    /// </summary>
    private int shown = -1;

    void Awake()
    {
        instance = this;
        index = Mathf.Clamp(PlayerPrefs.GetInt(Key, index), 0, CarModels.Count - 1);
        // Outside the showroom only owned cars can be chosen.
        if (!Showroom.IsShowroom && !Owns(index))
        {
            for (int i = 0; i < CarModels.Count; i++)
            {
                if (Owns(i))
                {
                    index = i;
                    break;
                }
            }
        }
        if (Owns(index))
            SpawnPlayer.Prefab = CurrentPrefab;
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    /// <summary>
    /// Next and Previous are the arrow buttons; the garage skips cars that are not owned.
    /// </summary>
    public void Next()
    {
        Step(1);
    }

    public void Previous()
    {
        Step(-1);
    }

    void Step(int direction)
    {
        int count = CarModels.Count;
        int i = index;
        for (int n = 0; n < count; n++)
        {
            i = ((i + direction) % count + count) % count;
            if (Showroom.IsShowroom || Owns(i))
            {
                index = i;
                return;
            }
        }
    }

    /// <summary>
    /// Shown from Update, after every Start, since the models' customizers need the garage UI. A
    /// change of index, or buying the car on show, shows it again.
    /// </summary>
    void Update()
    {
        if (index != shown || (Owns(index) && SpawnPlayer.Prefab != CurrentPrefab))
            Show();
    }

    void Show()
    {
        index = Mathf.Clamp(index, 0, CarModels.Count - 1);
        shown = index;
        // Every model goes off, then the chosen one on: its OnEnable reloads its saved tuning, tail
        // lights and neon into ApplyCustomizations.
        for (int i = 0; i < CarModels.Count; i++)
        {
            if (CarModels[i])
                CarModels[i].SetActive(false);
        }
        CurrentCar.SetActive(true);

        if (!Owns(index))
            return;
        PlayerPrefs.SetInt(Key, index);
        PlayerPrefs.Save();
        SpawnPlayer.Prefab = CurrentPrefab;
        // Its saved upgrades, which otherwise reach ApplyCustomizations only from the upgrade screen.
        UpgradeSystem upgrades = CurrentCar.GetComponentInChildren<UpgradeSystem>();
        if (upgrades)
            upgrades.SetParts();
    }

    static bool Owns(int car)
    {
        return ArrayPrefs.GetBool("OwnsCar" + car);
    }
}
