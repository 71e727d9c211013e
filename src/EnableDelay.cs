using UnityEngine;
using System.Collections;

public class EnableDelay : MonoBehaviour
{
    public GameObject[] Objects;
    public float Delay;

    // Use this for initialization
    IEnumerator Start()
    {
        // The delay uses scaled time, so it stretches while timeScale is below 1.
        yield return new WaitForSeconds(Delay);
        for (int i = 0; i < Objects.Length; i++)
        {
            Objects[i].SetActive(true);
        }
    }
    // Update is called once per frame
    void Update ()
    {
	
	}
}
