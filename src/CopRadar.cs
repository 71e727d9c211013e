/*
 * Shows how close the nearest police car is as a row of up to five heat icons. Each physics step
 * it finds the smallest squared distance from this object to any cop in ChaseAI.AllCops and turns
 * it into a level with GetCopHeat. It then activates that many icons from the start of CopHeatUI
 * and deactivates the rest. When there are no cops, the icons keep their last state.
 */
using UnityEngine;
using UnityEngine.UI;

public class CopRadar : MonoBehaviour
{
    Transform m_transform;
    int heat, lastHeat;
    /// <summary>
    /// Needs at least five entries, because the loops index up to 4.
    /// </summary>
    public GameObject[] CopHeatUI = new GameObject[5];

    void Start()
    {
        m_transform = transform;
    }

    void FixedUpdate()
    {
        {
            if (ChaseAI.AllCops.Count > 0)
            {
                // The cop transforms are copied into a new array every step before the search.
                Transform[] collection = new Transform[ChaseAI.AllCops.Count];
                for(int i = 0;i < ChaseAI.AllCops.Count;i++)
                {
                    collection[i] = ChaseAI.AllCops[i].transform;
                }

                if(collection.Length>0)
                {
                    float distance = (collection[0].position - m_transform.position).sqrMagnitude;
                    if(collection.Length > 1)
                    {
                        for(int i = 1;i < collection.Length;i++)
                        {
                            float myDistance = (collection[i].position - m_transform.position).sqrMagnitude;
                            if(myDistance < distance)
                            {
                                distance = myDistance;
                            }
                        }
                    }
                    // The square root is taken once, on the minimum, because squared distances
                    // pick out the same nearest cop.
                    heat = GetCopHeat(Mathf.Sqrt(distance));
                    if (heat > 0)
                    {
                        for (int i = 0;i < heat;i++)
                        {
                            CopHeatUI[i].SetActive(true);
                        }
                    }
                    if (heat < 5)
                    {
                        for (int i = heat; i < 5; i++)
                        {
                            CopHeatUI[i].SetActive(false);
                        }
                    }
                }
                lastHeat = heat;
            }
        }
    }

    /// <summary>
    /// Maps distance to levels in 40-unit bands: under 40 gives 5, 95 gives 3, and 200 or more
    /// gives 0.
    /// </summary>
    public static int GetCopHeat(float nearestCopDistance)
    {
        if (nearestCopDistance < 40) return 5;
        if (nearestCopDistance < 80) return 4;
        if (nearestCopDistance < 120) return 3;
        if (nearestCopDistance < 160) return 2;
        if (nearestCopDistance < 200) return 1;
        return 0;
    }
}
