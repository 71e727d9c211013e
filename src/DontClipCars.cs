/*
 * Pushes the object out of obstacles along four horizontal diagonals. RebuildVectors measures how
 * far the object's own enabled colliders reach from CenterCastPoint along each diagonal. ClipTest
 * casts against layerMask along the same diagonals and moves the transform back by any shortfall.
 * Reaches are measured again when any collider's enabled state differs from lastFrameEnabled.
 */
using UnityEngine;

public class DontClipCars : MonoBehaviour 
{

	//front right
	static Vector3 FR {get {return new Vector3(0.5f, 0, 0.8660254f);}}
	static Vector3 FL {get {return new Vector3(-0.5f, 0, 0.8660254f);}}
	static Vector3 RR {get {return new Vector3(0.5f, 0, -0.8660254f);}}
	static Vector3 RL {get {return new Vector3(-0.5f, 0, -0.8660254f);}}
	/// <summary>
	/// World-unit reach of the object's own colliders along each diagonal; 0 when no collider is
	/// hit.
	/// </summary>
	float RLLength, RRLength, FRLength, FLLength;

	Rigidbody rb;
	Transform m_transform;
	//collider on physics layer
	Collider[] colliders;
	bool[] lastFrameEnabled;
	public LayerMask layerMask;
	/// <summary>
	/// Centre of mass in local x and z at local height 0.5, recomputed in world space on every
	/// read.
	/// </summary>
	public Vector3 CenterCastPoint { get { return m_transform.TransformPoint(rb.centerOfMass.x, 0.5f, rb.centerOfMass.z); } }
    Vector3[] debugPoints = new Vector3[0];
    bool[] lastEnable;
	
	void Start () 
	{
		m_transform = transform;
		rb = GetComponent<Rigidbody>();
		colliders = GetComponentsInChildren<Collider>();
		RebuildVectors();
	}

	void RebuildVectors()
	{
		Debug.Log("Rebuilt Vectors", gameObject);
		lastFrameEnabled = new bool[colliders.Length];
		RLLength = RRLength = FRLength = FLLength = 10;
		RaycastHit hit;
		for(int i = 0; i < colliders.Length; i++)
		{
			lastFrameEnabled[i] = colliders[i].enabled;
			if(!lastFrameEnabled[i]) continue;
			// Each cast starts 10 units out and points back at the centre, so the hit is measured
			// from outside; starting every reach at 10 lets Mathf.Min keep the nearest hit over
			// all colliders.
			Ray r = new Ray(CenterCastPoint + m_transform.TransformDirection(FR*10), m_transform.TransformVector(-FR));
			if(colliders[i].Raycast(r, out hit, 10))
			{
				FRLength = Mathf.Min(hit.distance, FRLength);
			}
			r = new Ray(CenterCastPoint + m_transform.TransformDirection(FL*10), m_transform.TransformVector(-FL));
			if(colliders[i].Raycast(r, out hit, 10))
			{
				FLLength = Mathf.Min(hit.distance, FLLength);
			}
			r = new Ray(CenterCastPoint + m_transform.TransformDirection(RR*10), m_transform.TransformVector(-RR));
			if(colliders[i].Raycast(r, out hit, 10))
			{	
				RRLength = Mathf.Min(hit.distance, RRLength);
			}
			r = new Ray(CenterCastPoint + m_transform.TransformDirection(RL*10), m_transform.TransformVector(-RL));
			if(colliders[i].Raycast(r, out hit, 10))
			{
				RLLength = Mathf.Min(hit.distance, RLLength);
			}
		}
		// A hit at 7.7 gives a reach of 10 - 7.7 = 2.3; a miss leaves 10 - 10 = 0.
		RLLength = 10 - RLLength;
		RRLength = 10 - RRLength;
		FLLength = 10 - FLLength;
		FRLength = 10 - FRLength;
	}
    public void DisableColliders()
    {
        lastEnable = new bool[colliders.Length];
        for (int i = 0; i < colliders.Length; i++)
        {
            lastEnable[i] = colliders[i].enabled;
            colliders[i].enabled = false;
        }
    }
    public void EnableColliders()
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = lastEnable[i];
        }
    }
    public void ClipTest(bool colliderEnableSet)
    {
        if (colliders == null) Start();
        for (int i = 0; i < colliders.Length; i++)
        {
            // A collider toggled since the last measurement changes the shape, so the reaches are
            // rebuilt once and the scan stops.
            if(colliders[i].enabled != lastFrameEnabled[i])
            {
                RebuildVectors();
                break;
            }
        }

        // Own colliders are off during the casts so they cannot be hit; EnableColliders restores
        // the states that DisableColliders saved.
        if (colliderEnableSet) DisableColliders();

        Vector3 FR1 = m_transform.TransformDirection(FR);
        Vector3 FL1 = m_transform.TransformDirection(FL);
        Vector3 RR1 = m_transform.TransformDirection(RR);
        Vector3 RL1 = m_transform.TransformDirection(RL);
        // Pairs (0,1) to (6,7) are the cast lines drawn by OnDrawGizmos; (8,9) marks the last hit
        // with a vertical line, or collapses to a point when nothing is hit.
        debugPoints = new Vector3[10];
        for (int i = 0; i < debugPoints.Length; i+=2)
        {
            debugPoints[i] = CenterCastPoint;
        }
        debugPoints[1] = CenterCastPoint + FR1 * FRLength;
        debugPoints[3] = CenterCastPoint + FL1 * FLLength;
        debugPoints[5] = CenterCastPoint + RR1 * RRLength;
        debugPoints[7] = CenterCastPoint + RL1 * RLLength;
        debugPoints[8] = debugPoints[9] = CenterCastPoint;
        RaycastHit hit;
        if (Physics.Raycast(CenterCastPoint, FR1, out hit, FRLength, layerMask, QueryTriggerInteraction.Ignore))
        {
            // hit.distance is below the reach, so this moves back by the overlap: reach 2.3 and a
            // hit at 1.5 move the object -0.8 along the diagonal. Later casts start from the moved
            // position.
            m_transform.position += (hit.distance - FRLength) * FR1;
            debugPoints[8] = hit.point;
            debugPoints[9] = hit.point + Vector3.up * 10;
        }
        if (Physics.Raycast(CenterCastPoint, FL1, out hit, FLLength, layerMask, QueryTriggerInteraction.Ignore))
        {
            m_transform.position += (hit.distance - FLLength) * FL1;
            debugPoints[8] = hit.point;
            debugPoints[9] = hit.point + Vector3.up * 10;
        }
        if (Physics.Raycast(CenterCastPoint, RR1, out hit, RRLength, layerMask, QueryTriggerInteraction.Ignore))
        {
            m_transform.position += (hit.distance - RRLength) * RR1;
            debugPoints[8] = hit.point;
            debugPoints[9] = hit.point + Vector3.up * 10;
        }
        if (Physics.Raycast(CenterCastPoint, RL1, out hit, RLLength, layerMask, QueryTriggerInteraction.Ignore))
        {
            m_transform.position += (hit.distance - RLLength) * RL1;
            debugPoints[8] = hit.point;
            debugPoints[9] = hit.point + Vector3.up * 10;
        }
        if (colliderEnableSet) EnableColliders();
    }

    void OnDrawGizmos()
    {
        for (int i = 1; i < debugPoints.Length; i+=2)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(debugPoints[i-1], debugPoints[i]);
        }
    }
}
