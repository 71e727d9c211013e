/*
 * Runs the car-upgrade shop list. A row pool built in Start is relabelled and rewired for each
 * part category, and gearboxes and engines go through a family menu first. Selecting a row calls
 * SelectPart, which previews the part: it writes the part's index into the car-prefixed
 * PlayerPrefs keys, re-runs UpgradeSystem.SetParts, reads the stats, then restores the keys.
 * CalculateBars then compares the installed and candidate values. CurrentIndex, partType,
 * gearCount and SelectedEngineType are set by selection and read by Purchase to install, reset or
 * buy. Start must run before any Initialize call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

/// <summary>
/// Keeps no list data of its own. Every list reads its entries from the static Upgrades arrays and
/// writes choices into PlayerPrefs under keys that start with UpgradeSystem.Instance.CarName.
/// </summary>
public class UpgradeInitializer : MonoBehaviour
{

    /// <summary>
    /// Set in Start and cleared in OnDestroy. If two copies start, the later one is held.
    /// </summary>
    public static UpgradeInitializer instance;

    /// <summary>
    /// Prefab for one list row. It must carry a Button, a child Text and a ButtonSounds component,
    /// because Start and ClearButtonListeners fetch each of them.
    /// </summary>
    public GameObject UpgradeButton;

    [Header("UI")]
    public GameObject PartPane;
    /// <summary>
    /// Parent of all rows. Start sizes each row to its width, and HideButtons sets its height to
    /// the visible row count times one row's height.
    /// </summary>
    public RectTransform Viewport;
    /// <summary>
    /// Swapped with MultiLayerBackButton when a gearbox or engine sub-list opens, and Back swaps
    /// them again.
    /// </summary>
    public GameObject BackButton;
    public GameObject MultiLayerBackButton;
    /// <summary>
    /// Normal and highlighted tint of the selected row. In controller mode it is also every other
    /// row's highlight tint, so the moving cursor stays visible.
    /// </summary>
    public Color PushedColor;
    /// <summary>
    /// Title of the current list. Update compares it against the family-menu titles, so the strings
    /// set in InitializeEngine and InitializeGearbox must stay identical to the ones tested there.
    /// </summary>
    public Text PartIdentifier;

    [Header("Part Pane")]
    public Button PartButton;
    /// <summary>
    /// Shows Installed, Install, or a dollar sign followed by the part's cost.
    /// </summary>
    public Text PartText;
    /// <summary>
    /// Row 0's normal colour as the prefab had it, read in Start before any recolouring. Every
    /// unselected row is reset to this colour.
    /// </summary>
    private Color defaultColor;
    /// <summary>
    /// Text child of each row, indexed the same as Buttons. It is filled once in Start, so
    /// relabelling never searches children.
    /// </summary>
    private Text[] ButtonText;

    [Header("Performance Bars")]
    public Image TopSpeed;
    public Image Acceleration;
    public Image Brakes;
    public Image Grip;
    public Image Nitro;
    public Text TopSpeedText;
    public Text AccelerationText;
    public Text BrakeText;
    public Text GripText;
    public Text NitroText;

    /// <summary>
    /// After CalculateBars, each Gain image holds the larger fill of its pair, never the smaller.
    /// When the two values are equal its fill is zero.
    /// </summary>
    public Image TopSpeedGain;
    public Image AccelerationGain;
    public Image BrakeGain;
    public Image GripGain;
    public Image NitroGain;
    /// <summary>
    /// Gain texts first receive a copy of the base text. CalculateBars then overwrites them with
    /// the previewed value and colours them green, red or white.
    /// </summary>
    public Text TopSpeedGainText;
    public Text AccelerationGainText;
    public Text BrakeGainText;
    public Text GripGainText;
    public Text NitroGainText;

    [Header("Brands")]
    public Image Brand;
    public Sprite placeHolder;
    /// <summary>
    /// Matched by an exact, case-sensitive comparison between sprite name and part Name, and the
    /// first match wins.
    /// </summary>
    public Sprite[] Brands;
    public Sprite Stock;

    /// <summary>
    /// Index of the previewed part inside its Upgrades array, or -1 for stock. Purchase acts on
    /// whatever it holds, so a selection must have set it before PartButton is pressed.
    /// </summary>
    int CurrentIndex;
    /// <summary>
    /// Gear count of the open gearbox list, from 4 to 7. Together with CurrentIndex it forms the
    /// GearboxType value and the OwnsGear keys.
    /// </summary>
    int gearCount;
    /// <summary>
    /// Engine family code from 1 to 14, in the order of the InitializeEngine labels (1 is Flat-4,
    /// 14 is Rotary). Every engine switch in this class uses the same mapping.
    /// </summary>
    int SelectedEngineType;
    /// <summary>
    /// Category on screen. It chooses the branch in SelectPart and Purchase, and Back uses it to
    /// pick which family menu to reopen.
    /// </summary>
    PartType partType;

    /// <summary>
    /// Visible row count recorded by the last HideButtons call.
    /// </summary>
    int LastActiveButton;

    /// <summary>
    /// Row pool, built once in Start and reused for every list. Rows beyond the current list are
    /// deactivated rather than destroyed, and index 0 is the top row.
    /// </summary>
    List<Button> Buttons = new List<Button>();

    /// <summary>
    /// When true, SelectPart moves the EventSystem selection onto the chosen row. Update sets it
    /// true again after each synthesized submit.
    /// </summary>
    private bool selectButton = true;
    /// <summary>
    /// SelectPart and Purchase each have one case per value and no default. A new value needs a
    /// case in both, or its rows would preview and buy nothing.
    /// </summary>
    public enum PartType { Clutch, Brakes, Nitro, Engine, Gearbox, Suspension, Tires, Turbo }

    /// <summary>
    /// Gives every row explicit navigation: up goes to the nearest interactable row above, down to
    /// the nearest interactable row below, and null where none exists. For example, with rows 0, 1
    /// and 2 and row 1 disabled, row 0's down target becomes row 2 and row 2's up target becomes
    /// row 0. Only interactable is tested, not whether a row is active. SelectPart and the family
    /// menus re-run it after changing rows.
    /// </summary>
    void SetButtons()
    {
        for (int i = 0; i < Buttons.Count; i++)
        {
            // Turning the component off and back on runs its OnDisable and OnEnable while leaving
            // enabled exactly as it was.
            bool enabled = Buttons[i].enabled;
            Buttons[i].enabled = false;
            Buttons[i].enabled = enabled;
            UnityEngine.UI.Navigation customNav = new UnityEngine.UI.Navigation();
            customNav.mode = UnityEngine.UI.Navigation.Mode.Explicit;
            // Walks upward from the row just above. Setting j to -1 ends the walk at the first
            // hit, and a miss leaves selectOnUp null. Row 0 never enters the loop, so its up
            // target stays null.
            for (int j = i; j > 0; j--)
            {
                if (Buttons[j - 1].interactable)
                {
                    customNav.selectOnUp = Buttons[j - 1];
                    j = -1;
                }
                else customNav.selectOnUp = null;
            }
            // Same walk downward. Setting j to Buttons.Count ends it at the first hit, and the
            // last row never enters the loop.
            for (int j = i; j < Buttons.Count - 1; j++)
            {
                if (Buttons[j + 1].interactable)
                {
                    customNav.selectOnDown = Buttons[j + 1];
                    j = Buttons.Count;
                }
                else customNav.selectOnDown = null;
            }
            // Navigation is a struct, so the finished copy only takes effect once it is assigned
            // back to the row.
            Buttons[i].navigation = customNav;
        }
    }

    /// <summary>
    /// Builds the row pool, the Text cache and the keyboard navigator, then hooks PartButton to
    /// Purchase.
    /// </summary>
    private void Start()
    {
        instance = this;

        PartButton.onClick.AddListener(Purchase);
        // A list of n upgrades with a Stock row uses rows 0 to n, and the engine family menu needs
        // 14 rows. So the Max + 1 rows made here must cover the longest list, or the later Buttons
        // lookups go out of range.
        int Max = Upgrades.GetUINeeded();
        for (int i = 0; i < Max + 1; i++)
        {
            GameObject ui = Instantiate(UpgradeButton, Viewport);
            RectTransform uiRect = ui.GetComponent<RectTransform>();
            // Every row is anchored to the top edge and stretched across, and the anchored y
            // stacks rows downward by one row height each. With a 60-unit row, row 0 is centred at
            // -30, row 1 at -90 and row 2 at -150.
            uiRect.anchorMin = new Vector2(0, 1);
            uiRect.anchorMax = new Vector2(1, 1);
            uiRect.localScale = Vector3.one;
            // Width follows Viewport's sizeDelta.x, while height stays the prefab's.
            uiRect.sizeDelta = new Vector2(Viewport.sizeDelta.x, uiRect.sizeDelta.y);
            uiRect.anchoredPosition = new Vector2(0, -uiRect.sizeDelta.y / 2 - uiRect.sizeDelta.y * i);
            Buttons.Add(uiRect.GetComponent<Button>());
        }
        SetButtons();
        // A MenuNavigator is added to the rows' parent at runtime and pointed at row 0. Back later
        // calls SetButton on it.
        Buttons[0].transform.parent.gameObject.AddComponent<MenuNavigator>().button = Buttons[0];
        defaultColor = Buttons[0].colors.normalColor;

        ButtonText = new Text[Buttons.Count];
        for (int i = 0; i < ButtonText.Length; i++)
        {
            ButtonText[i] = Buttons[i].GetComponentInChildren<Text>();
        }

        PartButton.onClick.AddListener(Purchase);
    }

    bool offNextFrame;

    GameObject CurrentButton;

    /// <summary>
    /// In controller mode, turns a highlight move onto a list row into a click, so the preview
    /// follows the cursor. It fires pointer enter, submit and pointer exit on the selected row, and
    /// the Button's submit handler invokes onClick, which reaches that row's select listener. The
    /// family menus are skipped by title, because a submit there would open a sub-list just by
    /// moving over a row.
    /// </summary>
    private void Update()
    {
        // SelectPart sets this flag when it changes the selection itself. The frame right after is
        // skipped, so that change is not resubmitted; this is a guard in addition to the
        // CurrentButton check.
        if (offNextFrame)
        {
            offNextFrame = false;
            return;
        }
        // Nothing happens without an UpgradeSystem, controller mode, an EventSystem and a selected
        // object.
        if (!UpgradeSystem.Instance) return;
        if (!ButtonSelector.ControllerEnabled) return;
        if (!EventSystem.current) return;
        if (!EventSystem.current.currentSelectedGameObject) return;
        // Selections outside the row pool, such as PartButton or the back buttons, are ignored.
        bool outsideList = true;
        for (int i = 0; i < Buttons.Count; i++)
        {
            if (Buttons[i].gameObject == EventSystem.current.currentSelectedGameObject)
            {
                outsideList = false;
                break;
            }
        }
        if (outsideList) return;
        // A row already previewed by SelectPart is left alone. SelectNone clears CurrentButton, so
        // the same row can fire again after a list change.
        if (EventSystem.current.currentSelectedGameObject == CurrentButton) return;
        if (PartIdentifier.text.Equals("Engine Swaps") || PartIdentifier.text.Equals("Gearboxes")) return;
        // Each log passes the object as its context, so it can be located from the console entry.
        Debug.Log(EventSystem.current.currentSelectedGameObject, EventSystem.current.currentSelectedGameObject);
        Debug.Log(CurrentButton, CurrentButton);
        // One event data object serves all three calls, and the enter and exit events bracket the
        // submit.
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject, pointer, ExecuteEvents.pointerEnterHandler);
        ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject, pointer, ExecuteEvents.submitHandler);
        ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject, pointer, ExecuteEvents.pointerExitHandler);
        selectButton = true;
    }

    /// <summary>
    /// Removes all runtime listeners from every row, so the next list's lambdas do not stack onto
    /// the old ones, and resets row tints through SelectNone. InitializeButtonSounds runs after the
    /// removal, so whatever it sets up on a row is not wiped. Listeners assigned in the Inspector
    /// are not removed by RemoveAllListeners.
    /// </summary>
    void ClearButtonListeners()
    {
        SelectNone();
        for (int i = 0; i < Buttons.Count; i++)
        {
            Buttons[i].onClick.RemoveAllListeners();
            Buttons[i].GetComponent<ButtonSounds>().InitializeButtonSounds();
        }
    }

    /// <summary>
    /// Shows the rows below maxButton, hides the rest, and makes every row interactable again,
    /// which undoes any engine-size disabling from the previous list. Anything that disables rows
    /// must therefore run after this. Viewport height becomes one row height times maxButton (5
    /// rows of 60 give 300), and the ScrollViewHandler's OnEnable is called directly to refresh the
    /// scroll view. Buttons must not be empty, because row 0 supplies the height.
    /// </summary>
    void HideButtons(int maxButton)
    {
        for (int i = 0; i < Buttons.Count; i++)
        {
            Buttons[i].gameObject.SetActive(i < maxButton);
            Buttons[i].interactable = true;
        }
        LastActiveButton = maxButton;
        Viewport.sizeDelta = new Vector2(Viewport.sizeDelta.x, Buttons[0].GetComponent<RectTransform>().sizeDelta.y * maxButton);
        Buttons[0].GetComponentInParent<ScrollViewHandler>().OnEnable();
    }

    /// <summary>
    /// Arguments of the last SelectGearBox call, replayed by SelectPreviousGearbox after a
    /// purchase.
    /// </summary>
    int gearboxPrevPart, gearboxPrevButton, gearboxPrevGears;
    bool gearboxPrevStock;

    /// <summary>
    /// Arguments of the last SelectEngine call, replayed by SelectPreviousEngine after a purchase.
    /// </summary>
    int prevEngineIndex;
    bool prevEngineStock;
    int prevEngineButton;

    /// <summary>
    /// Clears the selection, waits until the end of the frame, then selects button. The EventSystem
    /// therefore sees a fresh selection rather than the same object kept.
    /// </summary>
    IEnumerator SelectButton(GameObject button)
    {
        EventSystem.current.SetSelectedGameObject(null);
        yield return new WaitForEndOfFrame();
        EventSystem.current.SetSelectedGameObject(button);
    }

    /// <summary>
    /// Shows the row at index button as chosen and fills the pane and bars for it. The stock flag
    /// chooses between comparing stock with the installed part and comparing upgrade PartIndex with
    /// it; Name is read only in the upgrade path, for the logo. Each preview saves the installed
    /// key, writes the candidate, runs SetParts, reads the stat, writes the saved key back, and
    /// runs SetParts again. CalculateBars then receives each pair as installed value first,
    /// candidate second.
    /// </summary>
    void SelectPart(int button, string Name, bool stock, int PartIndex)
    {
        // Navigation and the scroll view are refreshed first, because the caller may have just
        // changed which rows are active or interactable.
        SetButtons();
        Buttons[0].GetComponentInParent<ScrollViewHandler>().OnEnable();
        UpgradeSystem system = UpgradeSystem.Instance;
        offNextFrame = true;
        // Remembered so that Update does not resubmit this row while it stays selected.
        CurrentButton = Buttons[button].gameObject;
        // Select and OnSelect give the row its selected visual state. The EventSystem call makes
        // it the current selection that Update checks.
        if (selectButton)
        {
            Buttons[button].Select();
            Buttons[button].OnSelect(null);
            EventSystem.current.SetSelectedGameObject(CurrentButton);
        }
        // ColorBlock is a struct, so each row's block is copied, edited and assigned back. The
        // chosen row uses PushedColor for both states. Other rows use defaultColor, with
        // PushedColor as their highlight only in controller mode.
        for (int i = 0; i < Buttons.Count; i++)
        {
            ColorBlock colorBlock = Buttons[i].colors;
            if (i == button)
            {
                colorBlock.normalColor = PushedColor;
                colorBlock.highlightedColor = PushedColor;
            }
            else
            {
                colorBlock.highlightedColor = ButtonSelector.ControllerEnabled ? PushedColor : defaultColor;
                colorBlock.normalColor = defaultColor;
            }
            Buttons[i].colors = colorBlock;
        }
        // Every saved key starts with the car name, so each car has its own installed indexes and
        // ownership flags. For example, a car named A stores its brakes under ABrakeIndex.
        string prefAddOn = UpgradeSystem.Instance.CarName;
        // Stock path: CurrentIndex becomes -1 and the logo becomes the Stock sprite. A saved index
        // of -1 means stock is already installed, so the button is disabled and only the installed
        // bars are drawn. Otherwise the saved index is swapped for -1 to read the stock stat.
        if (stock)
        {
            CurrentIndex = -1;
            Brand.sprite = Stock;
            switch (partType)
            {
                case PartType.Brakes:
                    if (PlayerPrefs.GetInt(prefAddOn + "BrakeIndex", -1) == -1)
                    {
                        PartText.text = "Installed";
                        PartButton.interactable = false;
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        PartText.text = "Install";
                        PartButton.interactable = true;
                        // before holds the installed index. Despite its name, BrakeBefore captures
                        // the stock brake power read while -1 is written, and it is passed as the
                        // candidate value. The second SetParts leaves UpgradeSystem on the
                        // installed parts; without it the preview's stats would remain applied
                        // without any purchase.
                        int before = PlayerPrefs.GetInt(prefAddOn + "BrakeIndex", -1);
                        PlayerPrefs.SetInt(prefAddOn + "BrakeIndex", -1);
                        system.SetParts();
                        float BrakeBefore = system.BrakePower;
                        PlayerPrefs.SetInt(prefAddOn + "BrakeIndex", before);
                        system.SetParts();
                        // Only the brake pair differs in these arguments, so only the brake bar
                        // shows a gain or loss.
                        CalculateBars(system.Torque, system.Torque, system.BrakePower, BrakeBefore, system.ClutchPower, system.ClutchPower, system.Grip, system.Grip, system.Gears, system.Gears, system.GearMultiplier, system.GearMultiplier, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    break;
                case PartType.Tires:
                    if (PlayerPrefs.GetInt(prefAddOn + "TireIndex", -1) == -1)
                    {
                        PartText.text = "Installed";
                        PartButton.interactable = false;
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        PartText.text = "Install";
                        PartButton.interactable = true;
                        int before = PlayerPrefs.GetInt(prefAddOn + "TireIndex", -1);
                        PlayerPrefs.SetInt(prefAddOn + "TireIndex", -1);
                        system.SetParts();
                        // Tires and suspension both preview through Grip, the only pair that
                        // differs for them.
                        float GripBefore = system.Grip;
                        PlayerPrefs.SetInt(prefAddOn + "TireIndex", before);
                        system.SetParts();
                        CalculateBars(system.Torque, system.Torque, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, GripBefore, system.Gears, system.Gears, system.GearMultiplier, system.GearMultiplier, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    break;
                case PartType.Clutch:
                    if (PlayerPrefs.GetInt(prefAddOn + "ClutchIndex", -1) == -1)
                    {
                        PartText.text = "Installed";
                        PartButton.interactable = false;
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        PartText.text = "Install";
                        PartButton.interactable = true;
                        int before = PlayerPrefs.GetInt(prefAddOn + "ClutchIndex", -1);
                        PlayerPrefs.SetInt(prefAddOn + "ClutchIndex", -1);
                        system.SetParts();
                        float ClutchBefore = system.ClutchPower;
                        PlayerPrefs.SetInt(prefAddOn + "ClutchIndex", before);
                        system.SetParts();
                        // Clutch power only affects the acceleration estimate in CalculateBars.
                        // There it adds twice its value for each gear that shifts below 60.
                        CalculateBars(system.Torque, system.Torque, system.BrakePower, system.BrakePower, system.ClutchPower, ClutchBefore, system.Grip, system.Grip, system.Gears, system.Gears, system.GearMultiplier, system.GearMultiplier, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    break;
                case PartType.Suspension:
                    if (PlayerPrefs.GetInt(prefAddOn + "SuspensionIndex", -1) == -1)
                    {
                        PartText.text = "Installed";
                        PartButton.interactable = false;
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        PartText.text = "Install";
                        PartButton.interactable = true;
                        int before = PlayerPrefs.GetInt(prefAddOn + "SuspensionIndex", -1);
                        PlayerPrefs.SetInt(prefAddOn + "SuspensionIndex", -1);
                        system.SetParts();
                        float GripBefore = system.Grip;
                        PlayerPrefs.SetInt(prefAddOn + "SuspensionIndex", before);
                        system.SetParts();
                        CalculateBars(system.Torque, system.Torque, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, GripBefore, system.Gears, system.Gears, system.GearMultiplier, system.GearMultiplier, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    break;
                case PartType.Gearbox:
                    if (PlayerPrefs.GetInt(prefAddOn + "GearboxIndex", -1) == -1)
                    {
                        PartText.text = "Installed";
                        PartButton.interactable = false;
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        PartText.text = "Install";
                        PartButton.interactable = true;
                        // A gearbox changes torque and gear multiplier as well as the gear set, so
                        // all three are captured for the candidate side. Only the index is set to
                        // -1 here; the GearboxType key is not touched.
                        int before = PlayerPrefs.GetInt(prefAddOn + "GearboxIndex", -1);
                        PlayerPrefs.SetInt(prefAddOn + "GearboxIndex", -1);
                        system.SetParts();
                        CarPhysics.Gear[] gearsBefore = system.Gears;
                        float GearMultiplierBefore = system.GearMultiplier;
                        float TorqueBefore = system.Torque;
                        PlayerPrefs.SetInt(prefAddOn + "GearboxIndex", before);
                        system.SetParts();
                        CalculateBars(system.Torque, TorqueBefore, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, system.Grip, system.Gears, gearsBefore, system.GearMultiplier, GearMultiplierBefore, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    break;
                case PartType.Engine:
                    if (PlayerPrefs.GetInt(prefAddOn + "EngineIndex", -1) == -1)
                    {
                        PartText.text = "Installed";
                        PartButton.interactable = false;
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        PartText.text = "Install";
                        PartButton.interactable = true;
                        // The engine preview captures torque and gear multiplier, and this stock
                        // path leaves the EngineType key untouched.
                        int before = PlayerPrefs.GetInt(prefAddOn + "EngineIndex", -1);
                        PlayerPrefs.SetInt(prefAddOn + "EngineIndex", -1);
                        system.SetParts();
                        float TorqueBefore = system.Torque;
                        float GearMultiplierBefore = system.GearMultiplier;
                        PlayerPrefs.SetInt(prefAddOn + "EngineIndex", before);
                        system.SetParts();
                        CalculateBars(system.Torque, TorqueBefore, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, system.Grip, system.Gears, system.Gears, system.GearMultiplier, GearMultiplierBefore, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    break;
                case PartType.Nitro:
                    if (PlayerPrefs.GetInt(prefAddOn + "NitroIndex", -1) == -1)
                    {
                        PartText.text = "Installed";
                        PartButton.interactable = false;
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        PartText.text = "Install";
                        PartButton.interactable = true;
                        // Nitro stock is not recomputed. The candidate nitro is passed as 0, so an
                        // installed nitro shows as dropping to zero.
                        CalculateBars(system.Torque, system.Torque, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, system.Grip, system.Gears, system.Gears, system.GearMultiplier, system.GearMultiplier, system.Nitro, 0, ApplyCustomizations.GearRatio);
                    }
                    break;
                case PartType.Turbo:
                    if (PlayerPrefs.GetInt(prefAddOn + "TurboIndex", -1) == -1)
                    {
                        PartText.text = "Installed";
                        PartButton.interactable = false;
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        PartText.text = "Install";
                        PartButton.interactable = true;
                        // Like the engine, the turbo previews through torque and gear multiplier.
                        int before = PlayerPrefs.GetInt(prefAddOn + "TurboIndex", -1);
                        PlayerPrefs.SetInt(prefAddOn + "TurboIndex", -1);
                        system.SetParts();
                        float TorqueBefore = system.Torque;
                        float GearMultiplierBefore = system.GearMultiplier;
                        PlayerPrefs.SetInt(prefAddOn + "TurboIndex", before);
                        system.SetParts();
                        CalculateBars(system.Torque, TorqueBefore, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, system.Grip, system.Gears, system.Gears, system.GearMultiplier, GearMultiplierBefore, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    break;
            }
        }
        else
        {
            // Upgrade path: a part matching the saved index is Installed, an owned part offers
            // Install, and any other part shows its cost. Owned and unowned previews run the same
            // key swap and differ only in PartText.
            CurrentIndex = PartIndex;
            switch (partType)
            {
                case PartType.Brakes:
                    if (PlayerPrefs.GetInt(prefAddOn + "BrakeIndex", -1) == CurrentIndex)
                    {
                        PartButton.interactable = false;
                        PartText.text = "Installed";
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        // Ownership is a per-car, per-index flag such as OwnsBrake2 after the
                        // car-name prefix, read with a false default.
                        if (ArrayPrefs.GetBool(prefAddOn + "OwnsBrake" + CurrentIndex, false))
                        {
                            PartButton.interactable = true;
                            PartText.text = "Install";
                            // Here the candidate is CurrentIndex: it is written in place of the
                            // installed index and then the installed index is restored.
                            int before = PlayerPrefs.GetInt(prefAddOn + "BrakeIndex", -1);
                            PlayerPrefs.SetInt(prefAddOn + "BrakeIndex", CurrentIndex);
                            system.SetParts();
                            float BrakeBefore = system.BrakePower;
                            PlayerPrefs.SetInt(prefAddOn + "BrakeIndex", before);
                            system.SetParts();
                            CalculateBars(system.Torque, system.Torque, system.BrakePower, BrakeBefore, system.ClutchPower, system.ClutchPower, system.Grip, system.Grip, system.Gears, system.Gears, system.GearMultiplier, system.GearMultiplier, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                        }
                        else
                        {
                            PartButton.interactable = true;
                            // N0 formats with group separators and no decimals, so 12500 becomes
                            // 12,500 under a culture that groups with commas.
                            PartText.text = "$" + Upgrades.BrakeUpgrades[CurrentIndex].cost.ToString("N0");
                            int before = PlayerPrefs.GetInt(prefAddOn + "BrakeIndex", -1);
                            PlayerPrefs.SetInt(prefAddOn + "BrakeIndex", CurrentIndex);
                            system.SetParts();
                            float BrakeBefore = system.BrakePower;
                            PlayerPrefs.SetInt(prefAddOn + "BrakeIndex", before);
                            system.SetParts();
                            CalculateBars(system.Torque, system.Torque, system.BrakePower, BrakeBefore, system.ClutchPower, system.ClutchPower, system.Grip, system.Grip, system.Gears, system.Gears, system.GearMultiplier, system.GearMultiplier, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                        }
                    }
                    break;
                case PartType.Clutch:
                    // Clutch upgrades follow the brake pattern, using ClutchIndex and OwnsClutch.
                    if (PlayerPrefs.GetInt(prefAddOn + "ClutchIndex", -1) == CurrentIndex)
                    {
                        PartButton.interactable = false;
                        PartText.text = "Installed";
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        if (ArrayPrefs.GetBool(prefAddOn + "OwnsClutch" + CurrentIndex, false))
                        {
                            PartButton.interactable = true;
                            PartText.text = "Install";
                            int before = PlayerPrefs.GetInt(prefAddOn + "ClutchIndex", -1);
                            PlayerPrefs.SetInt(prefAddOn + "ClutchIndex", CurrentIndex);
                            system.SetParts();
                            float ClutchBefore = system.ClutchPower;
                            PlayerPrefs.SetInt(prefAddOn + "ClutchIndex", before);
                            system.SetParts();
                            CalculateBars(system.Torque, system.Torque, system.BrakePower, system.BrakePower, system.ClutchPower, ClutchBefore, system.Grip, system.Grip, system.Gears, system.Gears, system.GearMultiplier, system.GearMultiplier, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                        }
                        else
                        {
                            PartButton.interactable = true;
                            PartText.text = "$" + Upgrades.ClutchUpgrades[CurrentIndex].cost.ToString("N0");
                            int before = PlayerPrefs.GetInt(prefAddOn + "ClutchIndex", -1);
                            PlayerPrefs.SetInt(prefAddOn + "ClutchIndex", CurrentIndex);
                            system.SetParts();
                            float ClutchBefore = system.ClutchPower;
                            PlayerPrefs.SetInt(prefAddOn + "ClutchIndex", before);
                            system.SetParts();
                            CalculateBars(system.Torque, system.Torque, system.BrakePower, system.BrakePower, system.ClutchPower, ClutchBefore, system.Grip, system.Grip, system.Gears, system.Gears, system.GearMultiplier, system.GearMultiplier, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                        }
                    }
                    break;
                case PartType.Tires:
                    // Tire upgrades follow the same pattern with TireIndex and OwnsTire,
                    // previewing through Grip.
                    if (PlayerPrefs.GetInt(prefAddOn + "TireIndex", -1) == CurrentIndex)
                    {
                        PartButton.interactable = false;
                        PartText.text = "Installed";
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        if (ArrayPrefs.GetBool(prefAddOn + "OwnsTire" + CurrentIndex, false))
                        {
                            PartButton.interactable = true;
                            PartText.text = "Install";
                            int before = PlayerPrefs.GetInt(prefAddOn + "TireIndex", -1);
                            PlayerPrefs.SetInt(prefAddOn + "TireIndex", CurrentIndex);
                            system.SetParts();
                            float GripBefore = system.Grip;
                            PlayerPrefs.SetInt(prefAddOn + "TireIndex", before);
                            system.SetParts();
                            CalculateBars(system.Torque, system.Torque, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, GripBefore, system.Gears, system.Gears, system.GearMultiplier, system.GearMultiplier, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                        }
                        else
                        {
                            PartButton.interactable = true;
                            PartText.text = "$" + Upgrades.TireUpgrades[CurrentIndex].cost.ToString("N0");
                            int before = PlayerPrefs.GetInt(prefAddOn + "TireIndex", -1);
                            PlayerPrefs.SetInt(prefAddOn + "TireIndex", CurrentIndex);
                            system.SetParts();
                            float GripBefore = system.Grip;
                            PlayerPrefs.SetInt(prefAddOn + "TireIndex", before);
                            system.SetParts();
                            CalculateBars(system.Torque, system.Torque, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, GripBefore, system.Gears, system.Gears, system.GearMultiplier, system.GearMultiplier, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                        }
                    }
                    break;
                case PartType.Suspension:
                    if (PlayerPrefs.GetInt(prefAddOn + "SuspensionIndex", -1) == CurrentIndex)
                    {
                        PartButton.interactable = false;
                        PartText.text = "Installed";
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        if (ArrayPrefs.GetBool(prefAddOn + "OwnsSuspension" + CurrentIndex, false))
                        {
                            PartButton.interactable = true;
                            PartText.text = "Install";
                            int before = PlayerPrefs.GetInt(prefAddOn + "SuspensionIndex", -1);
                            PlayerPrefs.SetInt(prefAddOn + "SuspensionIndex", CurrentIndex);
                            system.SetParts();
                            float GripBefore = system.Grip;
                            PlayerPrefs.SetInt(prefAddOn + "SuspensionIndex", before);
                            system.SetParts();
                            CalculateBars(system.Torque, system.Torque, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, GripBefore, system.Gears, system.Gears, system.GearMultiplier, system.GearMultiplier, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                        }
                        else
                        {
                            PartButton.interactable = true;
                            PartText.text = "$" + Upgrades.SuspensionUpgrades[CurrentIndex].cost.ToString("N0");
                            int before = PlayerPrefs.GetInt(prefAddOn + "SuspensionIndex", -1);
                            PlayerPrefs.SetInt(prefAddOn + "SuspensionIndex", CurrentIndex);
                            system.SetParts();
                            float GripBefore = system.Grip;
                            PlayerPrefs.SetInt(prefAddOn + "SuspensionIndex", before);
                            system.SetParts();
                            CalculateBars(system.Torque, system.Torque, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, GripBefore, system.Gears, system.Gears, system.GearMultiplier, system.GearMultiplier, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                        }
                    }
                    break;
                case PartType.Gearbox:
                    // A gearbox is identified by two keys: its index within the gear-count array,
                    // and GearboxType, the gear count. It counts as installed only when both match
                    // the previewed index and gearCount. A missing GearboxType reads as 0.
                    int sysGearBoxType = PlayerPrefs.GetInt(prefAddOn + "GearboxType", 0);
                    int currentIndex = PlayerPrefs.GetInt(prefAddOn + "GearboxIndex", -1);
                    if (currentIndex == CurrentIndex && sysGearBoxType == gearCount)
                    {
                        PartButton.interactable = false;
                        PartText.text = "Installed";
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        // The ownership key joins gear count and index, for example OwnsGear5,2
                        // after the car name. So index 2 of the 5-speed and index 2 of the 6-speed
                        // are separate purchases.
                        if (ArrayPrefs.GetBool(prefAddOn + "OwnsGear" + gearCount + "," + CurrentIndex, false))
                        {
                            PartButton.interactable = true;
                            PartText.text = "Install";
                            // Both keys are written for the preview. Both are then restored to the
                            // values read above, including -1 or the 0 default when they were
                            // missing, so the keys exist afterwards.
                            PlayerPrefs.SetInt(prefAddOn + "GearboxIndex", CurrentIndex);
                            PlayerPrefs.SetInt(prefAddOn + "GearboxType", gearCount);
                            system.SetParts();
                            float TorqueBefore = system.Torque;
                            CarPhysics.Gear[] gearsBefore = system.Gears;
                            float GearMultiplierBefore = system.GearMultiplier;
                            PlayerPrefs.SetInt(prefAddOn + "GearboxIndex", currentIndex);
                            PlayerPrefs.SetInt(prefAddOn + "GearboxType", sysGearBoxType);
                            system.SetParts();
                            CalculateBars(system.Torque, TorqueBefore, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, system.Grip, system.Gears, gearsBefore, system.GearMultiplier, GearMultiplierBefore, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                        }
                        else
                        {
                            PartButton.interactable = true;
                            string cost = null;
                            // Only gear counts 4 to 7 have price arrays. Any other count leaves
                            // cost null and the text is a bare dollar sign.
                            switch (gearCount)
                            {
                                case 4:
                                    cost = Upgrades.FourSpeed[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 5:
                                    cost = Upgrades.FiveSpeed[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 6:
                                    cost = Upgrades.SixSpeed[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 7:
                                    cost = Upgrades.SevenSpeed[CurrentIndex].cost.ToString("N0");
                                    break;
                            }
                            PartText.text = "$" + cost;
                            PlayerPrefs.SetInt(prefAddOn + "GearboxIndex", CurrentIndex);
                            PlayerPrefs.SetInt(prefAddOn + "GearboxType", gearCount);
                            system.SetParts();
                            float TorqueBefore = system.Torque;
                            CarPhysics.Gear[] gearsBefore = system.Gears;
                            float GearMultiplierBefore = system.GearMultiplier;
                            PlayerPrefs.SetInt(prefAddOn + "GearboxIndex", currentIndex);
                            PlayerPrefs.SetInt(prefAddOn + "GearboxType", sysGearBoxType);
                            system.SetParts();
                            CalculateBars(system.Torque, TorqueBefore, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, system.Grip, system.Gears, gearsBefore, system.GearMultiplier, GearMultiplierBefore, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                        }
                    }
                    break;
                case PartType.Engine:
                    // An engine is identified by EngineIndex within its family and by EngineType,
                    // the family code, and both must match for Installed. EngineType defaults to
                    // -1 in this check.
                    int currentEngineIndex = PlayerPrefs.GetInt(prefAddOn + "EngineIndex", -1);
                    int currentEngineType = PlayerPrefs.GetInt(prefAddOn + "EngineType", -1);
                    if (currentEngineIndex == CurrentIndex && currentEngineType == SelectedEngineType)
                    {
                        PartButton.interactable = false;
                        PartText.text = "Installed";
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        // The ownership key joins family code and index, for example
                        // OwnsEngine10,0 after the car name.
                        if (ArrayPrefs.GetBool(prefAddOn + "OwnsEngine" + SelectedEngineType + "," + CurrentIndex, false))
                        {
                            PartButton.interactable = true;
                            PartText.text = "Install";
                            PlayerPrefs.SetInt(prefAddOn + "EngineIndex", CurrentIndex);
                            PlayerPrefs.SetInt(prefAddOn + "EngineType", SelectedEngineType);
                            system.SetParts();
                            float TorqueBefore = system.Torque;
                            float GearMultiplierBefore = system.GearMultiplier;
                            PlayerPrefs.SetInt(prefAddOn + "EngineIndex", currentEngineIndex);
                            PlayerPrefs.SetInt(prefAddOn + "EngineType", currentEngineType);
                            system.SetParts();
                            CalculateBars(system.Torque, TorqueBefore, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, system.Grip, system.Gears, system.Gears, system.GearMultiplier, GearMultiplierBefore, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                        }
                        else
                        {
                            PartButton.interactable = true;
                            string cost = null;
                            // Family codes follow the InitializeEngine order. A code outside 1 to
                            // 14 leaves cost null.
                            switch (SelectedEngineType)
                            {
                                case 1:
                                    cost = Upgrades.Flat4[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 2:
                                    cost = Upgrades.Flat6[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 3:
                                    cost = Upgrades.Flat8[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 4:
                                    cost = Upgrades.Flat10[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 5:
                                    cost = Upgrades.Flat12[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 6:
                                    cost = Upgrades.Inline4[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 7:
                                    cost = Upgrades.Inline5[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 8:
                                    cost = Upgrades.Inline6[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 9:
                                    cost = Upgrades.V6[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 10:
                                    cost = Upgrades.V8[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 11:
                                    cost = Upgrades.V10[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 12:
                                    cost = Upgrades.V12[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 13:
                                    cost = Upgrades.V16[CurrentIndex].cost.ToString("N0");
                                    break;
                                case 14:
                                    cost = Upgrades.Rotary[CurrentIndex].cost.ToString("N0");
                                    break;
                            }
                            PartText.text = "$" + cost;
                            PlayerPrefs.SetInt(prefAddOn + "EngineIndex", CurrentIndex);
                            PlayerPrefs.SetInt(prefAddOn + "EngineType", SelectedEngineType);
                            system.SetParts();
                            float TorqueBefore = system.Torque;
                            float GearMultiplierBefore = system.GearMultiplier;
                            PlayerPrefs.SetInt(prefAddOn + "EngineIndex", currentEngineIndex);
                            PlayerPrefs.SetInt(prefAddOn + "EngineType", currentEngineType);
                            system.SetParts();
                            CalculateBars(system.Torque, TorqueBefore, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, system.Grip, system.Gears, system.Gears, system.GearMultiplier, GearMultiplierBefore, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                        }
                    }
                    break;
                case PartType.Nitro:
                    // Nitro upgrades preview through system.Nitro alone, using NitroIndex and
                    // OwnsNitro.
                    if (CurrentIndex == PlayerPrefs.GetInt(prefAddOn + "NitroIndex", -1))
                    {
                        PartText.text = "Installed";
                        PartButton.interactable = false;
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        if (ArrayPrefs.GetBool(prefAddOn + "OwnsNitro" + CurrentIndex, false))
                        {
                            PartText.text = "Install";
                            PartButton.interactable = true;
                            int before = PlayerPrefs.GetInt(prefAddOn + "NitroIndex", -1);
                            PlayerPrefs.SetInt(prefAddOn + "NitroIndex", CurrentIndex);
                            system.SetParts();
                            float NitroBefore = system.Nitro;
                            PlayerPrefs.SetInt(prefAddOn + "NitroIndex", before);
                            system.SetParts();
                            CalculateBars(system.Torque, system.Torque, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, system.Grip, system.Gears, system.Gears, system.GearMultiplier, system.GearMultiplier, system.Nitro, NitroBefore, ApplyCustomizations.GearRatio);
                        }
                        else
                        {
                            PartText.text = "$" + Upgrades.NitroUpgrades[CurrentIndex].cost.ToString("N0");
                            PartButton.interactable = true;
                            int before = PlayerPrefs.GetInt(prefAddOn + "NitroIndex", -1);
                            PlayerPrefs.SetInt(prefAddOn + "NitroIndex", CurrentIndex);
                            system.SetParts();
                            float NitroBefore = system.Nitro;
                            PlayerPrefs.SetInt(prefAddOn + "NitroIndex", before);
                            system.SetParts();
                            CalculateBars(system.Torque, system.Torque, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, system.Grip, system.Gears, system.Gears, system.GearMultiplier, system.GearMultiplier, system.Nitro, NitroBefore, ApplyCustomizations.GearRatio);
                        }
                    }
                    break;
                case PartType.Turbo:
                    if (CurrentIndex == PlayerPrefs.GetInt(prefAddOn + "TurboIndex", -1))
                    {
                        PartText.text = "Installed";
                        PartButton.interactable = false;
                        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
                    }
                    else
                    {
                        if (ArrayPrefs.GetBool(prefAddOn + "OwnsTurbo" + CurrentIndex, false))
                        {
                            PartText.text = "Install";
                            PartButton.interactable = true;
                            int before = PlayerPrefs.GetInt(prefAddOn + "TurboIndex", -1);
                            PlayerPrefs.SetInt(prefAddOn + "TurboIndex", CurrentIndex);
                            system.SetParts();
                            float TorqueBefore = system.Torque;
                            float GearMultiplierBefore = system.GearMultiplier;
                            PlayerPrefs.SetInt(prefAddOn + "TurboIndex", before);
                            system.SetParts();
                            CalculateBars(system.Torque, TorqueBefore, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, system.Grip, system.Gears, system.Gears, system.GearMultiplier, GearMultiplierBefore, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                        }
                        else
                        {
                            PartText.text = "$" + Upgrades.TurboUpgrades[CurrentIndex].cost.ToString("N0");
                            PartButton.interactable = true;
                            int before = PlayerPrefs.GetInt(prefAddOn + "TurboIndex", -1);
                            PlayerPrefs.SetInt(prefAddOn + "TurboIndex", CurrentIndex);
                            system.SetParts();
                            float TorqueBefore = system.Torque;
                            float GearMultiplierBefore = system.GearMultiplier;
                            PlayerPrefs.SetInt(prefAddOn + "TurboIndex", before);
                            system.SetParts();
                            CalculateBars(system.Torque, TorqueBefore, system.BrakePower, system.BrakePower, system.ClutchPower, system.ClutchPower, system.Grip, system.Grip, system.Gears, system.Gears, system.GearMultiplier, GearMultiplierBefore, system.Nitro, system.Nitro, ApplyCustomizations.GearRatio);
                        }
                    }
                    break;
            }
            //SELECT BRAND
            bool changed = false;
            // Brand lookup runs only for upgrades. Stock rows keep the Stock sprite set above,
            // which is why stock callers may pass a null Name.
            for (int i = 0; i < Brands.Length; i++)
            {
                if (Name.Equals(Brands[i].name)) {
                    changed = true;
                    Brand.sprite = Brands[i];
                    break;
                }
            }
            if (!changed) Brand.sprite = placeHolder;
        }
    }

    /// <summary>
    /// Draws the installed values (suffix 0) on the base bars and the candidate values (suffix 1)
    /// on the Gain bars, then colours each stat by comparing the two. Torque passes through
    /// GetPower with the restrictor plate before use, and the drive type comes from the current car
    /// prefab. Image.fillAmount clamps to 0 through 1, so values beyond the ranges below show as
    /// empty or full bars.
    /// </summary>
    public void CalculateBars(float Torque0, float Torque1, float Brake0, float Brake1, float Clutch0, float Clutch1, float Grip0, float Grip1, CarPhysics.Gear[] Gear0, CarPhysics.Gear[] Gear1, float GMultiplier0, float GMultiplier1, float Nitro0, float Nitro1, float GearRatio)
    {
        Torque0 = ApplyCustomizations.GetPower(ApplyCustomizations.RestrictorPlate, Torque0);
        Torque1 = ApplyCustomizations.GetPower(ApplyCustomizations.RestrictorPlate, Torque1);
        CarPhysics.DriveType driveType = CarChooser.instance.CurrentPrefab.GetComponent<CarPhysics>().driveType;

        float acceleratorTorque0 = CarPhysics.CalculateTorqueMultiplier(Torque0, 0, GearRatio, driveType);
        float TopSpeed0 = CarPhysics.CalculateTopSpeed(Torque0, GearRatio, Gear0, GMultiplier0);
        // CalculateTopSpeed's result is shown directly as MPH, and KPH is made by multiplying it
        // by MphToKph for display only.
        bool KMH = PlayerController.DisplayUnits == CarPhysics.Unit.KilometersPerHour;
        if (KMH)
        {
            TopSpeedText.text = Mathf.Round(TopSpeed0 * MathExtension.MphToKph) + " KPH";
        }
        else
        {
            TopSpeedText.text = Mathf.Round(TopSpeed0) + " MPH";
        }
        TopSpeedGainText.text = TopSpeedText.text;
        // The bar spans 90 to 290, so a top speed of 190 fills half.
        TopSpeed.fillAmount = (TopSpeed0 - 90) / 200;

        // Acceleration uses the torque multiplier evaluated with 30 as its second argument,
        // replacing the value computed above.
        acceleratorTorque0 = CarPhysics.CalculateTorqueMultiplier(Torque0, 30, GearRatio, driveType);
        // Time is (1 + 0.04 / grip) × 26.8224 / multiplier, plus twice the clutch value for every
        // gear whose shift speed is below 60. With grip 1.0, multiplier 4, clutch 0.3 and two such
        // gears, that is 1.04 × 26.8224 / 4 ≈ 6.97, plus 1.2, giving 8.17 s. Higher grip or a
        // higher multiplier shortens it, and a grip of 0 gives an infinite time.
        float time0 = (1 + 0.04f / Grip0) * 26.8224f / acceleratorTorque0;
        float addOn0 = Clutch0;
        addOn0 *= 2;
        for (int i = 0; i < Gear0.Length; i++)
        {
            if (CarPhysics.CalculateShiftSpeeds(Gear0[i].upshiftSpeed, GearRatio, GMultiplier0) < 60)
            {
                time0 += addOn0;
            }
        }
        AccelerationText.text = time0.ToString("0.00") + " s";
        AccelerationGainText.text = AccelerationText.text;
        // The bar runs from empty at 11 s to full at 1 s, so 8.17 s fills about 0.28.
        Acceleration.fillAmount = (11 - time0) / 10;

        // Stopping distance is 72.25 − B × Lerp(3.75, 2, B / 100), multiplied by 3.28084 into the
        // feet shown with the ft label. For B = 10 the factor is 3.575, giving 36.5 and then about
        // 119.75, shown as 120 ft. Mathf.Lerp clamps its t, so any B of 100 or more uses a factor
        // of 2. From here the variable holds feet, and the later comparison uses it with smaller
        // as better.
        Brake0 = 72.25f - Brake0 * Mathf.Lerp(3.75f, 2f, Brake0 / 100);
        Brake0 *= 3.28084f;
        if (KMH)
        {
            // ftToM converts back for metric display. Format 00.0 gives at least two whole digits,
            // and 000 pads feet to three digits.
            BrakeText.text = (Brake0 * MathExtension.ftToM).ToString("00.0") + " m";
        }
        else
        {
            BrakeText.text = Mathf.RoundToInt(Brake0).ToString("000") + " ft";
        }
        BrakeGainText.text = BrakeText.text;
        // The bar runs from empty at 150 ft to full at 70 ft, so 119.75 ft fills about 0.38.
        Brakes.fillAmount = (150 - Brake0) / 80;

        GripText.text = Grip0.ToString("0.00") + " g";
        GripGainText.text = GripText.text;
        // The grip bar spans 0.8 g to 1.35 g, so 1.0 g fills about 0.36.
        Grip.fillAmount = (Grip0 - 0.8f) / 0.55f;

        // Nitro is scaled by MsToKPH or MetersPerSecondToMilesPerHour for display. The bar fills
        // linearly up to 15 in the stored unit, so 7.5 fills half.
        if (KMH)
        {
            NitroText.text = (Nitro0 * MathExtension.MsToKPH).ToString("0.0") + " KPH";
        }
        else
        {
            NitroText.text = (MathExtension.MetersPerSecondToMilesPerHour * Nitro0).ToString("0.0") + " MPH";
        }
        Nitro.fillAmount = Nitro0 / 15;

        // The same formulas run again for the candidate values and are written to the Gain texts
        // and images.
        float acceleratorTorque1 = CarPhysics.CalculateTorqueMultiplier(Torque1, 0, GearRatio, driveType);
        float TopSpeed1 = CarPhysics.CalculateTopSpeed(Torque1, GearRatio, Gear1, GMultiplier1);
        if (KMH)
        {
            TopSpeedGainText.text = Mathf.Round(TopSpeed1 * MathExtension.MphToKph) + " KPH";
        }
        else
        {
            TopSpeedGainText.text = Mathf.Round(TopSpeed1) + " MPH";
        }
        TopSpeedGain.fillAmount = (TopSpeed1 - 90) / 200f;

        // acceleratorTorque0 is reused here to hold the candidate's multiplier.
        acceleratorTorque0 = CarPhysics.CalculateTorqueMultiplier(Torque1, 30, GearRatio, driveType);
        float time1 = (1 + 0.04f / Grip1) * 26.8224f / acceleratorTorque0;
        addOn0 = Clutch1;
        addOn0 *= 2;
        for (int i = 0; i < Gear1.Length; i++)
        {
            if (CarPhysics.CalculateShiftSpeeds(Gear1[i].upshiftSpeed, GearRatio, GMultiplier1) < 60)
            {
                time1 += addOn0;
            }
        }
        AccelerationGainText.text = time1.ToString("0.00") + " s";
        AccelerationGain.fillAmount = (11 - time1) / 10;

        Brake1 = 72.25f - Brake1 * Mathf.Lerp(3.75f, 2f, Brake1 / 100);
        Brake1 *= 3.28084f;
        if (KMH)
        {
            BrakeGainText.text = (Brake1 * MathExtension.ftToM).ToString("00.0") + " m";
        }
        else
        {
            BrakeGainText.text = Mathf.RoundToInt(Brake1).ToString("000") + " ft";
        }
        BrakeGain.fillAmount = (150 - Brake1) / 80;

        GripGainText.text = Grip1.ToString("0.00") + " g";
        GripGain.fillAmount = (Grip1 - 0.8f) / 0.55f;

        if (KMH)
        {
            NitroGainText.text = (MathExtension.MsToKPH * Nitro1).ToString("0.0") + " KPH";
        }
        else
        {
            NitroGainText.text = (MathExtension.MetersPerSecondToMilesPerHour * Nitro1).ToString("0.0") + " MPH";
        }
        NitroGain.fillAmount = Nitro1 / 15;

        // Higher grip is better. A gain leaves the base bar blue and makes the Gain bar green. A
        // loss tints the base bar yellow and the Gain bar red, and swaps the two fills so the Gain
        // image still holds the longer one. Equal values zero the Gain fill and make the text
        // white.
        if (Grip0 < Grip1)
        {
            GripGainText.color = Color.green;
            Grip.color = Color.blue;
            GripGain.color = Color.green;
        }
        else if (Grip0 > Grip1)
        {
            GripGainText.color = Color.red;
            Grip.color = Color.yellow;
            GripGain.color = Color.red;
            float temp = GripGain.fillAmount;
            GripGain.fillAmount = Grip.fillAmount;
            Grip.fillAmount = temp;
        }
        else
        {
            GripGainText.color = Color.white;
            Grip.color = Color.blue;
            GripGain.fillAmount = 0;
        }

        // Brakes reverse the test, because a shorter distance is better: Brake0 > Brake1 is the
        // gain.
        if (Brake0 > Brake1)
        {
            BrakeGainText.color = Color.green;
            Brakes.color = Color.blue;
            BrakeGain.color = Color.green;
        }
        else if (Brake0 < Brake1)
        {
            BrakeGainText.color = Color.red;
            Brakes.color = Color.yellow;
            BrakeGain.color = Color.red;
            float temp = BrakeGain.fillAmount;
            BrakeGain.fillAmount = Brakes.fillAmount;
            Brakes.fillAmount = temp;
        }
        else
        {
            BrakeGainText.color = Color.white;
            Brakes.color = Color.blue;
            BrakeGain.fillAmount = 0;
        }

        // Higher nitro is better, using the same colour and swap scheme as grip.
        if (Nitro0 < Nitro1)
        {
            NitroGainText.color = Color.green;
            Nitro.color = Color.blue;
            NitroGain.color = Color.green;
        }
        else if (Nitro0 > Nitro1)
        {
            NitroGainText.color = Color.red;
            Nitro.color = Color.yellow;
            NitroGain.color = Color.red;
            float temp = NitroGain.fillAmount;
            NitroGain.fillAmount = Nitro.fillAmount;
            Nitro.fillAmount = temp;
        }
        else
        {
            NitroGainText.color = Color.white;
            Nitro.color = Color.blue;
            NitroGain.fillAmount = 0;
        }


        // A shorter time is better, so time1 < time0 is the gain.
        if (time1 < time0)
        {
            AccelerationGainText.color = Color.green;
            Acceleration.color = Color.blue;
            AccelerationGain.color = Color.green;
        }
        else if (time1 > time0)
        {
            AccelerationGainText.color = Color.red;
            Acceleration.color = Color.yellow;
            AccelerationGain.color = Color.red;
            float temp = AccelerationGain.fillAmount;
            AccelerationGain.fillAmount = Acceleration.fillAmount;
            Acceleration.fillAmount = temp;
        }
        else
        {
            AccelerationGainText.color = Color.white;
            Acceleration.color = Color.blue;
            AccelerationGain.fillAmount = 0;
        }

        // A higher top speed is the gain.
        if (TopSpeed0 < TopSpeed1)
        {
            TopSpeedGainText.color = Color.green;
            TopSpeed.color = Color.blue;
            TopSpeedGain.color = Color.green;
        }
        else if (TopSpeed0 > TopSpeed1)
        {
            TopSpeedGainText.color = Color.red;
            TopSpeed.color = Color.yellow;
            TopSpeedGain.color = Color.red;
            float temp = TopSpeedGain.fillAmount;
            TopSpeedGain.fillAmount = TopSpeed.fillAmount;
            TopSpeed.fillAmount = temp;
        }
        else
        {
            TopSpeedGainText.color = Color.white;
            TopSpeed.color = Color.blue;
            TopSpeedGain.fillAmount = 0;
        }
    }
    /// <summary>
    /// Draws one set of values with the same formulas and ranges as CalculateBars. It zeroes every
    /// Gain fill, copies each base text into its Gain text, sets the bars to blue and sets the Gain
    /// texts to white. It is used whenever the preview equals what is installed, and for the family
    /// menus.
    /// </summary>
    public void CalculateUnchangedBars(float Torque, float Brake, float Clutch, float grip, CarPhysics.Gear[] Gears, float GMultiplier, float nitro, float GearRatio)
    {
        // The restrictor plate is applied first, as in CalculateBars, so both views show the same
        // torque basis.
        Torque = ApplyCustomizations.GetPower(ApplyCustomizations.RestrictorPlate, Torque);

        TopSpeedGain.fillAmount = 0;
        AccelerationGain.fillAmount = 0;
        BrakeGain.fillAmount = 0;
        NitroGain.fillAmount = 0;
        GripGain.fillAmount = 0;

        CarPhysics.DriveType driveType = CarChooser.instance.CurrentPrefab.GetComponent<CarPhysics>().driveType;


        float acceleratorTorque = CarPhysics.CalculateTorqueMultiplier(Torque, 0, GearRatio, driveType);
        float topSpeed = CarPhysics.CalculateTopSpeed(Torque, GearRatio, Gears, GMultiplier);

        bool KMH = PlayerController.DisplayUnits == CarPhysics.Unit.KilometersPerHour;

        if (KMH)
        {
            TopSpeedText.text = Mathf.Round(topSpeed * MathExtension.MphToKph) + " KPH";
        }
        else
        {
            TopSpeedText.text = Mathf.Round(topSpeed) + " MPH";
        }
        TopSpeedGainText.text = TopSpeedText.text;
        TopSpeed.fillAmount = (topSpeed - 90) / 200;

        acceleratorTorque = CarPhysics.CalculateTorqueMultiplier(Torque, 30, GearRatio, driveType);
        float time = (1 + 0.04f / grip) * 26.8224f / acceleratorTorque;
        float addOn = Clutch;
        addOn *= 2;
        for (int i = 0; i < Gears.Length; i++)
        {
            if (CarPhysics.CalculateShiftSpeeds(Gears[i].upshiftSpeed, GearRatio, GMultiplier) < 60)
            {
                time += addOn;
            }
        }
        AccelerationText.text = time.ToString("0.00") + " s";
        AccelerationGainText.text = AccelerationText.text;
        Acceleration.fillAmount = (11 - time) / 10;

        Brake = 72.25f - Brake * Mathf.Lerp(3.75f, 2f, Brake / 100);
        Brake *= 3.28084f;
        if (KMH)
        {
            BrakeText.text = (Brake * MathExtension.ftToM).ToString("00.0") + " m";
        }
        else
        {
            BrakeText.text = Mathf.RoundToInt(Brake).ToString("000") + " ft";
        }
        BrakeGainText.text = BrakeText.text;
        Brakes.fillAmount = (150 - Brake) / 80;

        GripText.text = grip.ToString("0.00") + " g";
        GripGainText.text = GripText.text;
        Grip.fillAmount = (grip - 0.8f) / 0.55f;

        if (KMH)
        {
            NitroText.text = (MathExtension.MsToKPH * nitro).ToString("0.0") + " KPH";
        }
        else
        {
            NitroText.text = (MathExtension.MetersPerSecondToMilesPerHour * nitro).ToString("0.0") + " MPH";
        }
        NitroGainText.text = NitroText.text;
        Nitro.fillAmount = nitro / 15;

        Nitro.color = Color.blue;
        Acceleration.color = Color.blue;
        Brakes.color = Color.blue;
        TopSpeed.color = Color.blue;
        Grip.color = Color.blue;

        GripGainText.color = Color.white;
        AccelerationGainText.color = Color.white;
        NitroGainText.color = Color.white;
        TopSpeedGainText.color = Color.white;
        BrakeGainText.color = Color.white;
    }

    /// <summary>
    /// Clears CurrentButton, so Update will submit whichever row is selected next, and gives every
    /// row the unselected tint.
    /// </summary>
    void SelectNone()
    {
        CurrentButton = null;
        for (int i = 0; i < Buttons.Count; i++)
        {
            ColorBlock colorBlock = Buttons[i].colors;
            colorBlock.highlightedColor = ButtonSelector.ControllerEnabled ? PushedColor : defaultColor;
            colorBlock.normalColor = defaultColor;
            Buttons[i].colors = colorBlock;
        }
    }

    #region INITIALIZERS
    /// <summary>
    /// Opens the tire list with Stock in row 0 and each TireUpgrades entry in the row after its
    /// index. It then previews whichever tire is saved as installed, so the list opens on it. The
    /// brake, clutch, nitro, suspension and turbo lists follow the same steps.
    /// </summary>
    public void InitializeTires()
    {
        PartIdentifier.text = "Tires";
        // SetParts runs on the current car's UpgradeSystem first, so the bars start from its saved
        // parts.
        CarChooser.instance.CurrentCar.GetComponentInChildren<UpgradeSystem>().SetParts();
        // partType is set before anything selects a row, because SelectPart branches on it.
        partType = PartType.Tires;
        ClearButtonListeners();
        PartPane.SetActive(true);
        // One row per upgrade plus the Stock row.
        HideButtons(Upgrades.TireUpgrades.Length + 1);
        ButtonText[0].text = "Stock";
        Buttons[0].onClick.AddListener(() => { SelectTires(-1); });
        for (int i = 0; i < Upgrades.TireUpgrades.Length; i++)
        {
            // Copy of the loop variable. A C# for-loop variable is shared by every iteration, so
            // capturing i directly would make every listener see the final i, one past the last
            // upgrade.
            int j = i;
            Buttons[i + 1].onClick.AddListener(() => { SelectTires(j); });
            ButtonText[i + 1].text = Upgrades.TireUpgrades[i].Name;
        }
        // Reads -1 when nothing is saved, which selects the Stock row.
        int index = PlayerPrefs.GetInt(UpgradeSystem.Instance.CarName + "TireIndex", -1);
        SelectTires(index);
    }

    /// <summary>
    /// Same steps as the tire list, using BrakeUpgrades and the BrakeIndex key.
    /// </summary>
    public void InitializeBrakes()
    {
        PartIdentifier.text = "Brakes";
        CarChooser.instance.CurrentCar.GetComponentInChildren<UpgradeSystem>().SetParts();
        partType = PartType.Brakes;
        ClearButtonListeners();
        PartPane.SetActive(true);
        HideButtons(Upgrades.BrakeUpgrades.Length + 1);
        ButtonText[0].text = "Stock";
        Buttons[0].onClick.AddListener(() => { SelectBrakes(-1); });
        for (int i = 0; i < Upgrades.BrakeUpgrades.Length; i++)
        {
            int j = i;
            Buttons[i + 1].onClick.AddListener(() => { SelectBrakes(j); });
            ButtonText[i + 1].text = Upgrades.BrakeUpgrades[i].Name;
        }
        int index = PlayerPrefs.GetInt(UpgradeSystem.Instance.CarName + "BrakeIndex", -1);
        SelectBrakes(index);
    }

    /// <summary>
    /// Same steps, using ClutchUpgrades and the ClutchIndex key.
    /// </summary>
    public void InitializeClutch()
    {
        PartIdentifier.text = "Clutch";
        CarChooser.instance.CurrentCar.GetComponentInChildren<UpgradeSystem>().SetParts();
        partType = PartType.Clutch;
        ClearButtonListeners();
        PartPane.SetActive(true);
        HideButtons(Upgrades.ClutchUpgrades.Length + 1);
        ButtonText[0].text = "Stock";
        Buttons[0].onClick.AddListener(() => { SelectClutch(-1); });
        for (int i = 0; i < Upgrades.ClutchUpgrades.Length; i++)
        {
            int j = i;
            Buttons[i + 1].onClick.AddListener(() => { SelectClutch(j); });
            ButtonText[i + 1].text = Upgrades.ClutchUpgrades[i].Name;
        }
        int index = PlayerPrefs.GetInt(UpgradeSystem.Instance.CarName + "ClutchIndex", -1);
        SelectClutch(index);
    }

    /// <summary>
    /// Same steps, using NitroUpgrades and the NitroIndex key.
    /// </summary>
    public void InitializeNitro()
    {
        PartIdentifier.text = "Nitro";
        CarChooser.instance.CurrentCar.GetComponentInChildren<UpgradeSystem>().SetParts();
        partType = PartType.Nitro;
        ClearButtonListeners();
        PartPane.SetActive(true);
        HideButtons(Upgrades.NitroUpgrades.Length + 1);
        ButtonText[0].text = "Stock";
        Buttons[0].onClick.AddListener(() => { SelectNitro(-1); });
        for (int i = 0; i < Upgrades.NitroUpgrades.Length; i++)
        {
            int j = i;
            Buttons[i + 1].onClick.AddListener(() => { SelectNitro(j); });
            ButtonText[i + 1].text = Upgrades.NitroUpgrades[i].Name;
        }
        int index = PlayerPrefs.GetInt(UpgradeSystem.Instance.CarName + "NitroIndex", -1);
        SelectNitro(index);
    }

    /// <summary>
    /// Same steps, using SuspensionUpgrades and the SuspensionIndex key.
    /// </summary>
    public void InitializeSuspension()
    {
        PartIdentifier.text = "Suspension";
        CarChooser.instance.CurrentCar.GetComponentInChildren<UpgradeSystem>().SetParts();
        partType = PartType.Suspension;
        ClearButtonListeners();
        PartPane.SetActive(true);
        HideButtons(Upgrades.SuspensionUpgrades.Length + 1);
        ButtonText[0].text = "Stock";
        Buttons[0].onClick.AddListener(() => { SelectSuspension(-1); });
        for (int i = 0; i < Upgrades.SuspensionUpgrades.Length; i++)
        {
            int j = i;
            Buttons[i + 1].onClick.AddListener(() => { SelectSuspension(j); });
            ButtonText[i + 1].text = Upgrades.SuspensionUpgrades[i].Name;
        }
        int index = PlayerPrefs.GetInt(UpgradeSystem.Instance.CarName + "SuspensionIndex", -1);
        SelectSuspension(index);
    }

    /// <summary>
    /// Same steps, using TurboUpgrades and the TurboIndex key.
    /// </summary>
    public void InitializeTurbo()
    {
        PartIdentifier.text = "Turbochargers";
        CarChooser.instance.CurrentCar.GetComponentInChildren<UpgradeSystem>().SetParts();
        partType = PartType.Turbo;
        ClearButtonListeners();
        PartPane.SetActive(true);
        HideButtons(Upgrades.TurboUpgrades.Length + 1);
        ButtonText[0].text = "Stock";
        Buttons[0].onClick.AddListener(() => { SelectTurbo(-1); });
        for (int i = 0; i < Upgrades.TurboUpgrades.Length; i++)
        {
            int j = i;
            Buttons[i + 1].onClick.AddListener(() => { SelectTurbo(j); });
            ButtonText[i + 1].text = Upgrades.TurboUpgrades[i].Name;
        }
        int index = PlayerPrefs.GetInt(UpgradeSystem.Instance.CarName + "TurboIndex", -1);
        SelectTurbo(index);
    }

    /// <summary>
    /// Maps a list index to its row. A negative index is the Stock row 0; index i is row i + 1 and
    /// passes the upgrade's name for the logo, so turbo 2 is row 3. A non-negative i must be within
    /// TurboUpgrades. The other Select wrappers below do the same for their own arrays.
    /// </summary>
    void SelectTurbo(int i)
    {
        if (i < 0) SelectPart(0, null, true, -1);
        else SelectPart(i + 1, Upgrades.TurboUpgrades[i].Name, false, i);
    }

    void SelectClutch(int i)
    {
        if (i < 0) SelectPart(0, null, true, -1);
        else SelectPart(i + 1, Upgrades.ClutchUpgrades[i].Name, false, i);
    }

    void SelectBrakes(int i)
    {
        if (i < 0) SelectPart(0, null, true, -1);
        else SelectPart(i + 1, Upgrades.BrakeUpgrades[i].Name, false, i);
    }

    void SelectTires(int i)
    {
        if (i < 0) SelectPart(0, null, true, -1);
        else SelectPart(i + 1, Upgrades.TireUpgrades[i].Name, false, i);
    }

    void SelectSuspension(int i)
    {
        if (i < 0) SelectPart(0, null, true, -1);
        else SelectPart(i + 1, Upgrades.SuspensionUpgrades[i].Name, false, i);
    }

    void SelectNitro(int i)
    {
        if (i < 0) SelectPart(0, null, true, -1);
        else SelectPart(i + 1, Upgrades.NitroUpgrades[i].Name, false, i);
    }
    /// <summary>
    /// Gearbox family menu: four rows labelled 4-Speed to 7-Speed, each opening GearBoxOptions with
    /// that count. The pane is hidden and the bars show the installed setup with PartButton
    /// disabled, so nothing can be bought at this level.
    /// </summary>
    public void InitializeGearbox()
    {
        PartIdentifier.text = "Gearboxes";
        CarChooser.instance.CurrentCar.GetComponentInChildren<UpgradeSystem>().SetParts();
        partType = PartType.Gearbox;
        ClearButtonListeners();
        PartPane.SetActive(false);
        //0-3
        HideButtons(4);
        for (int i = 0; i < 4; i++)
        {
            // Row 0 maps to 4 gears and row 3 to 7.
            int j = i + 4;
            Buttons[i].onClick.AddListener(() => { GearBoxOptions(j); });
            ButtonText[i].text = j + "-Speed";
        }
        // Navigation is rebuilt after HideButtons has made every row interactable again.
        SetButtons();
        //Reset
        var system = UpgradeSystem.Instance;
        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
        PartButton.interactable = false;
        PartText.text = "Installed";
    }

    /// <summary>
    /// Opens the list of gearboxes with Gears gears. A Stock row goes in front only when Gears
    /// equals the gear count of the selected car's prefab, and AddOn shifts every upgrade down by
    /// that one row. The saved GearboxIndex and GearboxType decide which entry is previewed first.
    /// With no gearbox saved (index -1), the installed type is taken to be the prefab's gear count.
    /// </summary>
    void GearBoxOptions(int Gears)
    {
        ClearButtonListeners();
        Debug.Log(Gears.ToString());
        MultiLayerBackButton.SetActive(true);
        BackButton.SetActive(false);
        PartPane.SetActive(true);
        int AddOn = 0;
        string prefAddOn = UpgradeSystem.Instance.CarName;
        int currentIndex = PlayerPrefs.GetInt(prefAddOn + "GearboxIndex", -1);
        int sysGearBoxType = PlayerPrefs.GetInt(prefAddOn + "GearboxType", 0);
        if (currentIndex == -1) sysGearBoxType = CarChooser.instance.CorrespondingPrefabs[CarChooser.instance.index].GetComponent<CarPhysics>().Gears.Length;
        Debug.Log(currentIndex + "," + sysGearBoxType);
        // When the count matches stock, the list previews the saved upgrade at row index + 1 if
        // one of this count is installed, and otherwise the Stock row. For example, a 5-gear car
        // with FiveSpeed entry 1 installed opens with row 2 selected.
        if (CarChooser.instance.CorrespondingPrefabs[CarChooser.instance.index].GetComponent<CarPhysics>().Gears.Length == Gears)
        {
            AddOn = 1;
            ButtonText[0].text = "Stock";
            Buttons[0].onClick.AddListener(() => { SelectGearBox(0, 0, Gears, true); });
            if (Gears == sysGearBoxType)
            {
                if (currentIndex == -1)
                    SelectGearBox(0, 0, Gears, true);
                else
                    SelectGearBox(currentIndex, currentIndex + 1, Gears, false);
            }
            else
            {
                // A gearbox of another count is installed, so Stock of this count is previewed and
                // offered for install.
                SelectGearBox(0, 0, Gears, true);
            }
        }
        else if (Gears == sysGearBoxType)
        {
            // For an installed non-stock count there is no Stock row, so the saved index is also
            // its row.
            SelectGearBox(currentIndex, currentIndex, sysGearBoxType, false);
        }
        else
        {
            // Otherwise the first upgrade of this count is previewed.
            SelectGearBox(0, 0, Gears, false);
        }
        // Rows are labelled, wired and sized only after the first preview above, and HideButtons
        // then resets visibility and interactability for this list.
        switch (Gears)
        {
            // The listeners capture j and AddOn. AddOn does not change after this point, so each
            // row calls SelectGearBox with its own part and row.
            case 4:
                for (int i = 0; i < Upgrades.FourSpeed.Length; i++)
                {
                    ButtonText[i + AddOn].text = Upgrades.FourSpeed[i].Name;
                    int j = i;
                    PartIdentifier.text = "4-Speed";
                    Buttons[i + AddOn].onClick.AddListener(() => { SelectGearBox(j, j + AddOn, 4, false); });
                }
                HideButtons(AddOn + Upgrades.FourSpeed.Length);
                break;
            case 5:
                PartIdentifier.text = "5-Speed";
                for (int i = 0; i < Upgrades.FiveSpeed.Length; i++)
                {
                    ButtonText[i + AddOn].text = Upgrades.FiveSpeed[i].Name;
                    int j = i;
                    Buttons[i + AddOn].onClick.AddListener(() => { SelectGearBox(j, j + AddOn, 5, false); });
                }
                HideButtons(AddOn + Upgrades.FiveSpeed.Length);
                break;
            case 6:
                PartIdentifier.text = "6-Speed";
                for (int i = 0; i < Upgrades.SixSpeed.Length; i++)
                {
                    ButtonText[i + AddOn].text = Upgrades.SixSpeed[i].Name;
                    int j = i;
                    Buttons[i + AddOn].onClick.AddListener(() => { SelectGearBox(j, j + AddOn, 6, false); });
                }
                HideButtons(AddOn + Upgrades.SixSpeed.Length);
                break;
            //Default, since it would only call this function at 7+
            default:
                // Any count other than 4 to 6 uses the 7-speed array and title.
                PartIdentifier.text = "7-Speed";
                for (int i = 0; i < Upgrades.SevenSpeed.Length; i++)
                {
                    ButtonText[i + AddOn].text = Upgrades.SevenSpeed[i].Name;
                    int j = i;
                    Buttons[i + AddOn].onClick.AddListener(() => { SelectGearBox(j, j + AddOn, 7, false); });
                }
                HideButtons(AddOn + Upgrades.SevenSpeed.Length);
                break;
        }
    }

    /// <summary>
    /// Sets CurrentIndex (-1 for stock) and gearCount, previews through SelectPart, and records its
    /// arguments for SelectPreviousGearbox. The part name is read from the array even for stock, so
    /// part must be a valid index; stock callers pass 0, which needs a non-empty array. A Gears
    /// value outside 4 to 7 previews nothing but is still recorded.
    /// </summary>
    void SelectGearBox(int part, int button, int Gears, bool stock)
    {
        if (stock) CurrentIndex = -1;
        else CurrentIndex = part;
        gearCount = Gears;
        switch (Gears)
        {
            case 4:
                SelectPart(button, Upgrades.FourSpeed[part].Name, stock, part);
                break;
            case 5:
                SelectPart(button, Upgrades.FiveSpeed[part].Name, stock, part);
                break;
            case 6:
                SelectPart(button, Upgrades.SixSpeed[part].Name, stock, part);
                break;
            case 7:
                SelectPart(button, Upgrades.SevenSpeed[part].Name, stock, part);
                break;
        }
        gearboxPrevPart = part;
        gearboxPrevButton = button;
        gearboxPrevGears = Gears;
        gearboxPrevStock = stock;
    }

    void SelectPreviousGearbox()
    {
        SelectGearBox(gearboxPrevPart, gearboxPrevButton, gearboxPrevGears, gearboxPrevStock);
    }

    /// <summary>
    /// Engine family menu: 14 rows, with row i opening EngineOptions(i + 1). The labels must stay
    /// in the order of family codes 1 to 14 used by EngineOptions, SelectEngine, SelectPart and
    /// Purchase, or a row would open a different family than it shows. As with gearboxes, the pane
    /// is hidden and the bars show the installed setup.
    /// </summary>
    public void InitializeEngine()
    {
        PartIdentifier.text = "Engine Swaps";
        CarChooser.instance.CurrentCar.GetComponentInChildren<UpgradeSystem>().SetParts();
        partType = PartType.Engine;
        ClearButtonListeners();
        PartPane.SetActive(false);
        HideButtons(14);
        for (int i = 0; i < 14; i++)
        {
            int j = i + 1;
            Buttons[i].onClick.AddListener(() => { EngineOptions(j); });
        }
        ButtonText[0].text = "Flat-4";
        ButtonText[1].text = "Flat-6";
        ButtonText[2].text = "Flat-8";
        ButtonText[3].text = "Flat-10";
        ButtonText[4].text = "Flat-12";
        ButtonText[5].text = "Inline-4";
        ButtonText[6].text = "Inline-5";
        ButtonText[7].text = "Inline-6";
        ButtonText[8].text = "V6";
        ButtonText[9].text = "V8";
        ButtonText[10].text = "V10";
        ButtonText[11].text = "V12";
        ButtonText[12].text = "V16";
        ButtonText[13].text = "Rotary";
        SetButtons();
        //Reset
        var system = UpgradeSystem.Instance;
        CalculateUnchangedBars(system.Torque, system.BrakePower, system.ClutchPower, system.Grip, system.Gears, system.GearMultiplier, system.Nitro, ApplyCustomizations.GearRatio);
        PartButton.interactable = false;
        PartText.text = "Installed";
    }

    /// <summary>
    /// Opens the list of engines in family engineType. The car's current engine, from
    /// UpgradeSystem's EngineType and Cylinders, is first mapped to the same code; a V8 gives 10.
    /// Only when the chosen family matches that code does the list get a Stock row. Engines whose
    /// EngineSize is more than 2 above or more than 1 below the car's EngineSize are listed but
    /// disabled; with a size of 3, sizes 2 to 5 are selectable.
    /// </summary>
    void EngineOptions(int engineType)
    {
        BackButton.SetActive(false);
        MultiLayerBackButton.SetActive(true);
        partType = PartType.Engine;
        int index = 0;
        var system = UpgradeSystem.Instance;
        switch (system.EngineType)
        {
            case Upgrades.EngineType.Flat:
                switch (system.Cylinders)
                {
                    case 4: index = 1; break;
                    case 6: index = 2; break;
                    case 8: index = 3; break;
                    case 10: index = 4; break;
                    case 12: index = 5; break;
                }
                break;
            case Upgrades.EngineType.Inline:
                switch (system.Cylinders)
                {
                    case 4: index = 6; break;
                    case 5: index = 7; break;
                    case 6: index = 8; break;
                }
                break;
            case Upgrades.EngineType.V:
                switch (system.Cylinders)
                {
                    case 6: index = 9; break;
                    case 8: index = 10; break;
                    case 10: index = 11; break;
                    case 12: index = 12; break;
                    case 16: index = 13; break;
                }
                break;
            case Upgrades.EngineType.Rotary:
                index = 14;
                break;
        }
        // A combination with no code leaves index 0 and is logged as an error, and closeToOriginal
        // is then false for every family.
        if (index == 0) Debug.LogError("wut");
        ClearButtonListeners();
        PartPane.SetActive(true);
        bool closeToOriginal = index == engineType;
        SelectedEngineType = engineType;
        Upgrades.Engine[] e;
        // The family code also sets the title. An unknown code leaves e null.
        switch (engineType)
        {
            case 1:
                PartIdentifier.text = "Flat-4";
                e = Upgrades.Flat4;
                break;
            case 2:
                PartIdentifier.text = "Flat-6";
                e = Upgrades.Flat6;
                break;
            case 3:
                PartIdentifier.text = "Flat-8";
                e = Upgrades.Flat8;
                break;
            case 4:
                PartIdentifier.text = "Flat-10";
                e = Upgrades.Flat10;
                break;
            case 5:
                PartIdentifier.text = "Flat-12";
                e = Upgrades.Flat12;
                break;
            case 6:
                PartIdentifier.text = "Inline-4";
                e = Upgrades.Inline4;
                break;
            case 7:
                PartIdentifier.text = "Inline-5";
                e = Upgrades.Inline5;
                break;
            case 8:
                PartIdentifier.text = "Inline-6";
                e = Upgrades.Inline6;
                break;
            case 9:
                PartIdentifier.text = "V6";
                e = Upgrades.V6;
                break;
            case 10:
                PartIdentifier.text = "V8";
                e = Upgrades.V8;
                break;
            case 11:
                PartIdentifier.text = "V10";
                e = Upgrades.V10;
                break;
            case 12:
                PartIdentifier.text = "V12";
                e = Upgrades.V12;
                break;
            case 13:
                PartIdentifier.text = "V16";
                e = Upgrades.V16;
                break;
            case 14:
                PartIdentifier.text = "Rotary";
                e = Upgrades.Rotary;
                break;
            default:
                e = null;
                Debug.LogError("Wut");
                break;
        }

        // Saved engine index, -1 when no swap is installed. It is used only for the list that has
        // a Stock row.
        int index1 = PlayerPrefs.GetInt(system.CarName + "EngineIndex", -1);
        if (closeToOriginal)
        {
            // HideButtons runs before the size filter because it re-enables every row. Running
            // them in the reverse order would undo the filter.
            HideButtons(e.Length + 1);
            Buttons[0].onClick.AddListener(() => { SelectEngine(0, true, 0); });
            ButtonText[0].text = "Stock";
            for (int i = 0; i < e.Length; i++)
            {
                ButtonText[i + 1].text = e[i].Name;
                // Disabled rows keep their label but get no listener, so clicking them does
                // nothing, and SetButtons routes navigation past them.
                if (e[i].EngineSize > system.EngineSize + 2 || e[i].EngineSize < system.EngineSize - 1)
                {
                    Buttons[i + 1].interactable = false;
                }
                else
                {
                    int j = i;
                    Buttons[i + 1].onClick.AddListener(() => { SelectEngine(j, false, j + 1); });
                }
            }
            // Opens on Stock when no swap is saved, and otherwise on the saved index at row index
            // + 1. SelectEngine moves to a usable row if that row is disabled.
            if (index1 == -1) SelectEngine(0, true, 0);
            else SelectEngine(index1, false, index1 + 1);
        }
        else
        {
            HideButtons(e.Length);
            for (int i = 0; i < e.Length; i++)
            {
                ButtonText[i].text = e[i].Name;
                if (e[i].EngineSize > system.EngineSize + 2 || e[i].EngineSize < system.EngineSize - 1)
                {
                    Buttons[i].interactable = false;
                }
                else
                {
                    int j = i;
                    Buttons[j].onClick.AddListener(() => { SelectEngine(j, false, j); });
                }
            }
            // Without a Stock row, the list opens on its first entry or the nearest usable one.
            SelectEngine(0, false, 0);
        }
    }

    void SelectPreviousEngine()
    {
        SelectEngine(prevEngineIndex, prevEngineStock, prevEngineButton);
    }

    /// <summary>
    /// Records its arguments for SelectPreviousEngine, then previews. Stock goes straight to
    /// SelectPart's stock path, which resets CurrentIndex to -1. For an upgrade on a hidden or
    /// disabled row, the nearest usable row above is tried first, then the one below, and that
    /// row's listener is invoked instead. For example, requesting row 1 where rows 0 and 1 are
    /// disabled and row 2 is not ends in SelectEngine(2, false, 2).
    /// </summary>
    void SelectEngine(int index, bool stock, int button)
    {
        CurrentIndex = index;
        prevEngineIndex = index;
        prevEngineStock = stock;
        prevEngineButton = button;
        if (stock) SelectPart(0, "Stock", true, 0);
        else
        {
            string name = null;
            // name comes from the family array, so index must be valid for it.
            switch (SelectedEngineType)
            {
                case 1:
                    name = Upgrades.Flat4[index].Name;
                    break;
                case 2:
                    name = Upgrades.Flat6[index].Name;
                    break;
                case 3:
                    name = Upgrades.Flat8[index].Name;
                    break;
                case 4:
                    name = Upgrades.Flat10[index].Name;
                    break;
                case 5:
                    name = Upgrades.Flat12[index].Name;
                    break;
                case 6:
                    name = Upgrades.Inline4[index].Name;
                    break;
                case 7:
                    name = Upgrades.Inline5[index].Name;
                    break;
                case 8:
                    name = Upgrades.Inline6[index].Name;
                    break;
                case 9:
                    name = Upgrades.V6[index].Name;
                    break;
                case 10:
                    name = Upgrades.V8[index].Name;
                    break;
                case 11:
                    name = Upgrades.V10[index].Name;
                    break;
                case 12:
                    name = Upgrades.V12[index].Name;
                    break;
                case 13:
                    name = Upgrades.V16[index].Name;
                    break;
                case 14:
                    name = Upgrades.Rotary[index].Name;
                    break;
                default:
                    name = "rip";
                    Debug.LogError("Rip");
                    break;
            }
            // IsActive is false for a row that HideButtons deactivated, which is the case when
            // button lies past the end of this list.
            if (!Buttons[button].IsActive() || !Buttons[button].interactable)
            {
                int up = button - 1;
                int down = button + 1;
                bool change = false;
                for (int i = up; i > -1; i--)
                {
                    if (Buttons[i].IsActive() && Buttons[i].interactable)
                    {
                        button = i;
                        change = true;
                        break;
                    }
                }
                // The downward search runs only when nothing usable lies above.
                if (!change)
                {
                    for (int i = down; i < Buttons.Count; i++)
                    {
                        if (Buttons[i].IsActive() && Buttons[i].interactable)
                        {
                            button = i;
                            change = true;
                            break;
                        }
                    }
                }
                if (change)
                {
                    // The row's own listener selects the part that belongs to it.
                    Buttons[button].onClick.Invoke();
                    return;
                }
            }
            // Reached when the row is usable or when no usable row exists. In the latter case the
            // pane is hidden while the bars still preview the part.
            PartPane.SetActive(Buttons[button].interactable);
            SelectPart(button, name, stock, index);
        }
    }

    #endregion
    /// <summary>
    /// Returns from a gearbox or engine sub-list to its family menu. Gearbox reopens the gearbox
    /// menu, and any other partType reopens the engine menu. Listeners are cleared before the menu
    /// rewires the rows, and afterwards the MenuNavigator added in Start is told to SetButton.
    /// </summary>
    public void Back()
    {
        ClearButtonListeners();
        MultiLayerBackButton.SetActive(false);
        BackButton.SetActive(true);
        if (partType == PartType.Gearbox) InitializeGearbox();
        else InitializeEngine();
        Buttons[0].GetComponentInParent<MenuNavigator>().SetButton();
    }
    /// <summary>
    /// Clears row listeners and selection tints, while PartButton keeps its Purchase listener.
    /// </summary>
    public void UnInitialize()
    {
        ClearButtonListeners();
    }
    /// <summary>
    /// Acts on the previewed part, named by partType and CurrentIndex plus gearCount or
    /// SelectedEngineType. Each case returns at once if the preview is already installed. Otherwise
    /// it installs an owned part, writes -1 for stock, or tries StatsManager.manager.Purchase with
    /// the price. A successful buy records ownership and installs the part; a failed one shows the
    /// insufficient-funds object. Every case that does not return ends with SetParts and a
    /// reselect, so a failed buy shows the price again.
    /// </summary>
    void Purchase()
    {
        string prefAddOn = UpgradeSystem.Instance.CarName;
        switch (partType)
        {
            case PartType.Brakes:
                if (PlayerPrefs.GetInt(prefAddOn + "BrakeIndex", -1) == CurrentIndex)
                {
                    return;
                }
                // The ownership test runs before the stock test. For stock, the key ends in -1.
                if (ArrayPrefs.GetBool(prefAddOn + "OwnsBrake" + CurrentIndex, false))
                {
                    PlayerPrefs.SetInt(prefAddOn + "BrakeIndex", CurrentIndex);
                }
                else
                {
                    // Stock is free and needs no ownership flag.
                    if (CurrentIndex < 0)
                    {
                        PlayerPrefs.SetInt(prefAddOn + "BrakeIndex", -1);
                    }
                    else
                    {
                        int cost = Upgrades.BrakeUpgrades[CurrentIndex].cost;
                        if (!StatsManager.manager.Purchase(cost))
                        {
                            CannotBuy();
                        }
                        else
                        {
                            // Ownership is written before the installed index, both under the
                            // car-name prefix.
                            ArrayPrefs.SetBool(prefAddOn + "OwnsBrake" + CurrentIndex, true);
                            PlayerPrefs.SetInt(prefAddOn + "BrakeIndex", CurrentIndex);
                        }
                    }
                }
                UpgradeSystem.Instance.SetParts();
                // Reselecting refreshes PartText, which reads Installed after a successful
                // install.
                SelectBrakes(CurrentIndex);
                break;
            case PartType.Clutch:
                if (PlayerPrefs.GetInt(prefAddOn + "ClutchIndex", -1) == CurrentIndex)
                {
                    return;
                }
                if (ArrayPrefs.GetBool(prefAddOn + "OwnsClutch" + CurrentIndex, false))
                {
                    PlayerPrefs.SetInt(prefAddOn + "ClutchIndex", CurrentIndex);
                }
                else
                {
                    if (CurrentIndex < 0)
                    {
                        PlayerPrefs.SetInt(prefAddOn + "ClutchIndex", -1);
                    }
                    else
                    {
                        int cost = Upgrades.ClutchUpgrades[CurrentIndex].cost;
                        if (!StatsManager.manager.Purchase(cost))
                        {
                            CannotBuy();
                        }
                        else
                        {
                            ArrayPrefs.SetBool(prefAddOn + "OwnsClutch" + CurrentIndex, true);
                            PlayerPrefs.SetInt(prefAddOn + "ClutchIndex", CurrentIndex);
                        }
                    }
                }
                UpgradeSystem.Instance.SetParts();
                SelectClutch(CurrentIndex);
                break;
            case PartType.Tires:
                if (PlayerPrefs.GetInt(prefAddOn + "TireIndex", -1) == CurrentIndex)
                {
                    return;
                }
                if (ArrayPrefs.GetBool(prefAddOn + "OwnsTire" + CurrentIndex, false))
                {
                    PlayerPrefs.SetInt(prefAddOn + "TireIndex", CurrentIndex);
                }
                else
                {
                    if (CurrentIndex < 0)
                    {
                        PlayerPrefs.SetInt(prefAddOn + "TireIndex", -1);
                    }
                    else
                    {
                        int cost = Upgrades.TireUpgrades[CurrentIndex].cost;
                        if (!StatsManager.manager.Purchase(cost))
                        {
                            CannotBuy();
                        }
                        else
                        {
                            ArrayPrefs.SetBool(prefAddOn + "OwnsTire" + CurrentIndex, true);
                            PlayerPrefs.SetInt(prefAddOn + "TireIndex", CurrentIndex);
                        }
                    }
                }
                UpgradeSystem.Instance.SetParts();
                SelectTires(CurrentIndex);
                break;
            case PartType.Suspension:
                if (PlayerPrefs.GetInt(prefAddOn + "SuspensionIndex", -1) == CurrentIndex)
                {
                    return;
                }
                if (ArrayPrefs.GetBool(prefAddOn + "OwnsSuspension" + CurrentIndex, false))
                {
                    PlayerPrefs.SetInt(prefAddOn + "SuspensionIndex", CurrentIndex);
                }
                else
                {
                    if (CurrentIndex < 0)
                    {
                        PlayerPrefs.SetInt(prefAddOn + "SuspensionIndex", -1);
                    }
                    else
                    {
                        int cost = Upgrades.SuspensionUpgrades[CurrentIndex].cost;
                        if (!StatsManager.manager.Purchase(cost))
                        {
                            CannotBuy();
                        }
                        else
                        {
                            ArrayPrefs.SetBool(prefAddOn + "OwnsSuspension" + CurrentIndex, true);
                            PlayerPrefs.SetInt(prefAddOn + "SuspensionIndex", CurrentIndex);
                        }
                    }
                }
                UpgradeSystem.Instance.SetParts();
                SelectSuspension(CurrentIndex);
                break;
            case PartType.Gearbox:
                // Here sysGearBoxType holds the saved GearboxIndex and GearboxType holds the saved
                // gear count, default 0. The part counts as installed only when both match.
                int sysGearBoxType = PlayerPrefs.GetInt(prefAddOn + "GearboxIndex", -1);
                int GearboxType = PlayerPrefs.GetInt(prefAddOn + "GearboxType", 0);
                if (CurrentIndex == sysGearBoxType && GearboxType == gearCount)
                {
                    return;
                }
                if (ArrayPrefs.GetBool(prefAddOn + "OwnsGear" + gearCount + "," + CurrentIndex, false))
                {
                    PlayerPrefs.SetInt(prefAddOn + "GearboxIndex", CurrentIndex);
                    PlayerPrefs.SetInt(prefAddOn + "GearboxType", gearCount);
                }
                else
                {
                    if (CurrentIndex < 0)
                    {
                        // Stock writes only the index, and GearboxType keeps its saved value.
                        PlayerPrefs.SetInt(prefAddOn + "GearboxIndex", -1);
                    }
                    else
                    {
                        int cost;
                        switch (gearCount)
                        {
                            case 4: cost = Upgrades.FourSpeed[CurrentIndex].cost; break;
                            case 5: cost = Upgrades.FiveSpeed[CurrentIndex].cost; break;
                            case 6: cost = Upgrades.SixSpeed[CurrentIndex].cost; break;
                            // Gear counts other than 4 to 6 are priced from SevenSpeed.
                            default: cost = Upgrades.SevenSpeed[CurrentIndex].cost; break;
                        }
                        if (!StatsManager.manager.Purchase(cost))
                        {
                            CannotBuy();
                        }
                        else
                        {
                            ArrayPrefs.SetBool(prefAddOn + "OwnsGear" + gearCount + "," + CurrentIndex, true);
                            PlayerPrefs.SetInt(prefAddOn + "GearboxType", gearCount);
                            PlayerPrefs.SetInt(prefAddOn + "GearboxIndex", CurrentIndex);
                        }
                    }
                }
                UpgradeSystem.Instance.SetParts();
                // SelectPreviousGearbox repeats the last SelectGearBox call, including the row it
                // was on.
                SelectPreviousGearbox();
                break;
            case PartType.Engine:
                int sysEngineIndex = PlayerPrefs.GetInt(prefAddOn + "EngineIndex", -1);
                // Installed means both the engine index and the family code match. The saved
                // family code defaults to 0 here.
                int sysEngineType = PlayerPrefs.GetInt(prefAddOn + "EngineType", 0);
                if (CurrentIndex == sysEngineIndex && sysEngineType == SelectedEngineType)
                {
                    return;
                }
                if (ArrayPrefs.GetBool(prefAddOn + "OwnsEngine" + SelectedEngineType + "," + CurrentIndex, false))
                {
                    PlayerPrefs.SetInt(prefAddOn + "EngineIndex", CurrentIndex);
                    PlayerPrefs.SetInt(prefAddOn + "EngineType", SelectedEngineType);
                }
                else
                {
                    if (CurrentIndex < 0)
                    {
                        // Stock writes only EngineIndex, and EngineType keeps its saved value.
                        PlayerPrefs.SetInt(prefAddOn + "EngineIndex", -1);
                    }
                    else
                    {
                        int cost;
                        switch (SelectedEngineType)
                        {
                            case 1:
                                cost = Upgrades.Flat4[CurrentIndex].cost;
                                break;
                            case 2:
                                cost = Upgrades.Flat6[CurrentIndex].cost;
                                break;
                            case 3:
                                cost = Upgrades.Flat8[CurrentIndex].cost;
                                break;
                            case 4:
                                cost = Upgrades.Flat10[CurrentIndex].cost;
                                break;
                            case 5:
                                cost = Upgrades.Flat12[CurrentIndex].cost;
                                break;
                            case 6:
                                cost = Upgrades.Inline4[CurrentIndex].cost;
                                break;
                            case 7:
                                cost = Upgrades.Inline5[CurrentIndex].cost;
                                break;
                            case 8:
                                cost = Upgrades.Inline6[CurrentIndex].cost;
                                break;
                            case 9:
                                cost = Upgrades.V6[CurrentIndex].cost;
                                break;
                            case 10:
                                cost = Upgrades.V8[CurrentIndex].cost;
                                break;
                            case 11:
                                cost = Upgrades.V10[CurrentIndex].cost;
                                break;
                            case 12:
                                cost = Upgrades.V12[CurrentIndex].cost;
                                break;
                            case 13:
                                cost = Upgrades.V16[CurrentIndex].cost;
                                break;
                            case 14:
                                cost = Upgrades.Rotary[CurrentIndex].cost;
                                break;
                            default:
                                // An unknown family code logs an error and leaves the cost at 0.
                                cost = 0;
                                Debug.LogError("ERW");
                                break;
                        }
                        if (!StatsManager.manager.Purchase(cost))
                        {
                            CannotBuy();
                        }
                        else
                        {
                            ArrayPrefs.SetBool(prefAddOn + "OwnsEngine" + SelectedEngineType + "," + CurrentIndex, true);
                            PlayerPrefs.SetInt(prefAddOn + "EngineType", SelectedEngineType);
                            PlayerPrefs.SetInt(prefAddOn + "EngineIndex", CurrentIndex);
                        }
                    }
                }
                UpgradeSystem.Instance.SetParts();
                // SelectPreviousEngine repeats the last SelectEngine call.
                SelectPreviousEngine();
                break;
            case PartType.Nitro:
                if (PlayerPrefs.GetInt(prefAddOn + "NitroIndex", -1) == CurrentIndex)
                {
                    return;
                }
                if (ArrayPrefs.GetBool(prefAddOn + "OwnsNitro" + CurrentIndex, false))
                {
                    PlayerPrefs.SetInt(prefAddOn + "NitroIndex", CurrentIndex);
                }
                else
                {
                    if (CurrentIndex < 0)
                    {
                        PlayerPrefs.SetInt(prefAddOn + "NitroIndex", -1);
                    }
                    else
                    {
                        int cost = Upgrades.NitroUpgrades[CurrentIndex].cost;
                        if (!StatsManager.manager.Purchase(cost))
                        {
                            CannotBuy();
                        }
                        else
                        {
                            ArrayPrefs.SetBool(prefAddOn + "OwnsNitro" + CurrentIndex, true);
                            PlayerPrefs.SetInt(prefAddOn + "NitroIndex", CurrentIndex);
                        }
                    }
                }
                UpgradeSystem.Instance.SetParts();
                SelectNitro(CurrentIndex);
                break;
            case PartType.Turbo:
                if (PlayerPrefs.GetInt(prefAddOn + "TurboIndex", -1) == CurrentIndex)
                {
                    return;
                }
                if (ArrayPrefs.GetBool(prefAddOn + "OwnsTurbo" + CurrentIndex, false))
                {
                    PlayerPrefs.SetInt(prefAddOn + "TurboIndex", CurrentIndex);
                }
                else
                {
                    if (CurrentIndex < 0)
                    {
                        PlayerPrefs.SetInt(prefAddOn + "TurboIndex", -1);
                    }
                    else
                    {
                        int cost = Upgrades.TurboUpgrades[CurrentIndex].cost;
                        if (!StatsManager.manager.Purchase(cost))
                        {
                            CannotBuy();
                        }
                        else
                        {
                            ArrayPrefs.SetBool(prefAddOn + "OwnsTurbo" + CurrentIndex, true);
                            PlayerPrefs.SetInt(prefAddOn + "TurboIndex", CurrentIndex);
                        }
                    }
                }
                UpgradeSystem.Instance.SetParts();
                SelectTurbo(CurrentIndex);
                break;
        }
    }

    /// <summary>
    /// Shows the insufficient-funds object by finding it by name and activating it. It is static,
    /// so it can be called without an instance.
    /// </summary>
    public static void CannotBuy()
    {
        GameObjectExtension.Find("InsufficientFunds").SetActive(true);
    }

    /// <summary>
    /// Removes row listeners and every PartButton listener, and clears the static instance so it
    /// does not refer to a destroyed object.
    /// </summary>
    void OnDestroy()
    {
        ClearButtonListeners();
        PartButton.onClick.RemoveAllListeners();
        instance = null;
    }
}
