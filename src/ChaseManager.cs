/*
 * Runs one car's pursuit state each physics step. FixedUpdate advances the chase clock, counts the
 * escape timer down while no pursuers remain and the arrest timer down while arrest attempters
 * touch an enabled car, then ends the chase either through StopChase or by disabling the car as
 * busted. Aggressiveness rises every 15 s of non-arrest time, and updateLevel turns it into cop,
 * helicopter, swat, special-cop and roadblock requests for the player car only. The car with a
 * sibling ChaseUI becomes the static player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChaseManager : MonoBehaviour {
	private static ChaseManager m_Player;
	private bool m_isPlayer;
	public static bool initialized=false;
	public static List<CarPhysics> ChaseCars = new List<CarPhysics>();
	public List<Transform> Pursuers = new List<Transform>();
	public List<ChaseAI> ArrestAttempters = new List<ChaseAI>();
	private ChaseUI m_ChaseUI;
	private CarPhysics CP;
	private bool m_Busted;
	private bool m_Escaped;
	public static bool canEscape = true;
	private bool m_isEscaping;
	private bool m_isArresting;
	private float m_EscapeTimer;
	private float m_ArrestTimer;
	private int m_aggressiveness;
	private bool canBust;
	private float m_chaseTimer;
	private float m_time;
	public bool wanted;
	private bool startedStop;
	
	/// <summary>
	/// Each instance adds itself in OnEnable and removes itself in OnDisable.
	/// </summary>
	public static List<ChaseManager> ChaseManagers = new List<ChaseManager>();

	public static ChaseManager player {
		get {
			return m_Player;
		}
	}
	public static bool isPlayerWanted { get; private set; }

	/// <summary>
	/// Timers restart at 10 s to escape and 3 s to arrest; m_Busted is not reset here.
	/// </summary>
	void OnEnable() {
		initialized=true;
		m_ChaseUI = gameObject.GetComponent<ChaseUI>();
		CP = GetComponent<CarPhysics>();
		if (m_ChaseUI !=null) {
			m_isPlayer = true;
			m_Player = this;
			isPlayerWanted=true;
			m_ChaseUI.enabled = true;
		}
		m_time=0;
		m_chaseTimer=0;
		m_EscapeTimer = 10;
		m_ArrestTimer=3;
		m_isEscaping=false;
		m_isArresting=false;
		m_Escaped=false;
		canBust=true;
		ChaseManagers.Add(this);
	}

	public CarPhysics carPhysics {
		get {
			return CP;
		}
	}
	public bool Busted {
		get {
			return m_Busted;
		}
		// Setting true also clears canBust, so FixedUpdate's bust handling does not fire for a
		// value set through this property.
		set {
			canBust=!value;
			m_Busted=value;
		}
	}
	public bool Escaped {
		get {
			return m_Escaped;
		}
	}
	public bool isEscaping {
		get {
			return m_isEscaping;
		}
	}
	public bool isArresting {
		get {
			return m_isArresting;
		}
	}
	public float EscapeTimer {
		get {
			return m_EscapeTimer;
		}
		// Pushing the timer above the 10 s reset value ends the chase as an escape.
		set {
			m_EscapeTimer=value;
			if (m_EscapeTimer>10f) {
				StartCoroutine(StopChase());
			}
		}
	}
	public float ArrestTimer {
		get {
			return m_ArrestTimer;
		}
		// Going negative marks the car busted but leaves canBust alone, so FixedUpdate still
		// disables the car on its next step.
		set {
			m_ArrestTimer=value;
			if (value<0) {
				m_Busted= true;
			}
		}
	}
	void updateLevel() {
		if (!m_isPlayer) {
			return;
		}
		// True at 9, 18, 27 and so on.
		if (m_aggressiveness%9==0 && m_aggressiveness>5) {
			Helicopter.RequestHelicopter(gameObject);
		}
		if (SpawnCops.canSpawnCops==false) {
			return;
		}
		
		if (m_aggressiveness > 1) {
			// Starts one request per missing cop up to two, counted from copCount read once at
			// loop start.
			for (int i = SpawnCops.copCount ; i < 2; i++) {
				SpawnCops.instance.StartCoroutine( SpawnCops.instance.RequestCop());
			}
			wanted=true;
			if (m_aggressiveness > 2) {
				if (m_aggressiveness>18 && SpawnCops.SwatCar==false) {
					SpawnCops.instance.StartCoroutine(SpawnCops.instance.RequestSwat());
				}
				for (int i = SpawnCops.SpecialCops.Count; i < 2; i++) {
					int type=0;
					// Tier is clamped to 0..5 and shifted down one, so Tier 3 asks for type 2 and
					// Tier 0 for -1.
					type =Mathf.Clamp(CP.Tier,0,5)-1;
					SpawnCops.instance.StartCoroutine(SpawnCops.instance.RequestSpecialCop(type));
				}
				// CancelInvoke drops any earlier repeat before a new one spawns roadblocks at once
				// and then every 0.1 s.
				CancelInvoke();
				InvokeRepeating("SpawnRoadblock",0,0.1f);
			}
		}
		
	}

	void OnDisable() {
		m_Escaped=false;
		m_isEscaping=false;
		wanted=false;
		m_aggressiveness=0;
		ChaseManagers.Remove(this);
		ArrestAttempters.Clear();
		Pursuers.Clear();
		if (m_isPlayer) {
			isPlayerWanted=false;
		}
		CancelInvoke();
	}

	public int aggressiveness {
		get { return m_aggressiveness; }
		set {
			m_aggressiveness= value;
			updateLevel();
		}
	}

	/// <summary>
	/// Recomputes aggressiveness as whole 15 s steps without calling updateLevel, so 47 s gives 3
	/// with no spawns.
	/// </summary>
	public float ChaseTime {
		get { return m_time; }
		set {
			m_time = value;
			m_aggressiveness=Mathf.FloorToInt(m_time/15);
		}
	}

	/// <summary>
	/// The startedStop guard lets only one call run while FixedUpdate restarts this every step;
	/// later calls just wait a frame. After one second the component disables itself, and OnDisable
	/// clears the chase state.
	/// </summary>
	public IEnumerator StopChase() {
		if (!startedStop) {
			startedStop=true;
			if (m_isPlayer) {
				ChaseChallenge.Escape(m_time,m_ChaseUI.fine);
			}
			CancelInvoke();
			m_Escaped=true;
			m_isEscaping=true;
			yield return new WaitForSeconds(1f);
			startedStop=false;
			enabled=false;
		} else {
			yield return new WaitForEndOfFrame();
		}
	}
	public void StopBusted() {
		CancelInvoke();
		m_Busted = false;
		enabled=false;
	}

	void OnDestroy() {
		if (m_isPlayer) {
			m_Player=null;
		}
	}

	/// <summary>
	/// Blocks busting for the given seconds, then restores the previous canBust value.
	/// </summary>
	public IEnumerator canBustSet(float time) {
		bool oldState=canBust;
		canBust=false;
		yield return new WaitForSeconds(time);
		canBust=oldState;
	}

	/// <summary>
	/// The spike-strip chance grows from 0 to 1/3 as aggressiveness goes 0..16; otherwise concrete
	/// has up to a 1/2 chance. At 8 that is 1/6 spikes, then 1/4 concrete.
	/// </summary>
	void SpawnRoadblock() {
		bool regularroadblock = Random.value > Mathf.Lerp(0f,2f/6f,aggressiveness/16f);
		if (regularroadblock) {
			if (Random.value < Mathf.Lerp(0f,0.5f,aggressiveness/16f)) {
				RoadBlockSpawner.SpawnRoadblock(RoadBlockSpawner.RoadBlockType.Concrete);
			} else {
				RoadBlockSpawner.SpawnRoadblock(RoadBlockSpawner.RoadBlockType.Standard);
			}
		} else {
			RoadBlockSpawner.SpawnRoadblock(RoadBlockSpawner.RoadBlockType.SpikeStrip);
		}
	}

	/// <summary>
	/// m_chaseTimer advances only while no arrest is under way, so being pinned stalls escalation.
	/// </summary>
	void FixedUpdate() {
		m_time+=Time.fixedDeltaTime;
		if (m_chaseTimer>15) {
			m_aggressiveness++;
			updateLevel();
			m_chaseTimer=0;
		}
		m_isEscaping = Pursuers.Count==0 && canEscape;
		m_isArresting = (ArrestAttempters.Count>0 && CP.Enabled);
		if (m_isArresting) {
			m_ArrestTimer-=Time.fixedDeltaTime;
			if (m_ArrestTimer<0) {
				m_Busted = true;
			}
		} else {
			m_ArrestTimer+=Time.fixedDeltaTime;
			if (m_ArrestTimer>3) {
				m_ArrestTimer=3;
			}
			m_chaseTimer+=Time.fixedDeltaTime;
		}
		if (m_isEscaping) {
			m_EscapeTimer-=Time.fixedDeltaTime;
			if (m_EscapeTimer<0) {
				m_Escaped=true;
			}
		} else {
			m_EscapeTimer=10;
		}
		if (m_Escaped) {
			StartCoroutine(StopChase());
		}
		// canBust is cleared so the car is disabled and the player fail sequence started only
		// once.
		if (m_Busted && canBust) {
			canBust=false;
			CP.Enabled=false;
			if (m_isPlayer) {
				EndChase.Fail();
			}
		}
	}

}
