/*
 * Each frame shows all Warning objects when RestrictorPlate exceeds zero, else hides them.
 */
using UnityEngine;

public class RestrictorWarning : MonoBehaviour
{
    public GameObject[] Warning;

    private void Update()
    {
        bool r = ApplyCustomizations.RestrictorPlate > 0;
        for (int i = 0; i < Warning.Length; i++)
            Warning[i].SetActive(r);
    }
}
