/*
 * Holds wheel materials and a carbon-fibre material in one instance that persists across scene
 * loads; any later copy destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomWheels : MonoBehaviour
{

    public static CustomWheels instance;
    public bool AutoLoad;
    public Material[] Wheels;

    [Header("Other")]
    public Material CarbonFiber;

    // Use this for initialization
    void Start()
    {
        if (instance == null)
        {
            instance = this;

            if (AutoLoad)
            {
                // Materials named "Custom 0", "Custom 1" and so on are loaded until the first
                // missing number, so a gap ends the scan. The set found replaces the Inspector
                // array.
                int counter = 0;
                List<Material> mats = new List<Material>();
                while (true)
                {
                    Material mat = Resources.Load<Material>("Custom " + counter);
                    if (mat)
                    {
                        mats.Add(mat);
                        counter++;
                    }
                    else
                        break;
                }

                Wheels = mats.ToArray();
            }

            DontDestroyOnLoad(gameObject);
        }
        else
            Destroy(gameObject);
    }
}
