using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>A gamepad in the menus: SettingsManager finds it, ButtonSelector, AxisSelector and
/// AnimatedSubmit press, ScrollViewHandler and ScrollAxis scroll, SliderMoveHandler slides.</summary>
public class GamepadTests : JobTest
{
    readonly GameObject canvas;

    public GamepadTests()
    {
        // The event system comes first; the submit test reads EventSystem.current for the
        // selection.
        Ui.Events();
        canvas = Ui.Canvas();
    }

    /// <summary>The settings manager polls the joysticks' names every 30 frames.</summary>
    static void Plug(params string[] names)
    {
        StandIn.SetJoystickNames(names);
        // Thirty frames span one whole polling period whatever frame the poll falls on.
        StandIn.Step(30);
    }

    static void Press(KeyCode key)
    {
        StandIn.SetKey(key, true);
        StandIn.Step();
        StandIn.SetKey(key, false);
        // The release frame is run as well, so a press that acts on release also completes.
        StandIn.Step();
    }

    [Fact]
    public void APluggedGamepadShowsTheHintsAndPressesTheTopmostButton()
    {
        new GameObject("Settings").AddComponent<SettingsManager>();
        int[] clicks = { 0 };
        Button back = Ui.Button(canvas, "Back", clicks);
        Image hint = Ui.Panel(back.gameObject, "Selector").GetComponent<Image>();
        hint.sprite = StandIn.AddPlaceholder<Sprite>("B");
        back.gameObject.AddComponent<ButtonSelector>();

        // An empty joystick name counts as no gamepad and keeps the hint hidden; a named one shows
        // it, and no joysticks at all hides it again.
        Plug("");
        Assert.False(hint.enabled);
        Plug("", "Gamepad");
        Assert.True(hint.enabled);
        // Joystick button 0 must not press Back; button 1 must.
        Press(KeyCode.JoystickButton0);
        Assert.Equal(0, clicks[0]);
        Press(KeyCode.JoystickButton1);
        Assert.Equal(1, clicks[0]);
        // A window over the button takes its presses.
        Ui.Panel(canvas, "Window");
        Press(KeyCode.JoystickButton1);
        Assert.Equal(1, clicks[0]);
        Plug();
        Assert.False(hint.enabled);
    }

    [Fact]
    public void AHeldAxisPressesItsSideEveryHalfSecondEvenWhilePaused()
    {
        int[] next = { 0 }, previous = { 0 };
        GameObject row = Ui.Panel(canvas, "Row");
        // Kept inactive until Axis, Positive and Negative are set, so the selector has them when
        // enabled.
        row.SetActive(false);
        AxisSelector axis = row.AddComponent<AxisSelector>();
        axis.Axis = "LeftRight";
        axis.Positive = Ui.Button(row, "Next", next, 100f);
        axis.Negative = Ui.Button(row, "Previous", previous, -100f);
        row.SetActive(true);
        // With the time scale at zero the presses must still come, so the repeat timing cannot
        // rest on scaled time.
        Time.timeScale = 0f;

        // A deflection of 0.4 stays under the press threshold: no presses in a second.
        StandIn.SetAxis("LeftRight", 0.4f);
        StandIn.RunSeconds(1f);
        Assert.Equal(0, next[0] + previous[0]);
        StandIn.SetAxis("LeftRight", 1f);
        // Full deflection for 1.1 s gives three presses: one at once, then one at 0.5 s and one at
        // 1.0 s.
        StandIn.RunSeconds(1.1f);
        Assert.Equal(3, next[0]);
        StandIn.SetAxis("LeftRight", -1f);
        // Flipping the stick presses the other side in the very first frame.
        StandIn.Step();
        Assert.Equal(1, previous[0]);
    }

    [Fact]
    public void SubmitPressesTheButtonTheNavigatorSelected()
    {
        int[] clicks = { 0 };
        Button play = Ui.Button(canvas, "Play", clicks);
        GameObject menu = new GameObject("Menu");
        menu.SetActive(false);
        menu.AddComponent<MenuNavigator>().button = play;
        menu.AddComponent<AnimatedSubmit>();
        menu.SetActive(true);
        // Two frames let the navigator select Play before the submit.
        StandIn.Step(2);

        Assert.Same(play.gameObject, EventSystem.current.currentSelectedGameObject);
        // Holding submit does not click; the click comes on release.
        StandIn.SetKey(KeyCode.JoystickButton0, true);
        StandIn.Step();
        Assert.Equal(0, clicks[0]);
        StandIn.SetKey(KeyCode.JoystickButton0, false);
        StandIn.Step();
        Assert.Equal(1, clicks[0]);
    }

    [Fact]
    public void TheListScrollsToTheSelectionAndTheStickScrollsAndSlides()
    {
        new GameObject("Settings").AddComponent<SettingsManager>();
        Plug("Gamepad");
        GameObject list = Ui.Panel(canvas, "List");
        list.SetActive(false);
        ScrollRect rect = list.AddComponent<ScrollRect>();
        rect.horizontal = false;
        Button[] items = new Button[5];
        for (int i = 0; i < items.Length; i++)
            items[i] = Ui.Button(list, "Item" + i);
        list.AddComponent<ScrollViewHandler>();
        list.SetActive(true);

        // For five items the expected position is 1 - index / 4: the first item scrolls to 1, the
        // fourth to 0.25; 0.6 s lets the scroll settle.
        items[0].Select();
        StandIn.RunSeconds(0.6f);
        Assert.Equal(1f, rect.verticalNormalizedPosition);
        items[3].Select();
        StandIn.RunSeconds(0.6f);
        Assert.Equal(0.25f, rect.verticalNormalizedPosition, 3);

        GameObject credits = Ui.Panel(canvas, "Credits");
        credits.SetActive(false);
        ScrollRect text = credits.AddComponent<ScrollRect>();
        text.horizontal = false;
        credits.AddComponent<ScrollAxis>();
        credits.SetActive(true);
        // A full downward stick for one second scrolls from 1 to 0.8, a fifth of the range.
        StandIn.SetAxis("UpDown", -1f);
        StandIn.RunSeconds(1f);
        Assert.Equal(0.8f, text.verticalNormalizedPosition, 2);

        Slider volume = Ui.Panel(canvas, "Volume").AddComponent<Slider>();
        volume.gameObject.AddComponent<SliderMoveHandler>();
        volume.Select();
        // The slider keeps its default 0 to 1 range from 0; a full right stick for one second
        // moves it to 0.5.
        StandIn.SetAxis("LeftRight", 1f);
        StandIn.RunSeconds(1f);
        Assert.Equal(0.5f, volume.value, 2);
    }
}
