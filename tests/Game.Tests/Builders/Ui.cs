using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Shared builders of menu UI: an event system, a screen-overlay canvas with its raycaster, and
/// buttons, sliders and scroll views on it (each with an Image, so a raycast finds it).
/// </summary>
public static class Ui
{
    public static EventSystem Events()
    {
        return new GameObject("EventSystem").AddComponent<EventSystem>();
    }

    public static GameObject Canvas(string name = "Canvas")
    {
        return new GameObject(name, typeof(Canvas), typeof(GraphicRaycaster));
    }

    /// <summary>A child with an Image, at x, y from its parent's centre, 100 by 100.</summary>
    public static GameObject Panel(GameObject parent, string name, float x = 0f, float y = 0f)
    {
        GameObject panel = new GameObject(name);
        panel.AddComponent<Image>();
        panel.transform.SetParent(parent.transform, false);
        panel.transform.localPosition = new Vector3(x, y, 0f);
        return panel;
    }

    /// <summary>A pointer click on the object, as a player's tap.</summary>
    public static void Click(GameObject target)
    {
        ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    /// <summary>A button that counts its clicks in clicks[0] (when given).</summary>
    public static Button Button(GameObject parent, string name, int[] clicks = null, float x = 0f, float y = 0f)
    {
        Button button = Panel(parent, name, x, y).AddComponent<Button>();
        if (clicks != null)
            button.onClick.AddListener(() => clicks[0]++);
        return button;
    }
}
