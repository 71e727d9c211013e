/*
 * Removes this component from its object as soon as it starts.
 */
using UnityEngine;

public class BackdropTexturer : MonoBehaviour
{
    void Start()
    {
        Destroy(this); 
    }
}
