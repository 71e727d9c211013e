/*
 * Makes this RectTransform match the root RectTransform's sizeDelta on start and every frame, also
 * in edit mode.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class ResolutionManager : MonoBehaviour
{
	private RectTransform r;
	private RectTransform p;

	private void Start ()
	{
		r=GetComponent<RectTransform>();
		p = transform.root.GetComponent<RectTransform> ();
		r.sizeDelta = p.sizeDelta;
	}

	// Update is called once per frame
	private void Update ()
	{
		r.sizeDelta = p.sizeDelta;
	}
}
