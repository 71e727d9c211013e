/*
 * Turns a joystick button 0 or Return press on the EventSystem's selected object into a simulated
 * pointer press. Key down sends enter and down and clears the selection; key up sends up, submit
 * and exit. The pressed object is kept in selected so later frames can finish the press, and
 * ButtonSelector.current lets a ButtonSelector press take over and skip the submit.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnimatedSubmit : MonoBehaviour
{
    /// <summary>
    /// Setting this to false pauses all handling, even a press already in progress.
    /// </summary>
    public static bool submitEnabled = true;
    /// <summary>
    /// Set in Start and cleared in OnDestroy, so it holds the most recently started instance.
    /// </summary>
    public static AnimatedSubmit instance;
    private GameObject selected;

    private void Start()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
    }

    // Update is called once per frame
    private void Update()
    {
        if (!submitEnabled)
            return;

        if (EventSystem.current.currentSelectedGameObject == null && selected == null)
        {
            return;
        }

        // Objects in SliderMoveHandler.Sliders are skipped, which leaves their keys to slider
        // handling.
        if (SliderMoveHandler.Sliders.Contains(EventSystem.current.currentSelectedGameObject))
            return;

        var pointer = new PointerEventData(EventSystem.current);
        if (Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.Return))
        {
            ButtonSelector.current = null;
            if (selected != null)
                ExecuteEvents.Execute(selected, pointer, ExecuteEvents.pointerExitHandler);
            selected = EventSystem.current.currentSelectedGameObject;
            // With the selection cleared, only selected tracks the press, and any new selection
            // afterwards counts as moving away.
            EventSystem.current.SetSelectedGameObject(null);
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.pointerDownHandler);
        }

        if (selected == null)
        {
            return;
        }

        // A pressed object that became inactive is released with up and exit but never submitted.
        if (!selected.activeInHierarchy)
        {
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.pointerExitHandler);
            selected = null;
            return;
        }

        if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject != selected)
        {
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.pointerExitHandler);
            selected = null;
        }

        if (Input.GetKeyUp(KeyCode.JoystickButton0) || Input.GetKeyUp(KeyCode.Return))
        {
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.pointerUpHandler);
            // A ButtonSelector became current after this key went down and handles the press, so
            // the submit is skipped.
            if (ButtonSelector.current != null)
                return;
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.submitHandler);
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.pointerExitHandler);
        }
    }
}
