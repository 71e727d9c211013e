/*
 * Sets up a UI hierarchy in Awake. It attaches click-sound, slider and scroll handlers to children
 * that lack them, then ties highlight states to ButtonSelector.ControllerEnabled. With a
 * controller, each selectable keeps its original highlight colour or sprite. Without one, the
 * highlight is set to the normal look, so hovering shows no change. Update reapplies this whenever
 * the controller flag flips.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonProperties : MonoBehaviour 
{
	/// <summary>
	/// Parallel arrays: defaultSprite and defaultColor hold the original highlight of the
	/// selectable at the same index.
	/// </summary>
	private Selectable[] selectables;
	private Sprite[] defaultSprite;
	private Color[] defaultColor;
	private bool lastController = true;
	
	void Awake()
	{
        Button[] buttons = GetComponentsInChildren<Button>(true);
        for (int a = 0; a < buttons.Length; a++)
        {
            if (buttons[a].GetComponent<ButtonSounds>())
                continue;

            // Buttons that already carry ButtonSounds keep their own settings; all others get the
            // Medium sound.
            buttons[a].gameObject.AddComponent<ButtonSounds>().buttonType = ButtonSounds.ButtonType.Medium;
        }

        Slider[] sliders = GetComponentsInChildren<Slider>(true);
        for (int a = 0; a < sliders.Length; a++)
        {
            sliders[a].gameObject.AddComponent<SliderMoveHandler>();
        }

        ScrollRect[] scrollRects = GetComponentsInChildren<ScrollRect>(true);
        for (int a = 0; a < scrollRects.Length; a++)
        {
            if (scrollRects[a].GetComponent<ScrollAxis>())
                continue;
            // Scroll rects that have a ScrollAxis are skipped.
            scrollRects[a].gameObject.AddComponent<ScrollViewHandler>();
        }

		selectables = GetComponentsInChildren<Selectable>(true);
        defaultColor = new Color[selectables.Length];
        defaultSprite = new Sprite[selectables.Length];
		lastController = ButtonSelector.ControllerEnabled;
		for (int a = 0; a < selectables.Length; a++)
		{
            // Skips entries destroyed since the array was filled.
            if (!selectables[a])
                continue;
			switch(selectables[a].transition)
			{
				case Selectable.Transition.ColorTint:
					ColorBlock colors = selectables[a].colors;
					defaultColor[a] = colors.highlightedColor;
					if (lastController)
					{
						colors.highlightedColor = defaultColor[a];
					}
					else
					{
						colors.highlightedColor = colors.normalColor;
					}
					selectables[a].colors = colors;
					break;
				case Selectable.Transition.SpriteSwap:
					SpriteState state = selectables[a].spriteState;
					defaultSprite[a] = state.highlightedSprite;
					if (lastController)
					{
						state.highlightedSprite = defaultSprite[a];
					}
					else
					{
						// Sprite swap requires an Image as the target graphic. Its current sprite
						// becomes the highlight, so hovering looks unchanged.
						state.highlightedSprite = ((Image)selectables[a].targetGraphic).sprite;
					}
					selectables[a].spriteState = state;
					break;
				default:
					break;
			}
		}
	}

	void Update ()
	{
		// Acts only when the flag changes, reusing the highlights cached in Awake; transitions
		// other than colour tint and sprite swap are left alone.
		if (lastController != ButtonSelector.ControllerEnabled)
		{
			lastController = ButtonSelector.ControllerEnabled;
			for (int a = 0; a < selectables.Length; a++)
			{
                if (!selectables[a])
                    continue;
				switch(selectables[a].transition)
				{
					case Selectable.Transition.ColorTint:
                        ColorBlock colors = selectables[a].colors;
						if (lastController)
						{
							colors.highlightedColor = defaultColor[a];
						}
						else
						{
							colors.highlightedColor = colors.normalColor;
						}
						selectables[a].colors = colors;
						break;
					case Selectable.Transition.SpriteSwap:
						SpriteState state = selectables[a].spriteState;
						if (lastController)
						{
							state.highlightedSprite = defaultSprite[a];
						}
						else
						{
							state.highlightedSprite = ((Image)selectables[a].targetGraphic).sprite;
						}
						selectables[a].spriteState = state;
						break;
					default:
						break;
				}
			}
		}
		lastController = ButtonSelector.ControllerEnabled;
	}
}
