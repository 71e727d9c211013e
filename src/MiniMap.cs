/*
 * Follows the current camera with a top-down minimap camera that draws at half opacity into the
 * "Minimap Display" image and rises with player speed.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniMap : MonoBehaviour {
	
	public static bool Enabled = true;
	public Camera m_camera;
	public Transform m_Transform;

	Transform target;

    public const float MapHeight = 1005;

    public const float minCameraHeight = 1100;
    public const float maxCameraHeight = 1300;
    
    RawImage I;

	void Start () {
		Enabled = true;
		I = GameObjectExtension.Find("Minimap Display").GetComponent<RawImage>();
		RenderTexture rt = new RenderTexture((int)I.rectTransform.rect.width, (int)I.rectTransform.rect.height, 16);
		m_camera.targetTexture = rt;
		m_camera.nearClipPlane = 50;
		I.texture = rt;
		I.color = new Color(1, 1, 1, 0.5f);
	}

	void LateUpdate () {
		target = CameraManager.TransformCurrent;
		
        // A paused game or Enabled set to false turns the camera off; Enabled is checked last, so
        // it wins.
        if (PauseMenuHandler.isPaused) {
            m_camera.enabled = false;
        }
        else {
            m_camera.enabled = true;
        }
	    
        if (!Enabled) {
            m_camera.enabled = false;
        }

        // Height grows with speed: 175 mph gives 1200, and speeds past 350 stay at 1300. Icons at
        // MapHeight sit 95–295 units below, past the 50-unit near clip.
        m_Transform.position = new Vector3(
            target.position.x,
            Mathf.Lerp(minCameraHeight, maxCameraHeight, (CarPhysics.Player.GetSpeedFloat(CarPhysics.Unit.MilesPerHour) / 350)),
            target.position.z);
        
        m_Transform.eulerAngles = new Vector3(0, target.eulerAngles.y, 0);

        MiniMapIcons.AlignAll(m_Transform, true);
	}
}
