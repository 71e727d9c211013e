/*
 * Points the sibling ChaseAI at the first registered chase car when it has no target.
 */
using UnityEngine;


[RequireComponent (typeof (ChaseAI))]
public class ChaseTarget : MonoBehaviour {
	ChaseAI cA;

	private void OnEnable() {
		cA = GetComponent <ChaseAI>();
		if (!cA.Target) {
			cA.Target = ChaseManager.ChaseCars[0];
		}
	}
	void Update() {

	}
}
