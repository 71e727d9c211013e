/*
 * Scrolls a ScrollRect that moves on exactly one axis, using the raw "UpDown" or "LeftRight" input
 * axis. It uses unscaled time, so scrolling still runs while Time.timeScale is zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollAxis : MonoBehaviour
{

	ScrollRect scrollRect;
	public float speed = 0.2f;
	public float AutoSpeed = 0.05f;

	void Start()
	{
		scrollRect = GetComponent<ScrollRect>();
	}
	void OnEnable()
	{
		scrollRect = GetComponent<ScrollRect>();
		// Rects that scroll both ways or neither are left alone.
		if(scrollRect.vertical != scrollRect.horizontal)
		{
			if(scrollRect.vertical)
				scrollRect.verticalNormalizedPosition = 1f;
			else
				scrollRect.horizontalNormalizedPosition = 0f;
		}
	}

	void Update()
	{
		if(scrollRect.vertical != scrollRect.horizontal)
		{
			if(scrollRect.vertical)
			{
				float value = 0;
				float axis = Input.GetAxisRaw("UpDown");
				if(axis > 0f)
					value = Mathf.Lerp(AutoSpeed, speed, axis);
				else
					value = Mathf.Lerp(AutoSpeed, -speed, -axis);

				scrollRect.verticalNormalizedPosition += value * Time.unscaledDeltaTime;
			}
			else
			{
				float value = 0;
				float axis = Input.GetAxisRaw("LeftRight");
				if(axis > 0f)
					value = Mathf.Lerp(AutoSpeed, speed, axis);
				else
					value = Mathf.Lerp(AutoSpeed, -speed, -axis);
				
				// The value is subtracted, so the drift moves the view toward the left end.
				scrollRect.horizontalNormalizedPosition -= value * Time.unscaledDeltaTime;
			}
		}
	}
}
