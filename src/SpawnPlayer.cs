/*
 * Persistent singleton that spawns the player car when a gameplay or debug scene loads and holds
 * the game paused while nearby chunks load. OnLevelWasLoaded resets saved health in the menu and
 * calls spawnPlayer, which places the prefab at the saved or default spot and starts a forced
 * chunk load. Update then freezes time and audio until that operation finishes, restores them, and
 * either reapplies the saved velocity or activates the nearest garage exit.
 */
using UnityEngine;

public class SpawnPlayer : MonoBehaviour
{
	public static Vector3 Position;
	public static Vector3 Rotation;

	private AsyncOperation op;
	private bool setTime;
	public static readonly Vector3 DefaultLocation = new Vector3(53, 0.4f, -380);
	public static readonly Vector3 DefaultRotation = new Vector3(0, 180, 0);

	// Scene IDs
	public const int menuID = 2;
	public const int debugID = 5;
	public const int GameplayID = 3;

	private bool isDebug;
	public static GameObject Prefab;
	private bool canSpawn = true;

	public static SpawnPlayer instance { get; private set; }
	private void Awake()
	{
		ArrayPrefs.SetBool("CompletedTutorial", true);
		DontDestroyOnLoad(this);
		// A second copy destroys itself, so only the first instance applies the one-time
		// application settings.
		if (instance == null)
		{
			instance = this;

			if (Application.genuineCheckAvailable && !Application.genuine)
			{
				Application.Quit();
			}
			Screen.sleepTimeout = -1;
			Application.backgroundLoadingPriority = ThreadPriority.Low;
			Debug.logger.logEnabled = false;
			Application.targetFrameRate = -1;
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public static void SetPosition(Vector3 position)
	{
		Position = position;
	}

	void OnLevelWasLoaded(int level)
	{
		if (!enabled)
			return;

		isDebug = level == debugID;
		if (level == menuID)
		{
			// Unless the world is loaded directly, reaching the menu resets the saved health
			// values and marks the player as in the garage.
			if (!PersistentWorld.instance.loadDirect)
			{
				PlayerPrefs.SetFloat("Health", 2500);
				PlayerPrefs.SetFloat("Front Health", 500);
				PlayerPrefs.SetFloat("Back Health", 500);
				PlayerPrefs.SetFloat("Left Health", 500);
				PlayerPrefs.SetFloat("Right Health", 500);
				PlayerPrefs.SetFloat("Top Health", 500);
				ArrayPrefs.SetBool("Blown Tires", false);
				ArrayPrefs.SetBool("In Garage", true);
				PlayerPrefs.Save();
			}
			canSpawn = true;
		}
		if (level == GameplayID || level == debugID)
		{
			if (canSpawn)
			{
				spawnPlayer();
			}
		}
		CarPhysics.marks.Clear();
	}

	private void spawnPlayer()
	{
		if (isDebug)
		{
			Instantiate(Prefab, Position, Quaternion.Euler(Rotation));
			return;
		}
		
		if (!InitializeGame.inTutorial)
		{
			int race = PlayerPrefs.GetInt("Race", -1);
			StartEventManager.isInEvent = race >= 0;

			GameObjectExtension.Find("CountdownAnim").GetComponent<UnityEngine.UI.Text>().enabled = false;
			GameObjectExtension.Find("Race Window").SetActive(false);

			Position = ArrayPrefs.GetVector3("SpawnPosition", DefaultLocation);
			Rotation = ArrayPrefs.GetVector3("SpawnRotation", DefaultRotation);

			Instantiate(Prefab, Position, Quaternion.Euler(Rotation));
		}

		// Zone coordinates are positions divided by 1000 and rounded; x 53, z -380 gives zone (0,
		// 0).
		Chunk.zoneID id = new Chunk.zoneID(Mathf.RoundToInt(Position.x / 1000f), Mathf.RoundToInt(Position.z / 1000f));
		op = Chunk.ForceLoadChunks(id);
		finishedLoading = false;
		Chunk.currentID = id;
	}

	public static bool finishedLoading = false;

	void Update()
	{
		if (op != null)
		{
			AudioListener.pause = true;
			setTime = true;

			// A time scale of 0 keeps gameplay frozen while the chunks load.
			if (!op.isDone)
			{
				Time.timeScale = 0;
				PauseMenuHandler.Enabled = false;
			}
			else
			{
				finishedLoading = true;
				if (setTime)
				{
					op = null;
					PauseMenuHandler.Enabled = true;
					Time.timeScale = 1;
					setTime = false;

					AudioListener.pause = false;

					if (isDebug)
						return;

					// Outside the garage the saved velocity and angular velocity are restored,
					// except in a race whose countdown has not finished.
					if (!ArrayPrefs.GetBool("In Garage", true))
					{
						if (PlayerPrefs.GetInt("Race", -1) >= 0)
						{
							if (ArrayPrefs.GetBool("FinishedCountdown"))
							{
								CarPhysics.Player.attachedRigidbody.velocity = ArrayPrefs.GetVector3("SpawnVelocity");
								CarPhysics.Player.attachedRigidbody.angularVelocity = ArrayPrefs.GetVector3("SpawnAngularVelocity");
							}
							else
							{
								return;
							}
						}
						else
						{
							CarPhysics.Player.attachedRigidbody.velocity = ArrayPrefs.GetVector3("SpawnVelocity");
							CarPhysics.Player.attachedRigidbody.angularVelocity = ArrayPrefs.GetVector3("SpawnAngularVelocity");
						}
						CarPhysics.Player.CalculateInfo(ArrayPrefs.GetVector3("SpawnVelocity"));
						return;
					}
					// When starting from the garage, the exit closest to the spawn position by
					// squared distance is activated.
					ArrayPrefs.SetBool("In Garage", false);
					ExitGarage[] exits = FindObjectsOfType<ExitGarage>();
					if (exits.Length == 0)
						return;

					ExitGarage closest = exits[0];
					float dist = (exits[0].transform.position - Position).sqrMagnitude;
					for (int i = 0; i < exits.Length; i++)
					{
						float tDist = (exits[i].transform.position - Position).sqrMagnitude;
						if (tDist < dist)
						{
							closest = exits[i];
							dist = tDist;
						}
					}
					closest.Activate();				
				}
			}
		}
		else
		{
			// With no load pending, loading counts as finished on every frame.
			finishedLoading = true;
		}
	}
}
