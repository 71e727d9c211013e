using UnityEngine;

/// <summary>
/// Both Unity callbacks below are empty, so nothing runs per frame.
/// </summary>
public class StaticCombine : MonoBehaviour {
	// Use this for initialization
void Start () {
}
	// Update is called once per frame
	void Update () {
	
	}
}
