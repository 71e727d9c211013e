/*
 * On enable, moves the object to local x 10000, keeping y and z.
 */
using UnityEngine;

public class PartsSlideIn : MonoBehaviour
{
    void OnEnable()
    {
        Vector3 pos = transform.localPosition;
        pos.x = 10000;
        transform.localPosition = pos;
    }
}
