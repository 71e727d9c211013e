/*
 * Plays the busted camera sequence. Awake registers the single instance and hides its object. Fail
 * shows the busted canvas, hides the pause menu, minimap and other views, and copies the current
 * camera pose to endChaseCam. It then picks the nearest active cop as the focus. LateUpdate then
 * runs a timed sequence on that cop and ends in a looping orbit of the player. Reset restores the
 * normal cameras and clears the state, so a later Fail can run again.
 */
using UnityEngine;
using System.Collections.Generic;

public class EndChase : MonoBehaviour {
	public Camera endChaseCam;
	public static EndChase instance;
	private bool failed;
	List<Transform> CopsList = new List<Transform>();
	public Transform closestCop;
	private Vector3 center;
	public LayerMask cameraLayerMask;

	private float counter;
	void Awake() {
		instance = this;
		gameObject.SetActive(false);
	}

	public static void Fail() {
		instance.fail();
	}

	public static void Reset() {
		instance.reset();
	}

	protected void reset() {
		CopsList.Clear();
		failed=false;
		endChaseCam.gameObject.SetActive(false);
		CameraManager.SetCurrent(endChaseCam);
		ToggleViews.Enable();
		ToggleViews.ToggleCameras();
		MiniMap.Enabled = true;
		counter=0;
	}

	/// <summary>
	/// The failed flag makes repeated calls within one bust do nothing.
	/// </summary>
	protected void fail() {
		if (failed) {
			return;
		}
		Instantiate(Resources.Load<GameObject>("Busted Canvas"));
		failed=true;
		PauseMenuHandler.pauseMenuHandler.gameObject.SetActive(false);
		MiniMap.Enabled = false;
		gameObject.SetActive(true);
		endChaseCam.transform.eulerAngles = CameraManager.TransformCurrent.eulerAngles;
		endChaseCam.transform.position = CameraManager.TransformCurrent.position;
		ToggleViews.Disable();
		endChaseCam.gameObject.SetActive(true);
		endChaseCam.enabled=true;
		if (ChaseAI.AllCops.Count>0) {
			// Cops are copied into an array first, and only those active in the hierarchy are
			// kept.
			ChaseAI[] AllCars = new ChaseAI[ChaseAI.AllCops.Count];
			for (int i = 0; i < ChaseAI.AllCops.Count ; i++) {
				AllCars[i] = ChaseAI.AllCops[i];
				
			}

			for (int i = 0; i < AllCars.Length; i++) {
				if (AllCars[i].gameObject.activeInHierarchy) {
					CopsList.Add(AllCars[i].transform);
				}
			}
			float dist = (CarPhysics.Player.transform.position - CopsList[0].transform.position).sqrMagnitude;
			closestCop = CopsList[0];
			for (int i = 0; i < CopsList.Count ; i++) {
				var newDist = (CarPhysics.Player.transform.position - CopsList[i].position).sqrMagnitude;
				// With <=, the later of two equally close cops wins.
				if (newDist<=dist) {
					dist = newDist;
					closestCop =CopsList[i];
				}
			}
			center = closestCop.GetComponent<Rigidbody>().centerOfMass;
		}
		ToggleViews.Disable();
		PauseMenuHandler.Enabled=false;
	}

	void LateUpdate () {
		if (!failed) {
			return;
		}
		counter+=Time.deltaTime;
		CameraManager.SetCurrent(endChaseCam);
		endChaseCam.transform.parent=null;
		// For 0-3 s the camera turns toward a point 1 unit above the cop's centre of mass; after
		// 1.5 s it also zooms in at 30 degrees per second until the view is 30 degrees.
		if (counter<3) {
			Vector3 dir = closestCop.TransformPoint(center)+Vector3.up-endChaseCam.transform.position;
			if (dir != Vector3.zero) {
				Quaternion targetDir = Quaternion.LookRotation(dir);
				endChaseCam.transform.rotation = Quaternion.Slerp(endChaseCam.transform.rotation, targetDir, Time.deltaTime*2);
			}
			if (counter>1.5f) {
				if (endChaseCam.fieldOfView > 30) {
					endChaseCam.fieldOfView -= 30*Time.deltaTime;
				} else {
					endChaseCam.fieldOfView=30;
				}
			}
		} else if (counter>=3 && counter<5) {
			endChaseCam.fieldOfView=30;
			endChaseCam.transform.position = closestCop.TransformPoint(center+new Vector3(6,0,0));
			endChaseCam.transform.forward = -closestCop.transform.right;
		} else if (counter>=5 && counter<6) {
			endChaseCam.transform.forward = -closestCop.forward;
			endChaseCam.transform.position = closestCop.position+closestCop.forward*2+Vector3.up*1f;
		} else {
			endChaseCam.fieldOfView=60;
			// Side offset sweeps -8..8 and forward offset -10..6, each over 8 s per direction; the
			// 4 s phase shift keeps them out of step.
			float sideOffset = Mathf.Lerp(-8,8,Mathf.SmoothStep(0,1,Mathf.PingPong(Time.time/8,1f)));
			float forwardOffset = Mathf.Lerp(-10,6,Mathf.SmoothStep(0,1,Mathf.PingPong((Time.time+4)/8f,1f)));
			Vector3 pos = CarPhysics.PlayerTransform.TransformPoint(sideOffset,4,forwardOffset);
			RaycastHit hit;
			Vector3 posStart = CarPhysics.PlayerTransform.TransformPoint(0,3,-2);
			Vector3 posDir = pos-posStart;
			// If scenery lies between the point behind the player and the wanted spot, the camera
			// stops 2 units short of the hit.
			if ( Physics.Raycast(posStart,posDir,out hit,posDir.magnitude+2,cameraLayerMask.value) ) {
				posDir.Normalize();
				pos = posStart+posDir*(hit.distance-2);
			}
			endChaseCam.transform.position = pos;

			endChaseCam.transform.LookAt(CarPhysics.PlayerTransform.TransformPoint(0,1f,-2));
			Vector3 rot = endChaseCam.transform.eulerAngles;
			// Adds a yaw sway of plus or minus 10 degrees, taking 3 s per direction.
			rot.y+=Mathf.SmoothStep(0,1,Mathf.PingPong(Time.time/3,1f))*20-10;
			endChaseCam.transform.eulerAngles = rot;
		}
	}

}
