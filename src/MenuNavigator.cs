/*
 * Selects the assigned Selectable on enable, then clears the selection and selects it again after
 * the frame ends.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuNavigator : MonoBehaviour
{
	public Selectable button;

	private void OnEnable()
	{
		button.Select();
		StartCoroutine(Set());
	}

	public void SetButton()
	{
		StartCoroutine(Set());
	}

	IEnumerator Set()
	{
		EventSystem.current.SetSelectedGameObject(null);
		yield return new WaitForEndOfFrame();
		button.Select();
	}
}
