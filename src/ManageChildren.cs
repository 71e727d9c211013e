/*
 * Puts its direct children back at their first-seen local positions and rotations each time it is
 * enabled. The first enable records those poses. It also adds a Sleep component with ModifyGravity
 * to each rigidbody on this object and its active children. Later enables only restore the poses.
 * Children added after the first enable are not tracked.
 */
using UnityEngine;

public class ManageChildren : MonoBehaviour {
    Transform[] children;
    Vector3[] startPosition;
    Vector3[] startRotation;
    bool needInitialization = true;
    void OnEnable()
    {
        if(needInitialization)
        {
            children = new Transform[transform.childCount];
            startPosition = new Vector3[transform.childCount];
            startRotation = new Vector3[transform.childCount];
            for (int i = 0; i < children.Length; i++)
            {
                children[i] = transform.GetChild(i);
                startPosition[i] = children[i].localPosition;//get all starting positions. 
                startRotation[i] = children[i].localEulerAngles;
            }
            Rigidbody[] rbs = GetComponentsInChildren<Rigidbody>();
            for (int i = 0; i < rbs.Length; i++)
            {
                rbs[i].gameObject.AddComponent<Sleep>().ModifyGravity = true;
            }
            needInitialization = false;
        }
        for (int i = 0; i < children.Length; i++)
        {
            children[i].localPosition = startPosition[i];//set all positions now that they are active. 
            children[i].localEulerAngles = startRotation[i];
        }
    }
}
