/*
 * Shows one random entry of Tips whenever the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingTips : MonoBehaviour {
	
	public string[] Tips;
	void OnEnable () {
		GetComponent<Text>().text = Tips[Random.Range(0, Tips.Length)];
	}
	
}
