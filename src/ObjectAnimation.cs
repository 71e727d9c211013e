/*
 * Replays a recorded list of poses on a target rigidbody, which stays kinematic while playing.
 * Each physics step snaps the target to the next frame. Each rendered frame blends the previous
 * and current frames by how far time has moved past the last physics step. When the list runs out,
 * or the component is destroyed first, the body is released at the final pose with a velocity
 * taken from the last two frames.
 */
using UnityEngine;

public class ObjectAnimation : MonoBehaviour {
    [System.Serializable]
    public struct Frame
    {
        public Vector3 position;
        public Quaternion rotation;
    }


    public Transform Target;
    public System.Collections.Generic.List<Frame> Frames = new System.Collections.Generic.List<Frame>();

    private Rigidbody rb;

    /// <summary>
    /// Starts at 1 because playback also reads the frame before it.
    /// </summary>
    private int currentFrame = 1;

    public bool isDone { get; private set; }
    private void Update()
    {
        if (isDone)
            return;
        if (!rb)
        {
            if (!Target)
                return;

                rb = Target.GetComponent<Rigidbody>();
                rb.isKinematic = true;
        }

        if(currentFrame >= Frames.Count)
        {
            End();
            return;
        }

        var f = Frames[currentFrame];
        var lf = Frames[currentFrame - 1];
        float p = (Time.time - Time.fixedTime);
        p /= Time.fixedDeltaTime;

        Target.position = Vector3.Lerp(lf.position, f.position, p);
        Target.rotation = Quaternion.Lerp(lf.rotation, f.rotation, p);
    }

    void FixedUpdate ()
    {
        if (Frames.Count <= 0 || isDone)
            return;

        Target.position = Frames[currentFrame].position;
        Target.rotation = Frames[currentFrame].rotation;

        currentFrame++;
        if (currentFrame >= Frames.Count)
            End();
	}

    private void OnDestroy()
    {
        if (!isDone)
            End();
    }

    void End()
    {
        isDone = true;
        rb.isKinematic = false;
        currentFrame = Frames.Count-1;
        Target.position = Frames[currentFrame].position;
        Target.rotation = Frames[currentFrame].rotation;
        // For example, a 0.1 m move between the last two frames at a 0.02 s step gives 5 m/s.
        rb.velocity = (Frames[currentFrame].position - Frames[currentFrame - 1].position)/Time.fixedDeltaTime;
        rb.angularVelocity = Vector3.zero;
    }
}
