/*
 * Shows exactly one of the UIObjects at a time, starting with the first.
 */
using UnityEngine;

public class GarageUI : MonoBehaviour {
    public GameObject[] UIObjects;

    void Start() { SetUI(0); }

    public void SetUI(int index) {
        for (int i = 0; i < UIObjects.Length; i++) {
            UIObjects[i].SetActive(false);
        }

        UIObjects[index].SetActive(true);
    }
}
