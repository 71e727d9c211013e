/*
 * Moves the selected Slider continuously from the raw "LeftRight" or "UpDown" axis that matches
 * its direction. previousSliderValue holds the value Update last set, and OnMove puts the slider
 * back to it on a move event. Sliders is a static list of every live slider object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class SliderMoveHandler : MonoBehaviour, 
	IMoveHandler, IEndDragHandler
{
	Slider slider;
	public static float deadZone = 0.3f;
	public static List<GameObject> Sliders = new List<GameObject>();

	float previousSliderValue;

	void Awake()
	{
		slider = GetComponent<Slider>();
		previousSliderValue = slider.value;
		Sliders.Add(gameObject);
	}
	void OnDestroy()
	{
		Sliders.Remove(gameObject);
	}

	void Update()
	{
		// This is recorded before the selection check, so changes made while unselected, such as
		// mouse edits, become the new baseline.
		previousSliderValue = slider.value;
		if(EventSystem.current.currentSelectedGameObject != gameObject)
			return;

		float input = 0f;
		switch(slider.direction)
		{
		case Slider.Direction.LeftToRight: input = Input.GetAxisRaw("LeftRight"); break;
		case Slider.Direction.RightToLeft: input = -Input.GetAxisRaw("LeftRight"); break;
		case Slider.Direction.BottomToTop: input = Input.GetAxisRaw("UpDown"); break;
		case Slider.Direction.TopToBottom: input = -Input.GetAxisRaw("UpDown"); break;
		}

		// The dead zone is rescaled: with 0.3, an input of 0.65 becomes (0.65-0.3)/0.7 = 0.5, and
		// full tilt stays at 1.
		if(input > deadZone)
		{
			input -= deadZone;
			input /= (1f - deadZone);
		}
		else if(input < -deadZone)
		{
			input += deadZone;
			input /= (1f - deadZone);
		}
		else
		{
			input = 0f;
		}

		// At full input the slider crosses its whole range in two seconds of unscaled time.
		slider.value = previousSliderValue + (Time.unscaledDeltaTime * 0.5f * (slider.maxValue - slider.minValue) * input);
		previousSliderValue = slider.value;
	}

	public void OnMove(AxisEventData eventData)
	{
		slider.value = previousSliderValue;
	}
	public void OnEndDrag(PointerEventData eventData)
	{
		previousSliderValue = slider.value;
	}
}
