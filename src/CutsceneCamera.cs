/*
 * Moves a cutscene camera through the Scenes array in order, each scene lasting Duration seconds,
 * then gives control back to the main camera. Start sums TotalDuration and finds the "Primary
 * Camera"; unless Return is set it hides the views and UI, copies that camera's culling mask and
 * makes this camera current. Each LateUpdate resolves the scene's target by name, tag or car
 * index, poses the camera by scene type using progress = elapsed/Duration, and sets Time.timeScale
 * from the scene's curve. When a scene's time runs out, the pose is stored for beginFromPrevious
 * and the next scene begins; after the last one End broadcasts CutsceneFinished and destroys the
 * object, and OnDestroy restores time scale and views.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CutsceneCamera : MonoBehaviour {

	/// <summary>
	/// new hides the inherited camera member.
	/// </summary>
	public new Camera camera;
	Transform t;

	[System.Serializable]
	public struct Scene {
		public SceneType Type;
		public float Duration;
		public Transform KeyInitial;
		public Transform KeyFinal;
		public float InitialFOV;
		public float FinalFOV;
		public Transform Target;
		public string TargetName;
		public string TargetTag;
		public int CarIndex;
		public Vector3 LocalPosition;
		public Vector3 LocalRotation;
		public AnimationCurve timeScale;
		public bool beginFromPrevious;
	}

	[SerializeField]
	public enum SceneType {
		Pan,
		TrackObject,
		Fixed,
		FlyToMainCam,
		StickToMainCam
	}

	/// <summary>
	/// One default scene: FOV 70, time scale flat at 1, CarIndex -1 so no car is targeted.
	/// </summary>
	public Scene[] Scenes = new Scene[] {new Scene{
			FinalFOV = 70,
			InitialFOV = 70,
			timeScale = new AnimationCurve(new Keyframe[] {new Keyframe(0,1), new Keyframe(1,1)}),
			CarIndex = -1
	}};
	public bool isDone {get; private set;}
	float startTime;
	int index = 0;

	Camera mainCam;
	void Start() {
		startTime = Time.time;
		t = camera.transform;
		TotalDuration = 0;
		for (int i = 0; i < Scenes.Length; i++) {
			TotalDuration += Scenes[i].Duration;
		}

		// A GameObject named "Primary Camera" with a Camera must exist; the fly-to and stick-to
		// scenes follow it.
		mainCam = GameObjectExtension.Find("Primary Camera").GetComponent <Camera>();
		// With Return set, views, UI and the current camera are left as they are here and in
		// OnDestroy.
		if (Return) return;
		ToggleViews.Disable();
		
		PauseMenuHandler.DisableUI();
		camera.cullingMask = mainCam.cullingMask;
		
		if (!camera.GetComponent<CameraManager>()) camera.gameObject.AddComponent<CameraManager>();
		CameraManager.SetCurrent(camera);


	}

	Vector3 previousPosition;
	Quaternion previousRotation;

	void LateUpdate() {
		float totalProgress = Time.time - startTime;
		// Scene is a struct, so view is a copy; a Target found below is not written back to Scenes
		// and is looked up again every frame.
		Scene view = Scenes[index];
		float progress = totalProgress/view.Duration;

		// Lookup order is name, then tag, then car index; when none is found the frame returns
		// before the camera moves or the scene can advance.
		if (!view.Target) {
			if (!string.IsNullOrEmpty(view.TargetName)) {
				GameObject go = GameObject.Find(view.TargetName);
				if (go) view.Target = go.transform;
			else return;
			} else if (!string.IsNullOrEmpty(view.TargetTag)) {
				GameObject go = GameObject.FindWithTag(view.TargetTag);
				if (go) view.Target = go.transform;
			else return;
			} else if (view.CarIndex >= 0) {
				if (RaceInitializer.instance) {
				if (view.CarIndex >= RaceInitializer.instance.cars.Count) return; 
				view.Target = RaceInitializer.instance.cars[view.CarIndex].transform;
				}
				else return;
			}
		}
		
		switch (view.Type) {
			case SceneType.FlyToMainCam: 
				// Scaling by 1.1 lets the fly reach the main camera at about 91% of Duration;
				// SmoothStep clamps and eases the result.
				progress *= 1.1f;
				progress = Mathf.SmoothStep(0,1, progress);
			if (view.beginFromPrevious) {
				t.position = Vector3.Lerp(previousPosition, mainCam.transform.position, progress); 
				t.rotation = Quaternion.Lerp(previousRotation, mainCam.transform.rotation, progress);
			} else {
				t.position = Vector3.Lerp(view.KeyInitial.position, mainCam.transform.position, progress); 
				t.rotation = Quaternion.Lerp(view.KeyInitial.rotation, mainCam.transform.rotation, progress);
			}
			camera.fieldOfView = Mathf.Lerp(view.InitialFOV, (mainCam.fieldOfView), progress); break;
			case SceneType.StickToMainCam:
				t.position = mainCam.transform.position; 
				t.rotation = mainCam.transform.rotation;
				camera.fieldOfView = (mainCam.fieldOfView); break;
			case SceneType.Fixed:
			t.position = view.Target.TransformPoint(view.LocalPosition); 
			// Rotation is the target's Euler angles plus LocalRotation, axis by axis.
			t.eulerAngles = (view.Target.eulerAngles+view.LocalRotation);
			camera.fieldOfView = Mathf.Lerp(view.InitialFOV, view.FinalFOV, progress); break;
			case SceneType.TrackObject:
			if (view.beginFromPrevious) {
				t.position = Vector3.Lerp(previousPosition, view.KeyFinal.position, progress); 
			}
			else {
			t.position = Vector3.Lerp(view.KeyInitial.position, view.KeyFinal.position, progress); 
			}
			// The camera aims at LocalPosition taken in the target's space.
			t.LookAt(view.Target.TransformPoint(view.LocalPosition));
			camera.fieldOfView = Mathf.Lerp(view.InitialFOV, view.FinalFOV, progress); break;
			default:

			if (view.beginFromPrevious) {
			t.position = Vector3.Lerp(previousPosition, view.KeyFinal.position, progress); 
			t.rotation = Quaternion.Lerp(previousRotation, view.KeyFinal.rotation, progress);
			} 
			else {
			t.position = Vector3.Lerp(view.KeyInitial.position, view.KeyFinal.position, progress); 
			t.rotation = Quaternion.Lerp(view.KeyInitial.rotation, view.KeyFinal.rotation, progress);
			}
			camera.fieldOfView = Mathf.Lerp(view.InitialFOV, view.FinalFOV, progress); break;
		}
		if (!PauseMenuHandler.isPaused) {
		// The time scale is left alone while the game is paused.
		Time.timeScale = view.timeScale.Evaluate(progress);
		}
	
		// On a scene change the final pose is saved for a following scene that uses
		// beginFromPrevious.
		if (totalProgress > view.Duration) {
			index ++;
			startTime = Time.time;
			previousPosition = t.position;
			previousRotation = t.rotation;
			if (index >= Scenes.Length) {
				End();
			}
		}
	}

	public float TotalDuration;
	public bool Return;

	public void End() {
		// Reaches components anywhere under the root; objects without the method are fine.
		transform.root.gameObject.BroadcastMessage("CutsceneFinished", SendMessageOptions.DontRequireReceiver);

		ToggleViews.Enable();
		PauseMenuHandler.EnableUI();
		Destroy(gameObject);
	}
	void OnDestroy() {
		// Puts time back to normal speed unless paused.
		if (!PauseMenuHandler.isPaused) Time.timeScale = 1;
		if (Return) return;
		ToggleViews.Enable();

		ToggleViews.ToggleCameras();
		PauseMenuHandler.EnableUI();
	}
}
