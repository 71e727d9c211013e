/*
 * Moves child to the scene root every time this component is enabled.
 */
using UnityEngine;

public class removeparent : MonoBehaviour
{
    public Transform child;

    private void OnEnable()
    {
        child.parent = null;
    }
}
