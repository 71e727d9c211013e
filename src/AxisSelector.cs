/*
 * Makes a raw input axis act as two buttons: a value above 0.5 clicks Positive, and a value below
 * -0.5 clicks Negative. A click fires only when a GraphicRaycaster hit at the button's position
 * lands first on that button or one of its children, so covered buttons are not clicked. Holding
 * the axis repeats the click: after a click the timer is set to 0.5 and counts down in unscaled
 * time, so a 1.2-second hold clicks at about 0, 0.5 and 1.0 seconds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AxisSelector : MonoBehaviour
{
    public string Axis;
    public Button Positive;
    public Button Negative;
    private RectTransform[] positiveTransforms;
    private RectTransform[] negativeTransforms;
    private float pressPositive;
    private float pressNegative;
    private GraphicRaycaster GR;

    private void Awake()
    {
        GR = GetComponentInParent<GraphicRaycaster>();
        // Element 0 of the returned array is the button's own RectTransform, and its position is
        // used as the raycast point.
        positiveTransforms = Positive.GetComponentsInChildren<RectTransform>();
        negativeTransforms = Negative.GetComponentsInChildren<RectTransform>();
        // Navigation is turned off so the event system's own axis navigation does not also move
        // between these buttons.
        var nav = new Navigation { mode = Navigation.Mode.None };
        Positive.navigation = Negative.navigation = nav;
    }

    // Update is called once per frame
    private void Update()
    {
        var axis = Input.GetAxisRaw(Axis);
        if (axis > .5f)
        {
            // Switching direction clears the other timer, so the first push back the other way
            // clicks at once.
            pressNegative = 0;
            if (pressPositive <= 0)
            {
                var raycastResults = new List<RaycastResult>();
                // The event system argument is left null because only the position is used for the
                // raycast.
                var ped = new PointerEventData(null);
                ped.position = new Vector2(positiveTransforms[0].position.x, positiveTransforms[0].position.y);
                GR.Raycast(ped, raycastResults);

                if (raycastResults.Count == 0)
                {
                    pressPositive = 0;
                    return;
                }

                if (!positiveTransforms.Contains(raycastResults[0].gameObject.transform))
                {
                    pressPositive = 0;
                    return;
                }

                Positive.onClick.Invoke();
                pressPositive = .5f;
            }
            else
            {
                pressPositive -= Time.unscaledDeltaTime;
            }
        }
        else if (axis < -.5f)
        {
            pressPositive = 0;
            if (pressNegative <= 0)
            {
                var raycastResults = new List<RaycastResult>();
                var ped = new PointerEventData(null);
                ped.position = new Vector2(negativeTransforms[0].position.x, negativeTransforms[0].position.y);
                GR.Raycast(ped, raycastResults);

                if (raycastResults.Count == 0)
                {
                    // On a miss, pressNegative stays at or below zero, so the raycast is tried
                    // again on the next frame.
                    pressPositive = 0;
                    return;
                }

                if (!negativeTransforms.Contains(raycastResults[0].gameObject.transform))
                {
                    pressPositive = 0;
                    return;
                }

                Negative.onClick.Invoke();
                pressNegative = .5f;
            }
            else
            {
                pressNegative -= Time.unscaledDeltaTime;
            }
        }
        else
        {
            // Inside the dead zone from -0.5 to 0.5 both timers reset, so the next push clicks
            // immediately.
            pressPositive = pressNegative = 0;
        }
    }
}
