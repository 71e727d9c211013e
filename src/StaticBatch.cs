/*
 * Combines this object's child meshes into static batches once at Start.
 */
using UnityEngine;

public class StaticBatch : MonoBehaviour {

	void Start ()
	{
        StaticBatchingUtility.Combine(gameObject);
	}
}
