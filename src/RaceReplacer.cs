/*
 * Swaps in one of several preset race setups before the race starts. The preset is chosen by the
 * "RaceSetup" player pref and is copied field by field onto the RaceInitializer on the same
 * object. A negative or missing index leaves the scene's own settings untouched.
 */
using UnityEngine;

public class RaceReplacer : MonoBehaviour {
	[System.Serializable]
	public struct RaceProperties
	{
		/// <summary>
		/// Animation
		/// </summary>
		[Header("Animation")]

		public RaceInitializer.animationType animationType;
		/// <summary>
		/// Racers
		/// </summary>
		[Header("Racers")]

		public RacerProperties[] racerPropreties;
		public int[] targetRank;
		public float[] Difficulty;
		public Transform[] vehiclePositions;
		public Transform firstWaypoint;
		public Transform playerPosition;

		/// <summary>
		/// Time trial
		/// </summary>
		[Header("Time Trial")]
		public float targetTime;
		[Header("Race Information")]
		public int endRace;
		public int laps;

		[Header("Rewards")]
		public int[] raceRewards;
		public int[] reputation;

		/// <summary>
		/// Misc
		/// </summary>
		[Header("Misc")]
		public bool invincible;
		public Transform[] flares;
		[Header("Cops")]

		public bool disableCops;
		public int escapeWaypoint;

		[Header("Misc")]
		public string song;
	}
	public RaceProperties[] PossibleSetups;

	void Start()
	{
		// -1 is returned when no setup was chosen, which keeps the scene's values.
		int setup = PlayerPrefs.GetInt("RaceSetup",-1);
		if (setup < 0) {
			return;
		}
		RaceProperties RC = PossibleSetups [setup];
		RaceInitializer RI = GetComponent<RaceInitializer>();
		RI.AnimationType = RC.animationType;
		RI.racerProperties = RC.racerPropreties;
		RI.TargetRank = RC.targetRank;
		RI.Difficulty = RC.Difficulty;
		RI.VehiclePositions = RC.vehiclePositions;
		// A waypoint and player start are copied only when the preset sets them; otherwise the
		// scene's own stay.
		if(RC.firstWaypoint)
		RI.firstWaypoint = RC.firstWaypoint;
		if(RC.playerPosition)
		RI.playerPosition = RC.playerPosition;
		RI.targetTime = RC.targetTime;
		RI.endRace = RC.endRace;
		RI.Laps = RC.laps;
		RI.invincible = RC.invincible;
		RI.RaceRewards = RC.raceRewards;
		RI.Reputation = RC.reputation;
		// Empty or missing flare lists keep the scene's own flares.
		if (RC.flares != null && RC.flares.Length > 0) {
			RI.Flares = RC.flares;
		}
		RI.DisableCops = RC.disableCops;
		RI.EscapeWaypoint = RC.escapeWaypoint;
		RI.Song = RC.song;
	}
}
