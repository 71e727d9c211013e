/*
 * Keeps a map marker above a target at MapHeight, matching its yaw, and registers itself in
 * Trackers.
 */
using UnityEngine;
using System.Collections.Generic;

public class MiniMapTracker : MonoBehaviour {

    public static List<MiniMapTracker> Trackers = new List<MiniMapTracker>();

    public Transform target;
    public bool autoTargetPlayer = false;
    private Transform m_Transform;

    void Start() {
        m_Transform = transform;
        Trackers.Add(this);
    }

    void Update() {
        // With autoTargetPlayer, the marker searches by the Player tag each frame until a match
        // exists; without it, a lost target destroys the marker.
        if (autoTargetPlayer) {
            if (!target) {
                GameObject g = GameObject.FindWithTag("Player");
                if (!g) {
                    return;
                }
                target = g.transform;
            }
        }
        else if (!target) {
            Destroy(gameObject);
            return;
        }

        // make invisible when the thing is hidden
        if (!target.gameObject.activeInHierarchy) {
            // Parks the marker at height 5000, away from the map plane, while the target is
            // inactive.
            m_Transform.position = new Vector3(0, 5000, 0);
            return;
        };

        m_Transform.position = new Vector3(target.position.x, MiniMap.MapHeight, target.position.z);
        m_Transform.eulerAngles = new Vector3(0, target.eulerAngles.y, 0);
    }

    void OnDestroy() {
        Trackers.Remove(this);
    }
}
