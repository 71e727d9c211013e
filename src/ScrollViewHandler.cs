/*
 * Keeps the selected Button of a one-axis ScrollRect in view while a controller is in use. Each
 * frame it finds the index of the selected child Button, maps that index onto the normalized
 * scroll position, and eases the view there. Pointer dragging stops this until the selection
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollViewHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	Selectable[] selectables;
	ScrollRect scrollRect;
	float lerp;
	int lastSelected;
	bool isDragging;

	public void OnEnable()
	{
		// Only Button components are collected, once per enable, in hierarchy order.
		selectables = GetComponentsInChildren<Button>();
		scrollRect = GetComponent<ScrollRect>();
	}

	void Update()
	{
		if(!ButtonSelector.ControllerEnabled)
			return;

		if(selectables == null)
			return;

		if(selectables.Length == 0)
			return;

		int found = -1;
		for(int i = 0; i < selectables.Length; i++)
		{
			if(selectables[i].gameObject == EventSystem.current.currentSelectedGameObject)
			{
				found = i;
			}
		}

		if(isDragging)
		{
			// A lerp above 1 plus the current index stops auto-scrolling after the drag until a
			// different button is selected.
			lerp = 2f;
			lastSelected = found;
			return;
		}

		if(found < 0)
			return;

		if(lastSelected != found)
			lerp = 0f;

		lastSelected = found;
		if(lerp > 1f)
			return;

		// The lerp grows by 2 per second, so easing ends within about half a second.
		lerp += Time.unscaledDeltaTime * 2f;

		// With 5 buttons, index 2 gives 0.5. The vertical branch uses 1-value because position 1
		// is the top.
		float value = selectables.Length > 1 ? ((float)found / (selectables.Length - 1)) : 0f;

		if(scrollRect.vertical != scrollRect.horizontal)
		{
			if(scrollRect.vertical)
				scrollRect.verticalNormalizedPosition = Mathf.Lerp(scrollRect.verticalNormalizedPosition, 1-value, lerp);
			else
				scrollRect.horizontalNormalizedPosition = Mathf.Lerp(scrollRect.horizontalNormalizedPosition, value, lerp);
		}
	}

	public void OnBeginDrag(PointerEventData ped)
	{
		isDragging = true;
	}
	public void OnDrag(PointerEventData ped)
	{
		isDragging = true;
	}
	public void OnEndDrag(PointerEventData ped)
	{
		isDragging = false;
	}
}
