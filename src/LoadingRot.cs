using UnityEngine;

/// <summary>
/// Spinner that ignores timeScale, so it keeps turning while the game is paused.
/// </summary>
public class LoadingRot : MonoBehaviour {
	
	public RectTransform m_transform;
	
	// Use this for initialization
	void Start () {
        if (!m_transform) {
        	m_transform = GetComponent<RectTransform>();
        }
	}
	
	// Update is called once per frame
	void Update () {
		// One full turn per second of unscaled time.
		m_transform.eulerAngles = new Vector3(0, 0, Time.unscaledTime * 360);
	}
}
