/*
 * Lets a controller button press a UI Button. The key comes from the sprite name of the Selector
 * image, and a press sends enter and down, then on release submit, up and exit. It goes through
 * only if a GraphicRaycaster hit at the button's position lands first on the button or its
 * children. Static ControllerEnabled shows or hides every registered hint image, and current marks
 * the instance whose key went down last, which AnimatedSubmit also reads. After a submit,
 * DisableAllButtons can stop every ButtonSelector and AxisSelector, and OneShot removes this
 * component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonSelector : MonoBehaviour
{
    /// <summary>
    /// Hint images of all enabled instances, filled in OnEnable and emptied in OnDisable, so
    /// ControllerEnabled can toggle them together.
    /// </summary>
    private static List<Image> Selectors = new List<Image>();

    private static bool controllerEnabled=false;
    public static ButtonSelector current;
    public bool OneShot;
    public bool DisableAllButtons;
    public Image Selector;

    private Button button;
    private KeyCode code;
    private RectTransform[] objects;

    private RectTransform m_transform;
    private Canvas rootCanvas;
    private GraphicRaycaster GR;

    public Image[] Additional = new Image[0];

    private static Dictionary<string, int> ey;

    /// <summary>
    /// Cleared by a DisableAllButtons submit or by OneShot, and nothing here sets it back to true,
    /// so the instance stays idle afterwards.
    /// </summary>
    private bool isEnabled = true;

    public static bool ControllerEnabled
    {
        get { return controllerEnabled; }
        set
        {
            // Only a real change touches the images, so setting the same value again does nothing.
            if (controllerEnabled != value)
            {
                controllerEnabled = value;
                for (var i = 0; i < Selectors.Count; i++)
                    Selectors[i].enabled = controllerEnabled;
            }
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (!controllerEnabled)
            return;
        if (!enabled)
            return;
        if (!button.interactable)
            return;
        if (!isEnabled)
            return;
        var up = false;
        var down = false;
        // Every KeyCode value is visited, but only the one equal to code is checked, so up and
        // down refer to the key parsed in OnEnable.
        foreach (KeyCode key in Enum.GetValues(typeof (KeyCode)))
        {
            if (key != code)
                continue;
            if (Input.GetKeyDown(key))
            {
                down = true;
            }
            if (Input.GetKeyUp(key))
            {
                up = true;
            }
        }
        if (up || down)
        {
            var ped = new PointerEventData(null);
            ped.position = new Vector2(m_transform.position.x, m_transform.position.y);
            var raycastResults = new List<RaycastResult>();
            GR.Raycast(ped, raycastResults);
            if (raycastResults.Count == 0)
            {
                return;
            }
            // objects also holds inactive children and the button's own transform, because it was
            // gathered with includeInactive true.
            if (!objects.Contains(raycastResults[0].gameObject.transform))
            {
                return;
            }

            var pointer = new PointerEventData(EventSystem.current);
            if (down)
            {
                current = this;
                ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerEnterHandler);
                ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerDownHandler);
            }
            // If another instance became current after this key went down, the release only sends
            // up and exit, with no submit.
            if (current != this)
            {
                ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerUpHandler);
                ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerExitHandler);
                return;
            }
            if (up)
            {
                ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.submitHandler);
                ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerUpHandler);
                ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerExitHandler);
                // Switching the Button off and on runs its disable and enable handling, which
                // clears its pressed visual state.
                button.enabled = false;
                button.enabled = true;
                if (DisableAllButtons)
                {
                    var buttonSelector = FindObjectsOfType<ButtonSelector>();
                    for (var i = 0; i < buttonSelector.Length; i++)
                    {
                        // Only the private flag is cleared, so those components keep running
                        // Update but return early.
                        if (buttonSelector[i] != null)
                            buttonSelector[i].isEnabled = false;
                    }
                    var axisSelector = FindObjectsOfType<AxisSelector>();
                    for (var i = 0; i < axisSelector.Length; i++)
                    {
                        axisSelector[i].enabled = false;
                    }
                }
                if (OneShot)
                {
                    // Clearing button before Destroy leaves later Update calls in this frame, if
                    // any, with nothing to press.
                    button.interactable = false;
                    isEnabled = false;
                    button = null;
                    enabled = false;
                    Destroy(this);
                }
            }
        }
    }

    /// <summary>
    /// Maps a sprite name to a joystick button. For example, "RB" gives JoystickButton5, and any
    /// unlisted name gives JoystickButton19.
    /// </summary>
    public static KeyCode ParseButton(string name)
    {
        switch (name)
        {
            case "A":
                return KeyCode.JoystickButton0;
            case "B":
                return KeyCode.JoystickButton1;
            case "X":
                return KeyCode.JoystickButton2;
            case "Y":
                return KeyCode.JoystickButton3;
            case "LStick":
                return KeyCode.JoystickButton8;
            case "RStick":
                return KeyCode.JoystickButton9;
            case "LB":
                return KeyCode.JoystickButton4;
            case "RB":
                return KeyCode.JoystickButton5;
            case "Start":
                return KeyCode.JoystickButton10;
        }
        return KeyCode.JoystickButton19;
    }

    private void OnEnable()
    {
        // Each lookup runs only while its field is null, so re-enabling reuses cached references,
        // but code is parsed again each time.
        if (button == null)
            button = GetComponent<Button>();
        var nav = new Navigation {mode = Navigation.Mode.None};
        button.navigation = nav;
        // Without an assigned Selector, a child named "Selector" with an Image must exist, and its
        // sprite name decides the key.
        if (Selector == null)
            Selector = transform.FindInChildren("Selector").GetComponent<Image>();
        if (GR == null)
            GR = GetComponentInParent<GraphicRaycaster>();
        if (objects == null)
            objects = GetComponentsInChildren<RectTransform>(true);
        if (m_transform == null)
            m_transform = GetComponent<RectTransform>();
        if (rootCanvas == null)
            rootCanvas = GetComponentInParent<Canvas>();
        code = ParseButton(Selector.sprite.name);
        // Added on every enable and removed on disable, so the registry holds images of enabled
        // instances only.
        Selectors.Add(Selector);
        for (var i = 0; i < Additional.Length; i++)
        {
            Selectors.Add(Additional[i]);
            Additional[i].enabled = controllerEnabled;
        }
        Selector.enabled = controllerEnabled;
    }

    private void OnDisable()
    {
        Selectors.Remove(Selector);
        for (var i = 0; i < Additional.Length; i++)
        {
            // The Additional images keep the current controller visibility rather than being
            // hidden, and only leave the registry.
            Additional[i].enabled = controllerEnabled;
            Selectors.Remove(Additional[i]);
        }
    }
}
