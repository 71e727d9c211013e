/*
 * Keeps every enabled billboard in a shared static list, so one UpdateAll call turns them all to
 * face the current camera using that camera's up vector.
 */
using UnityEngine;
using System.Collections.Generic;

public class Billboard : MonoBehaviour
{
    static List<Billboard> All = new List<Billboard>();

    Transform m_transform;

    void Start()
    {
        m_transform = transform;
    }

    void OnEnable()
    {
        All.Add(this);
    }

    void OnDisable()
    {
        All.Remove(this);
    }

    void OnDestroy()
    {
        All.Remove(this);
    }

    public static void UpdateAll()
    {
        for (int i = 0; i < All.Count; i++)
            All[i].update();
    }

    protected void update()
    {
        // m_transform is set in Start, which runs after OnEnable, so a billboard is skipped until
        // its Start has run.
        if (m_transform)
            m_transform.rotation = Quaternion.LookRotation(-CameraManager.TransformCurrent.forward, CameraManager.TransformCurrent.up);
    }
}
