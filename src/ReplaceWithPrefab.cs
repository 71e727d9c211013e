/*
 * Removes this component from its GameObject on its first Start.
 */
using UnityEngine;


public class ReplaceWithPrefab : MonoBehaviour {
    void Start() {
        Destroy(this);
    }
}
