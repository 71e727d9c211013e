/*
 * Sets up and runs one race scene. Start registers this object as the shared instance, works out
 * the progress counts for laps and the finish, and spawns opponents or shows a target time. It
 * also scales rewards from the saved "Race" index and begins either a countdown or a drive-by
 * intro. Update holds the cars and fades a blackout until timing starts; after that it runs the
 * race clock, flashes a wrong-way warning and re-allows chase escapes past a set progress.
 * CancelCountdowns and FastForward end the intro early. Static helpers walk the waypoint chain
 * from firstWaypoint to find the finish waypoint and the route length, and RaceProgress reads
 * endRace and laps through the instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class RaceInitializer : MonoBehaviour {
	#region Variables
	/// <summary>
	/// Pre-race
	/// </summary>
	[SerializeField]
	public enum animationType { Countdown, DriveBy };
	[Header("Pre-Race")]
	public animationType AnimationType;
	/// <summary>
	/// Seconds PreCountdown waits before the first tick; FastForward subtracts the intro camera's
	/// length from it.
	/// </summary>
	public int countdownDelay = 0;
	/// <summary>
	/// Indexed like cars, so in DriveBy mode it needs at least cars.Count entries; Update ends the
	/// intro once entry 0 reports isDone.
	/// </summary>
	public CarAnimation[] animations;
	AnimateText animText;
	public static RaceInitializer instance;
	public List<CarPhysics> cars = new List<CarPhysics>();
	/// <summary>
	/// Starts at 4 so the one-second ticks show 3, 2, 1 and then GO on the fourth tick.
	/// </summary>
	int countdown = 4;

	/// <summary>
	/// Racers
	/// </summary>
	[SerializeField]
	public enum OpponentType { Car, Time }
	[Header("Racers")]
	public OpponentType opponentType;
	public RacerProperties[] racerProperties;
	public int[] TargetRank;
	public float[] Difficulty;
	public float[] NitroUse;
	public float[] Aggressiveness;
	public Transform[] VehiclePositions;
	public Transform firstWaypoint;
	public Transform playerPosition;
	public bool FinishedCountdown { get; private set; }
	/// <summary>
	/// Start sets it to 10; after that each countdown tick copies countdown into it.
	/// </summary>
	public static int CountTimer { get; protected set; }

	/// <summary>
	/// Time trial
	/// </summary>
	[Header("Time Trial")]
	public float targetTime = 0;

	/// <summary>
	/// Race information
	/// </summary>
	[Header("Race Information")]

	public float RaceTime = 0;
	Text timeText;
	Text timeTarget;
	/// <summary>
	/// Progress value at which a racer finishes; RaceProgress.SetProgressPoint compares against it.
	/// </summary>
	public int endRace;
	/// <summary>
	/// False during the intro; while it is false the race clock stands still and traffic cannot
	/// spawn.
	/// </summary>
	bool canIncrementTime;
	public int Laps = 0;
	[HideInInspector]
	public int[] laps = new int[0];
	int lastLap;
	Text lap;
	AnimateText lapAnim;
	/// <summary>
	/// Counts the child waypoints that have a ProgressPoint, plus one for the start, then fills
	/// laps and endRace from that count and Laps.
	/// </summary>
	public void CalculateEndpoints(RaceWaypoints[] RW)
	{
		int progressPointsFound = 1;
		for (int i = 0; i < RW.Length; i++)
		{
			if (RW[i].ProgressPoint)
				progressPointsFound += 1;
		}
		// No waypoint has a ProgressPoint, so each waypoint is chained to its next and every one
		// counts, e.g. 10 waypoints give 11.
		if (progressPointsFound == 1)
		{
			for (int i = 0; i < RW.Length; i++)
			{
				RW[i].ProgressPoint = RW[i].next;
			}
			progressPointsFound = RW.Length + 1;
			// Example with 10 waypoints and Laps = 3: laps = [11, 21] and endRace = 31, since each
			// later lap adds the count minus one. If Laps is 1 or less, endRace and laps keep
			// their existing values.
			if (Laps > 1)
			{
				laps = new int[Laps - 1];
				laps[0] = progressPointsFound;
				progressPointsFound--;
				for (int i = 0; i < laps.Length; i++)
				{
					if (i >= 1)
						laps[i] = laps[i - 1] + progressPointsFound;
				}
				endRace = laps[laps.Length - 1] + progressPointsFound; 
			}
		}
		else
		{
			// Example with 5 progress points: Laps = 2 gives laps = [6] and endRace = 11; one lap
			// gives an empty laps and endRace = 6.
			if (Laps > 1)
			{
				laps = new int[Laps - 1];
				laps[0] = progressPointsFound;
				progressPointsFound--;
				for (int i = 0; i < laps.Length; i++)
				{
					if (i >= 1)
						laps[i] = laps[i - 1] + progressPointsFound;
				}
				endRace = laps[laps.Length - 1] + progressPointsFound; 
			}
			else
			{
				laps = new int[0];
				endRace = progressPointsFound;
			}
		}
	}
	/// <summary>
	/// Seconds the player has faced away from the next waypoint; reset to 0 as soon as they face it
	/// again.
	/// </summary>
	float wrongWay;
	Text WrongWay;
	/// <summary>
	/// Rewards
	/// </summary>
	[Header("Rewards")]

	public int[] RaceRewards;
	public int[] Reputation;

	/// <summary>
	/// Misc
	/// </summary>
	[Header("Misc")]

	public bool invincible;

	/// <summary>
	/// Race flares
	/// </summary>
	public Transform[] Flares;
	Graphic blackout;
	public GameObject arrows;
	public Material arrowMat;
	[Header("Cops")]

	public bool DisableCops = false;
	/// <summary>
	/// Player progress at which chases may escape again; Start raises it to the largest
	/// ActionSpawner progress.
	/// </summary>
	public int EscapeWaypoint = 0;

	[Header("Misc")]
	public string Song;
	MiniMapIcons finish;
	/// <summary>
	/// Unscaled time the blackout began; -10 makes Update's fade treat it as long finished.
	/// </summary>
	float startBlackout = -10f;
	#endregion
	#region Functions
	// Use this for initialization
	IEnumerator Start () {
		// Renames the object after its scene, so the Tutorial check below compares the scene name.
		name = gameObject.scene.name;
		CountTimer = 10;
		PauseMenuHandler.CutsceneCanvas.SetActive(true);

		// Forced true here, so cops cannot spawn and chases cannot escape whatever value was set
		// before. Update and OnDestroy turn escape back on.
		DisableCops = true;
		// Scrolls the arrow material horizontally, even while the game is paused.
		AnimateTexture at = gameObject.AddComponent<AnimateTexture>();
		at.speed = -0.6f;
		at.AnimationType = AnimateTexture.animationType.Horizontal;
		at.material = arrowMat;
		at.runWhenPaused = true;

		GameObject go = GraphicsManager.instance.FinishFlares;

		arrows.SetActive(false);
		// Update later copies canIncrementTime into CanSpawn, so traffic stays off until the race
		// clock starts.
		TrafficCar.PoolAll();
		TrafficSpawner.CanSpawn = false;
		for (int i = 0; i < Flares.Length; i++)
		{
			GameObject a = Instantiate(go);
			a.transform.parent = Flares [i];
			a.transform.localPosition = Vector3.zero;
		}
		SpawnCops.canSpawnCops = !DisableCops;
		ChaseManager.canEscape = !DisableCops;

		RaceInitializer.instance = this;
		RaceWaypoints[] RW = GetComponentsInChildren<RaceWaypoints>();
		// Must run before the player gets its RaceProgress, because SetProgressPointOverride reads
		// laps.
		CalculateEndpoints(RW);
		FinishedCountdown = false;
		
		StartCoroutine(sound());
		
		WrongWay = GameObjectExtension.Find("Wrong Way").GetComponent<Text>();
		
		Transform player = GameObject.FindWithTag("Player").transform;
		if(ChaseManager.player)
		ChaseManager.player.enabled = false;
		// The broadcast points the new RaceProgress at the first waypoint without counting any
		// progress.
		player.gameObject.AddComponent<RaceProgress>();
		player.BroadcastMessage("SetProgressPointOverride", firstWaypoint);

		CarPhysics cp = player.GetComponent<CarPhysics>();
		cp.UpdateInput(0, 0, false);
		cars.Add(cp);

		// With opponents present, any configured aggressiveness is replaced by 1 per racer before
		// the cap below.
		if (racerProperties != null) {
			if (Difficulty==null) {
				Difficulty = new float[0];
			}
			Aggressiveness = new float[racerProperties.Length];
			for (int i = 0; i < Aggressiveness.Length; i++) {
				Aggressiveness[i] = 1f;
			}
		}
		for (int i = 0; i < Aggressiveness.Length; i++)
		{
			// Caps aggressiveness by progression, e.g. Race = 6 gives 0.7 + 0.3 * 0.4 = 0.82; from
			// Race 15 on the cap is 1.
			Aggressiveness[i] = Mathf.Min(Aggressiveness[i], Mathf.Lerp(0.7f,1f,PlayerPrefs.GetInt("Race",0)/15f));
		}
		if (NitroUse == null) {
			NitroUse = new float[0];
		}
		switch (opponentType) {
		case OpponentType.Car:
			GameObjectExtension.Find("TimeWindow").SetActive(false);
			GameObjectExtension.Find("PositionWindow").SetActive(true);
			TargetRank = new int[racerProperties.Length];

			// Every opponent gets the same rank, e.g. Race = 30 gives 155 + 450 / 3 = 305; the
			// Tutorial scene always uses 350.
			int targetRank = Mathf.RoundToInt(Mathf.Lerp(155, 605, (PlayerPrefs.GetInt("Race",0)) / 90f));
			if (gameObject.name.Equals("Tutorial")) {
				targetRank = 350;
			}
			for (int i = 0; i < TargetRank.Length; i++) {
				TargetRank [i] = targetRank;
			}

			for (int i = 0; i < racerProperties.Length; i++) {
				// Missing array entries fall back to 0 rank, -1 difficulty, 1 aggressiveness and
				// -1 nitro use.
				cars.Add(racerProperties[i].InstantiateRacer(VehiclePositions [i].position, VehiclePositions [i].rotation, firstWaypoint,i<TargetRank.Length?TargetRank[i]:0, i < Difficulty.Length ? Difficulty [i] : -1f, i < Aggressiveness.Length ? Aggressiveness [i] : 1f, i < NitroUse.Length ? NitroUse [i] : -1f));
			}
			break;
		case OpponentType.Time:
			GameObjectExtension.Find("TimeWindow").SetActive(true);
			GameObjectExtension.Find("PositionWindow").SetActive(false);
			timeTarget = GameObjectExtension.Find("TimeTarget").GetComponent<UnityEngine.UI.Text>();
			// Formats minutes, seconds and hundredths, e.g. 75.5 becomes "01:15.50".
			timeTarget.text = Mathf.Floor(targetTime / 60).ToString("00") + ":" + Mathf.Floor(targetTime % 60).ToString("00") + "." + Mathf.Floor((targetTime * 100) % 100).ToString("00");
			break;
		}
		
		// The intro is skipped only when a saved race with a finished countdown is restored;
		// otherwise the player is reset to the start.
		if(!ArrayPrefs.GetBool("FinishedCountdown") || !ArrayPrefs.GetBool("SaveRace")){
			player.position = playerPosition.position;
			player.rotation = playerPosition.rotation;
			switch (AnimationType) {
			case animationType.Countdown:
				animText = GameObjectExtension.FindGameObject("CountdownAnim").GetComponent<AnimateText>();
				for (int i = 0; i < cars.Count; i++) {
					cars [i].OverrideHandbrake = true;
					cars [i].ForceSetGear(1);
				}
				StartCoroutine(PreCountdown(countdownDelay));
				break;
			case animationType.DriveBy:
				for (int i = 0; i < cars.Count; i++) {
					animations [i].car = cars [i];
				}
				break;
			}
		}else{
			FinishedCountdown = true;
		}

		// BaseReward grows with route length and with the Race index (factor 0.37 at Race 0, 1.97
		// from Race 100), plus 10% when an ActionSpawner is present.
		float BaseReward = GetLength() * Mathf.Lerp(0.37f, 1.97f, (PlayerPrefs.GetInt("Race", 0)) / 100f);
		if (GetComponentInChildren<ActionSpawner>()) {
			BaseReward *= 1.1f;
		}
		// These arrays replace any assigned earlier. With 4 entries and BaseReward 1000, f falls
		// 1, 0.44, 0.11, 0, so rewards are 1000, 500, 200, 100 and reputation is 100, 50, 20, 10.
		RaceRewards = new int[Mathf.Max(2,cars.Count)];
		Reputation = new int[RaceRewards.Length];
		for (int i = 0; i < RaceRewards.Length; i++)
		{
			float f = i/(RaceRewards.Length-1f);
			f = 1f - f;
			f*=f;
			RaceRewards[i] = Mathf.RoundToInt(Mathf.Lerp(100, BaseReward, f));
			Reputation[i] = Mathf.RoundToInt(RaceRewards[i] / 10f);
		}

		// The first place reward doubles only when Race is 9 and matches the current progression.
		if(PlayerPrefs.GetInt("Race", 0) - 9 == 0 && RaceProgression.GetProgress() == PlayerPrefs.GetInt("Race",-1)){
			RaceRewards[0] *= 2;
		}

		ArrayPrefs.SetBool("SaveRace", false);

		timeText = GameObjectExtension.FindGameObject("Race Time").GetComponent<Text>();
		timeText.text = "00:00.00";
		GameObjectExtension.Find("Race Window").SetActive(true);

		if (Laps > 0) {
			GameObjectExtension.Find("Lap").SetActive(true);
			lap = GameObjectExtension.Find("LapNum").GetComponent<Text>();
			lap.text = "1/" + Laps.ToString();
			lapAnim = GameObjectExtension.Find("Lap animation").GetComponent<AnimateText>();
		} else{
			GameObjectExtension.Find("Lap").SetActive(false);
		}
		blackout = GameObjectExtension.FindGameObject("Blackout").GetComponent<Graphic>();
		blackout.color = Color.black;
		blackout.enabled = true;
		// Update fades the blackout from this unscaled timestamp.
		startBlackout = Time.unscaledTime;

		if (string.IsNullOrEmpty(Song)) {
			MusicPlayer.instance.PlayRandom();
		} else {
			MusicPlayer.instance.PlaySpecial(Song);
		}

		yield return new WaitForEndOfFrame();
		ActionSpawner[] Ac = GetComponentsInChildren<ActionSpawner>();
		if (Ac != null) {
			for (int i = 0; i < Ac.Length; i++)
			{
				EscapeWaypoint = Mathf.Max(EscapeWaypoint, Ac[i].Progress);
			}
		}
		yield return new WaitForEndOfFrame();
		// Passing false uses the endRace field, so the finish icon marks the waypoint endRace - 1
		// steps past firstWaypoint.
		RaceWaypoints endPoint = GetLastWaypoint(this,false);
		finish = MiniMapIcons.Request(2,endPoint.transform.position);
	}
	/// <summary>
	/// Waits two end-of-frame points before unpausing sounds.
	/// </summary>
	IEnumerator sound()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		PauseMenuHandler.UnpauseSounds();
	}

	/// <summary>
	/// Ends the intro at once: removes the intro cameras and animations, starts timing and releases
	/// every car's rigidbody and handbrake.
	/// </summary>
	public void CancelCountdowns() {
		PauseMenuHandler.CutsceneCanvas.SetActive(false);
		CancelInvoke ();
		arrows.SetActive (true);
		PreRaceSimpleCamera prsc = GetComponentInChildren<PreRaceSimpleCamera> ();
		if (prsc) {
			Destroy (prsc.gameObject);
		}
		DriveByCamera dbc = GetComponentInChildren<DriveByCamera> ();
		if (dbc) {
			Destroy (dbc.gameObject);
		}
		CutsceneCamera cam = GetComponentInChildren<CutsceneCamera> ();
		if (cam) {
			Destroy(cam.gameObject);
		}
		ToggleViews.Enable ();
		PauseMenuHandler.EnableUI();
		StopAllCoroutines ();
		
		canIncrementTime = true;
		FinishedCountdown = true;
		if (animations != null) {
			for (int i = 0; i < animations.Length; i++) {
				if (animations [i]) {
					Destroy (animations [i]);
				}
			}
		}
		startBlackout = -10;
		blackout = GameObjectExtension.FindGameObject("Blackout").GetComponent<Graphic>();
		blackout.enabled = false;

		for (int i = 0; i < cars.Count; i++) {
			cars [i].attachedRigidbody.isKinematic = false;
		}
		for (int i = 0; i < cars.Count; i++) {
			cars [i].OverrideHandbrake = false;
		}
	}
	public void FastForward()
	{
		PauseMenuHandler.CutsceneCanvas.SetActive(false);
		PauseMenuHandler.UnpauseSounds ();
		switch (AnimationType) {
		case animationType.Countdown:
			StopAllCoroutines ();
			PreRaceSimpleCamera prsc = GetComponentInChildren<PreRaceSimpleCamera> (false);
			if (prsc) {
				// Restarts the countdown with the remaining delay, e.g. delay 8 and a 5-second
				// camera leave 3 seconds.
				StartCoroutine (PreCountdown (countdownDelay - prsc.TotalTime));
				prsc.Finish ();
			}
			CutsceneCamera cam = GetComponentInChildren<CutsceneCamera> (false);
			if (cam) {
				StartCoroutine (PreCountdown (countdownDelay - cam.TotalDuration));
				cam.End ();
			}
			break;
		case animationType.DriveBy:
			StopAllCoroutines();
			arrows.SetActive(true);
			PreRaceSimpleCamera prsc2 = GetComponentInChildren<PreRaceSimpleCamera>();
			if (prsc2) {
				Destroy(prsc2.gameObject);
			}
			DriveByCamera dbc = GetComponentInChildren<DriveByCamera>();
			if (dbc) {
				Destroy(dbc.gameObject);
			}
			CutsceneCamera cam2 = GetComponentInChildren<CutsceneCamera>();
			if (cam2) {
				Destroy(cam2.gameObject);
			}
			canIncrementTime = true;
			FinishedCountdown = true;
			if (animations != null) {
				for (int i = 0; i < animations.Length; i++) {
					if (animations [i]) {
						Destroy (animations [i]);
					}
				}
			}
			break;
		}
		ToggleViews.Enable ();
		PauseMenuHandler.EnableUI();
		PoliceAnimator pa = GetComponentInChildren<PoliceAnimator> (false);
		if (pa) {
			pa.Finish ();
		}
		startBlackout = -10;
		blackout = GameObjectExtension.FindGameObject("Blackout").GetComponent<Graphic>();
		blackout.enabled = false;

		for (int i = 0; i < cars.Count; i++) {
			cars [i].attachedRigidbody.isKinematic = false;
		}
		for (int i = 0; i < cars.Count; i++) {
			cars [i].OverrideHandbrake = false;
		}
		// Restores normal speed in case the intro changed the time scale.
		Time.timeScale = 1;
	}

	/// <summary>
	/// Ignores repeated laps and does nothing when there is no lap display (Laps was 0).
	/// </summary>
	public void SetLap(int Lap)
	{
		if (lastLap == Lap)
			return;
		if (!lap)
			return;
		// Total laps is laps.Length + 1, which equals Laps whenever Laps > 1.
		lap.text = Lap + "/" + (laps.Length+1);
		lapAnim.Animate(lap.text);
		lastLap = Lap;
	}

	IEnumerator PreCountdown(float time)
	{
		yield return new WaitForSeconds(time);
		arrows.SetActive(true);
		// Countdown runs now and then every second until CancelInvoke stops it.
		InvokeRepeating("Countdown", 0, 1);
	}
	void Countdown(){
		countdown--;
		if(countdown == 0){
			animText.Animate("GO");
			StartRace();
			canIncrementTime = true;
			FinishedCountdown = true;
			CancelInvoke();
		}else{
			animText.Animate(countdown.ToString());
		}
		CountTimer = countdown;
	}
	void StartRace()
	{
		for (int i = 0; i < cars.Count; i++) {
			cars [i].OverrideHandbrake = false;
		}
		arrows.SetActive (true);
	}
	void Update()
	{
		TrafficSpawner.CanSpawn = canIncrementTime;
		if (!canIncrementTime) {
			if (AnimationType == animationType.DriveBy) {
				if (animations [0].isDone) {
					CancelCountdowns ();
				}
			} else {
				for (int i = 0; i < cars.Count; i++) {
					cars [i].OverrideHandbrake = true;
				}
			}
			if (blackout == null)
				return;
			// Full black for the first second, a fade over the next second, then hidden; unscaled
			// time keeps it going while paused.
			float T = Time.unscaledTime - startBlackout;
			T-=1;
			if (T > 1) {
				blackout.enabled = false;
			}else{
				blackout.color = Color.Lerp (Color.black, Color.clear, T);
				blackout.enabled = true;
			}
			return;
		}
		// On the second timed frame, every car's rigidbody and handbrake are released once.
		if (incrementLastFrame && !done) {
			for (int i = 0; i < cars.Count; i++) {
				cars [i].attachedRigidbody.isKinematic = false;
			}
			for (int i = 0; i < cars.Count; i++) {
				cars [i].OverrideHandbrake = false;
			}
			done = true;
		}
		incrementLastFrame = canIncrementTime;
		// Scaled deltaTime, so the clock stops while the time scale is 0.
		RaceTime += Time.deltaTime;
		timeText.text = Mathf.Floor(RaceTime / 60).ToString("00") + ":" + Mathf.Floor(RaceTime % 60).ToString("00") + "." + Mathf.Floor((RaceTime * 100) % 100).ToString("00");
		
		// A dot product of zero or less means the next waypoint is beside or behind the player.
		if (Vector3.Dot ((RaceProgress.player.nextWaypoint.position - RaceProgress.player.transform.position).normalized,RaceProgress.player.transform.forward) <= 0) {
			wrongWay += Time.deltaTime;
			WrongWay.color = new Color(1,0.5f,0,Mathf.PingPong(wrongWay * 2,1));
		} else {
			wrongWay = 0;
		}
		
		// The warning appears only after more than one second of facing the wrong way.
		if (wrongWay > 1) {
			WrongWay.enabled = true;
		} else {
			WrongWay.enabled = false;
		}
		
		if (RaceProgress.player.progress >= EscapeWaypoint) {
			ChaseManager.canEscape = true;
		}
	}
	void OnDestroy()
	{
		// Only the Destroy is under the if; cop spawning and escape are re-enabled in every case.
		if(finish)
			Destroy(finish.gameObject);
			SpawnCops.canSpawnCops = true;
			ChaseManager.canEscape = true;
	}
	#endregion
	#region Static
	bool incrementLastFrame;
	bool done;
	static bool ArrowsOn = false;
	/// <summary>
	/// Toggles the arrow renderers, inactive ones included; does nothing when no race instance
	/// exists.
	/// </summary>
	public static void SetArrows(bool On)
	{
		if (instance) {
			MeshRenderer[] Arrows = instance.arrows.GetComponentsInChildren<MeshRenderer>(true);
			for (int i = 0; i < Arrows.Length; i++) {
				Arrows [i].enabled = On;
			}
		}
	}

	/// <summary>
	/// Steps EndRace - 1 times from firstWaypoint, following ProgressPoint if the first waypoint
	/// has one and next otherwise.
	/// </summary>
	public static RaceWaypoints GetLastWaypoint(RaceInitializer ri, bool getEndRace = true)
	{
		int EndRace = getEndRace?GetEndRace(ri):ri.endRace;
		RaceWaypoints current = ri.firstWaypoint.GetComponent<RaceWaypoints>();
		if (current.ProgressPoint) {
			for (int i = 0; i < EndRace-1; i++)
			{
				current = current.ProgressPoint.GetComponent<RaceWaypoints>();
			}
		}else{
			for (int i = 0; i < EndRace-1; i++)
			{
				current = current.next.GetComponent<RaceWaypoints>();
			}
		}
		return current;
	}

	/// <summary>
	/// Repeats the CalculateEndpoints arithmetic without changing any waypoint or the laps array;
	/// it returns ri.endRace unchanged when there are no progress points and Laps is 1 or less.
	/// </summary>
	public static int GetEndRace(RaceInitializer ri)
	{
		RaceWaypoints[] RW = ri.GetComponentsInChildren<RaceWaypoints>();
		int progressPointsFound = 1;
		int endRace = ri.endRace;
		for (int i = 0; i < RW.Length; i++)
		{
			if (RW[i].ProgressPoint)
				progressPointsFound += 1;
		}
		if (progressPointsFound == 1)
		{
			progressPointsFound = RW.Length + 1;
			if (ri.Laps > 1)
			{
				int[] laps = new int[ri.Laps - 1];
				laps[0] = progressPointsFound;
				progressPointsFound--;
				for (int i = 0; i < laps.Length; i++)
				{
					if (i >= 1)
						laps[i] = laps[i - 1] + progressPointsFound;
				}
				endRace = laps[laps.Length - 1] + progressPointsFound; 
			}
		}
		else
		{
			if (ri.Laps > 1)
			{
				int[] laps = new int[ri.Laps - 1];
				laps[0] = progressPointsFound;
				progressPointsFound--;
				for (int i = 0; i < laps.Length; i++)
				{
					if (i >= 1)
						laps[i] = laps[i - 1] + progressPointsFound;
				}
				endRace = laps[laps.Length - 1] + progressPointsFound; 
			}
			else
			{
				int[] laps = new int[0];
				endRace = progressPointsFound;
			}
		}
		return endRace;
	}

	/// <summary>
	/// Sums the straight-line segment lengths along the same chain GetLastWaypoint walks, using the
	/// freshly computed end count.
	/// </summary>
	public static float GetRaceLength(RaceInitializer ri)
	{
		RaceWaypoints endWaypoint = GetLastWaypoint(ri, true);
		int EndRace = GetEndRace(ri);
		RaceWaypoints current = ri.firstWaypoint.GetComponent<RaceWaypoints>();
		float distance = 0;
		if (current.ProgressPoint) {
			for (int i = 0; i < EndRace-1; i++)
			{
				distance += (current.ProgressPoint.position - current.transform.position).magnitude;
				current = current.ProgressPoint.GetComponent<RaceWaypoints>();
			}
		}else{
			for (int i = 0; i < EndRace-1; i++)
			{
				distance += (current.next.position - current.transform.position).magnitude;
				current = current.next.GetComponent<RaceWaypoints>();
			}
		}
		return distance;
	}

	/// <summary>
	/// Same walk as GetRaceLength, but uses the stored endRace field.
	/// </summary>
	public float GetLength(){
		RaceWaypoints current = this.firstWaypoint.GetComponent<RaceWaypoints>();
		float distance = 0;
		if (current.ProgressPoint) {
			for (int i = 0; i < endRace-1; i++)
			{
				distance += (current.ProgressPoint.position - current.transform.position).magnitude;
				current = current.ProgressPoint.GetComponent<RaceWaypoints>();
			}
		}else{
			for (int i = 0; i < endRace-1; i++)
			{
				distance += (current.next.position - current.transform.position).magnitude;
				current = current.next.GetComponent<RaceWaypoints>();
			}
		}
		return distance;
	}

	/// <summary>
	/// Recomputed by walking the waypoint chain on every access.
	/// </summary>
	public float distance{
		get{
			return GetRaceLength(this);
		}
	}

	public RaceWaypoints lastWaypoint{
		get{
			return GetLastWaypoint(this, true);
		}
	}

	#endregion
}
