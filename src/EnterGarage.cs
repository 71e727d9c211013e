/*
 * Runs the garage prompt and the drive-in transition. While not entering, Update checks the player
 * car's distance, fades a shared button in or out and sets the static EntryPoint. The button calls
 * the static Enter, which runs enterGarage on that garage. enterGarage freezes the car and saves
 * spawn and time prefs. Update then moves the car in, fades to black and loads the Menu scene.
 * EnterButSetScene does the same shutdown without animation and loads a given scene at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class EnterGarage : MonoBehaviour {
    /// <summary>
    /// Each garage adds itself here in Start and removes itself in OnDestroy.
    /// </summary>
    public static List<EnterGarage> Garages = new List<EnterGarage>();
    public Transform GarageLocation;
    public Camera camera;
    public Transform PlayerStartLocation;
    public Transform PlayerEndLocation;
    public Transform spawnLocation;
    float lastGarageTime;
    /// <summary>
    /// Set to whichever garage last saw the car in range. It is cleared only when a load starts,
    /// not when the car drives away.
    /// </summary>
    static EnterGarage EntryPoint;
    bool entering;
    /// <summary>
    /// Prompt fade level, kept in 0..1 and moved by Time.deltaTime, so a full fade takes one
    /// second.
    /// </summary>
    float anim;
    Graphic[] buttonImage;
    Text buttonText;
    Button button;
    Transform player;

    public static Vector3 DefaultPosition
    {
        get;
        private set;
    }
    public static Vector3 DefaultRotation
    {
        get;
        private set;
    }

    Vector3 center;
    Image fadeOut;
    GameObject enterCanvas;

	// Use this for initialization
	void Start () {
        Garages.Add(this);
        MiniMapIcons.Request(0, GarageLocation.position);
        // Every garage finds the same UI objects by name and writes to them each frame, so the
        // prompt UI is shared.
        GameObject enterButton = GameObjectExtension.Find("Garage Entry Button");
        fadeOut = GameObjectExtension.Find("Garage Entry Fadeout").GetComponent<Image>();
        enterCanvas = GameObjectExtension.Find("Garage Entry Canvas");
        button = enterButton.GetComponent<Button>();
        GameObject[] buttonImages = GameObjectExtension.FindGameObjects("Garage Entry Image");
        buttonText = GameObjectExtension.Find("Garage Entry Text").GetComponent<Text>();
        buttonImage = new Graphic[buttonImages.Length];
        for (int i = 0; i < buttonImage.Length; i++)
        {
            buttonImage[i] = buttonImages[i].GetComponent<Graphic>();
        }
        camera.enabled = false;
        DefaultPosition = spawnLocation.position;
        DefaultRotation = spawnLocation.eulerAngles;
	}
	
	// Update is called once per frame
	void Update () {
        if(entering)
        {            
            // Seconds since enterGarage. Fade alpha is time minus 2.8, so the screen starts
            // darkening at 2.8 s and is opaque at 3.8 s.
            float time = Time.time - lastGarageTime;
            float tmpAnim = time - 2.8f;
            fadeOut.color = new Color(0, 0, 0, tmpAnim);
            // Normalised over four seconds. The car glides from start to end point in 4 s. The
            // camera tracks its centre of mass until 0.7, which is 2.8 s, when the fade begins. At
            // 1.0 the Menu loads and this component is removed.
            time /= 4;
            player.position = Vector3.Lerp(PlayerStartLocation.position, PlayerEndLocation.position, time);
            if (time < 0.7f)
            {
                this.camera.transform.LookAt(player.TransformPoint(center));
            }
            if(time >=1f)
            {
                EntryPoint = null;
                LoadLevel.loadLevel("Menu", true);
                Destroy(this);
            }
            return;
        }
        Vector3 distance = (GarageLocation.position - CarPhysics.PlayerTransform.position);
        float mag = distance.sqrMagnitude;
        // 225 is 15 squared, so the prompt shows within 15 units without taking a square root.
        bool _enter = mag < 225f;
        if(_enter)
        {
            EntryPoint = this;
            anim += Time.deltaTime;
            if (anim > 1f)
            {
                anim = 1f;
            }
            button.enabled = true;
            buttonText.raycastTarget = true;
        }
        else
        {
            anim -= Time.deltaTime;
            if (anim < 0f)
            {
                anim = 0f;
            }
            button.enabled = false;
            buttonText.raycastTarget = false;
        }

        // Images take the fade as alpha. They accept clicks according to the button state set
        // above, before the wanted check.
        for (int i = 0; i < buttonImage.Length; i++)
        {
            buttonImage[i].color = new Color(buttonImage[i].color.r, buttonImage[i].color.g, buttonImage[i].color.b, anim); ;
            buttonImage[i].raycastTarget = button.enabled;
        }

        if (ChaseManager.isPlayerWanted)
        {
            button.enabled = false;
            buttonText.color = new Color(1, 0, 0, anim);
            buttonText.text = "Lose the Cops";
        }
        else
        {
            buttonText.color = new Color(0, 0, 1, anim);
            buttonText.text = "Enter Garage";
        }
    }
    /// <summary>
    /// Works only after some garage has seen the car in range and set EntryPoint.
    /// </summary>
    public static void Enter()
    {
        EntryPoint.enterGarage();
    }
    void OnDestroy()
    {
        Garages.Remove(this);
    }
    protected void enterGarage()
    {
        // Does nothing while a race is being set up.
        if (RaceInitializer.instance) return;
        entering = true;
        PauseMenuHandler.pauseMenuHandler.gameObject.SetActive(false);
        //Disable world
        PlayerController.Instance.enabled = false;
        PlayerPrefs.SetFloat("Time", DaylightCycle.instance.time);
        // Read before the car is disabled; Update aims the camera at this point.
        center = CarPhysics.Player.attachedRigidbody.centerOfMass;
        CarPhysics.Player.enabled = false;
        CarPhysics.Player.Enabled = false;
        CarPhysics.Player.ChangeSkidState(false, 0);
        CarPhysics.Player.UpdateSkidmarks();
        CarPhysics.Player.brakeLight.SetActive(false);
        CarPhysics.Player.reverseLight.SetActive(false);
        // Kinematic, so physics does not fight the position lerp in Update.
        CarPhysics.Player.attachedRigidbody.isKinematic = true;
        CarPhysics.Player.BodyCenter.localEulerAngles = Vector3.zero;
        player = CarPhysics.PlayerTransform;
        player.position = PlayerStartLocation.position;
        player.rotation = PlayerStartLocation.rotation;
        for (int i = 0; i < CarPhysics.Player.frontWheelParents.Length; i++)
        {
            CarPhysics.Player.frontWheelParents[i].localEulerAngles = Vector3.zero;
        }
        enterCanvas.SetActive(true);
        ToggleViews.Disable();
        camera.enabled = true;
        CameraManager.SetCurrent(camera);
        lastGarageTime = Time.time;
        // Stores this garage's spawn so the next world load starts the car here. "In Garage" true
        // is what LoadGameplay and StartButtons read.
        ArrayPrefs.SetVector3("SpawnPosition", spawnLocation.position);
        ArrayPrefs.SetVector3("SpawnRotation", spawnLocation.eulerAngles);
        ArrayPrefs.Save();
        ArrayPrefs.SetBool("In Garage", true);
    }
    /// <summary>
    /// Resets time scale and leaves tutorial mode. It stores the default spawn instead of a garage
    /// spawn.
    /// </summary>
    public static void EnterButSetScene(string Scene)
    {
        if (RaceInitializer.instance) return;
        InitializeGame.inTutorial = false;
        PauseMenuHandler.pauseMenuHandler.gameObject.SetActive(false);
        //Disable world
        PlayerController.Instance.enabled = false;
        Time.timeScale = 1;
        PlayerPrefs.SetFloat("Time", DaylightCycle.instance.time);
        ToggleViews.Disable();
        CarPhysics.Player.enabled = false;
        CarPhysics.Player.Enabled = false;
        CarPhysics.Player.ChangeSkidState(false, 0);
        CarPhysics.Player.UpdateSkidmarks();
        CarPhysics.Player.brakeLight.SetActive(false);
        CarPhysics.Player.reverseLight.SetActive(false);
        CarPhysics.Player.attachedRigidbody.isKinematic = true;
        CarPhysics.Player.BodyCenter.localEulerAngles = Vector3.zero;
        ArrayPrefs.SetVector3("SpawnPosition", SpawnPlayer.DefaultLocation);
        ArrayPrefs.SetVector3("SpawnRotation", SpawnPlayer.DefaultRotation);
        ArrayPrefs.SetBool("In Garage", true);
        MusicPlayer.setRandom();
        EntryPoint = null;
        LoadLevel.loadLevel(Scene, true);
        ArrayPrefs.Save();
    }
    public static void EnterGarageFromAnyPoint()
    {
        EnterButSetScene("Menu");
    }
}
