/*
 * Saves a snapshot of the open-world session into PlayerPrefs and ArrayPrefs keys, and rebuilds
 * that snapshot after a direct load. LoadDirect sets loadDirect, starts loading the menu scene,
 * shows a loading screen and pauses audio. When scenes finish loading, OnLevelWasLoaded moves on
 * from the menu to the open world and then restores traffic, parked cars, police, chase and race
 * state from the keys that Save wrote. Save and the restore code share a key scheme: a count key
 * plus keys indexed 0 to count-1, so changing one side means changing the other. The static
 * CanSave stays false during a restore so that Save cannot write a half-built world.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Scene component whose Start publishes it through the static instance that Save reads.
/// </summary>
public class PersistentWorld : MonoBehaviour {

	/// <summary>
	/// Prefab instantiated by LoadDirect as the loading screen; the copy is kept in screen until
	/// the restore finishes.
	/// </summary>
	public GameObject LoadingScreen;
	void Start()
	{
		// Save reads instance.screen, so instance must be set before the first Save call.
		instance = this;
	}
	/// <summary>
	/// True from LoadDirect until the gameplay restore completes; it selects the restore branch in
	/// OnLevelWasLoaded.
	/// </summary>
	public bool loadDirect = false;
	
	/// <summary>
	/// The live loading-screen copy. Save returns early while it exists, and the restore destroys
	/// it once it is done.
	/// </summary>
	protected GameObject screen;
	
	/// <summary>
	/// Starts a direct load. The menu scene is requested first, and OnLevelWasLoaded then chains on
	/// to the open world.
	/// </summary>
	public void LoadDirect()
	{
		loadDirect = true;
		MusicPlayer.fadeOut();
		SceneManager.LoadSceneAsync("Menu");
		screen = Instantiate<GameObject>(LoadingScreen);
		AudioListener.pause = true;
	}
	
	/// <summary>
	/// Gate for Save. It is cleared at the start of every scene load and set again only once that
	/// scene's state has been restored or its time has been read.
	/// </summary>
	private static bool CanSave = false;
	/// <summary>
	/// Coroutine version of Unity's scene-loaded callback. With loadDirect set it walks through two
	/// scene loads, otherwise it only reads the saved time of day.
	/// </summary>
	IEnumerator OnLevelWasLoaded(int level)
	{
		// Cleared first so that an application pause or quit during the yields below cannot save a
		// partly restored world.
		CanSave = false;
		if(loadDirect)
		{
			//While the game is loading
			SkyDust.CanStart = false;
			AudioManager.CanPlayClips = false;
			
			//If we're about to load the open world
			if(level == SpawnPlayer.menuID)
			{
				// Disables every UI Selectable so the menu cannot be used while the open world
				// loads in its place.
				Selectable[] _Selection = FindObjectsOfType<Selectable>();
				for(int i = 0; i < _Selection.Length; i ++)
				{
					_Selection[i].enabled = false;
				}
				SceneManager.LoadSceneAsync("OpenWorld");
				// Waits until the end of the frame before destroying the music player that fadeOut
				// was called on in LoadDirect.
				yield return new WaitForEndOfFrame();
				if(MusicPlayer.instance)
				{
					Destroy(MusicPlayer.instance.gameObject);
				}
				//And nothing else
			}
			else if(level == SpawnPlayer.GameplayID)
			{
				yield return new WaitForEndOfFrame();
				// Time of day falls back to 300 when no "Time" key was ever saved.
				DaylightCycle.instance.time = PlayerPrefs.GetFloat("Time",300);
				
				//While pause menu is null
				while(true)
				{
					if(PauseMenuHandler.Enabled)
					{
						break;
					}
					yield return null;
				}
				
				// The loop above yields one frame at a time until the pause menu reports Enabled.
				// The game is then paused while the saved state is applied.
				PauseMenuHandler.pauseMenuHandler.Pause();
				//if it's enabled, pause the game
				
				bool race = PlayerPrefs.GetInt("Race",-1) >= 0;
				
				//load arrest scene and additive race scene
				if(!ArrayPrefs.GetBool("Busted"))
				{
					//skip this if busted
					
					
					int trafficCount = PlayerPrefs.GetInt("Traffic Count");
					// FindObjectsOfTypeAll also returns inactive objects, so waypoints are found
					// even if they are disabled. The same array is reused later for inactive cops.
					WaypointTraffic[] trafficWaypoints = Resources.FindObjectsOfTypeAll<WaypointTraffic>();
					// Rebuilds each saved traffic car by taking a pooled car of the same carType
					// and putting it back at its saved transform, speed and waypoint.
					for(int i = 0; i < trafficCount; i ++)
					{
						int car = PlayerPrefs.GetInt("Traffic Type_" + i);
						TrafficCar _Car = null;
						// Takes the first pooled car whose carType matches. Because each used car
						// is removed from the pool below, two saved cars of the same type get
						// different pool entries.
						for(int j = 0; j <  TrafficPool.PooledObjects.Count; j ++)
						{
							_Car = TrafficPool.PooledObjects[j].GetComponent<TrafficCar>();
							if(_Car.carType != car)
							{
								_Car = null;
							}
							else
							{
								break;
							}
						}
						// If the pool holds no car of that type, this entry is skipped and the
						// rest of its saved keys are ignored.
						if(!_Car)
						{
							Debug.LogError("No car found!");
							continue;
						}
						
						// ForceSpawn stays true while the car is set up and is cleared once its
						// body is active.
						_Car.ForceSpawn = true;
						
						Transform waypoint = null;
						Vector3 pos = ArrayPrefs.GetVector3("Traffic Waypoint_" + i);
						// A waypoint matches when it lies within about 0.45 units of the saved
						// position (squared distance under 0.2). There is no break, so the last
						// match wins. If nothing matches, waypoint stays null and is passed on as
						// null.
						for(int j = 0; j < trafficWaypoints.Length; j ++)
						{
							if((trafficWaypoints[j].transform.position-pos).sqrMagnitude < 0.2f)
							{
								waypoint = trafficWaypoints[j].transform;
							}
						}
						
						if(waypoint == null)
						{
							Debug.Log("wat");
						}
						
						_Car.NewTarget(new WaypointTraffic.Params(null, PlayerPrefs.GetFloat("Traffic SpeedLimit_" + i), waypoint, true));
						// Taking the car out of the pool keeps the inner search from picking it
						// again for a later saved entry.
						TrafficPool.PooledObjects.Remove(_Car.gameObject);
						_Car.transform.position = ArrayPrefs.GetVector3("Traffic Position_" + i);
						_Car.transform.eulerAngles = ArrayPrefs.GetVector3("Traffic Rotation_" + i);
						
						Rigidbody _R = _Car.GetComponent<Rigidbody>();
						_R.velocity = ArrayPrefs.GetVector3("Traffic Velocity_" + i);
						_R.angularVelocity = ArrayPrefs.GetVector3("Traffic Angular Velocity_" + i);
						
						_Car.CurrentSpeed = PlayerPrefs.GetFloat("Traffic Speed_" + i);
						_Car.isWrecked = ArrayPrefs.GetBool("Traffic Wrecked_" + i);
						
						_Car.gameObject.SetActive(true);
						_Car.transform.parent = TrafficPool.SpawnedStorer;
						
						_Car.MainBody.SetActive(true);
						
						_Car.ForceSpawn = false;
						int color = PlayerPrefs.GetInt("Traffic Color_" + i);
						// Save writes -1 for cars without a ColorChooser, so those keep their
						// default colour.
						if(color >= 0)
						{
							_Car.GetComponent<ColorChooser>().CurrentColor = color;
						}
						
					}
					
					// Parked cars are stored by their index in ParkedCars.instance.Cars, and that
					// index picks the prefab to instantiate here.
					int parkedCount = PlayerPrefs.GetInt("Parked Count");
					for(int i = 0; i < parkedCount; i ++)
					{
						int car = PlayerPrefs.GetInt("Parked Type_" + i);
						GameObject toInstantiate = ParkedCars.instance.Cars[car];
						GameObject _Car = Instantiate(toInstantiate);
						// The prefab's name replaces the "(Clone)" name, because Save finds the
						// type index by matching this name against the prefab names.
						_Car.name = toInstantiate.name;
						toInstantiate = null;
						if(_Car == null)
						{
							Debug.LogError("Wat");
						}
						_Car.transform.position = ArrayPrefs.GetVector3("Parked Position_" + i);
						_Car.transform.eulerAngles = ArrayPrefs.GetVector3("Parked Rotation_" + i);
						_Car.SetActive(true);
						ParkedCarSpawner.AddSpawnedCar(_Car);
						Rigidbody _R = _Car.GetComponent<Rigidbody>();
						_R.velocity = ArrayPrefs.GetVector3("Parked Velocity_" + i);
						_R.angularVelocity = ArrayPrefs.GetVector3("Parked Angular Velocity_" + i);
						int color = PlayerPrefs.GetInt("Parked Color_" + i);
						if(color >= 0)
						{
							_Car.GetComponent<ColorChooser>().CurrentColor = color;
						}
					}
					// Parked police work the same way, but index into ParkedCars.instance.Police
					// and store no colour.
					parkedCount = PlayerPrefs.GetInt("Parked Police Count");
					for(int i = 0; i < parkedCount; i ++)
					{
						int car = PlayerPrefs.GetInt("Parked Police Type_" + i);
						GameObject toInstantiate = ParkedCars.instance.Police[car];
						GameObject _Car = Instantiate(toInstantiate);
						_Car.name = toInstantiate.name;
						toInstantiate = null;
						if(_Car == null)
						{
							Debug.LogError("Wat");
						}
						_Car.transform.position = ArrayPrefs.GetVector3("Parked Police Position_" + i);
						_Car.transform.eulerAngles = ArrayPrefs.GetVector3("Parked Police Rotation_" + i);
						_Car.SetActive(true);
						ParkedCarSpawner.AddSpawnedPolice(_Car);
						Rigidbody _R = _Car.GetComponent<Rigidbody>();
						_R.velocity = ArrayPrefs.GetVector3("Parked Police Velocity_" + i);
						_R.angularVelocity = ArrayPrefs.GetVector3("Parked Police Angular Velocity_" + i);
					}
					
					// A wanted player gets a new ChaseManager. Its timers, aggressiveness and the
					// UI fine are then set through ChaseManager.player.
					if(ArrayPrefs.GetBool("Player Wanted",false))
					{
						CarPhysics.Player.gameObject.AddComponent<ChaseManager>();
						ChaseManager cManager = ChaseManager.player;
						cManager.ChaseTime = PlayerPrefs.GetFloat("Player Chase Time");
						cManager.ArrestTimer = PlayerPrefs.GetFloat("Player Arrest Time");
						cManager.EscapeTimer = PlayerPrefs.GetFloat("Player Escape Time");
						cManager.aggressiveness = PlayerPrefs.GetInt("Player Chase Aggression");
						ChaseUI.instance.fine = PlayerPrefs.GetInt("Fine");
					}
					
					if(ArrayPrefs.GetBool("Player Hood",false))
					{
						CarPhysics.Player.GetComponentInChildren<HoodAnimation>().isDamaged = true;
					}
					// Calls each MaterialChange's FixedUpdate directly once, so it runs now rather
					// than waiting for the next physics step.
					MaterialChange[] materialChanges = CarPhysics.Player.GetComponentsInChildren<MaterialChange>(true);
					for(int i = 0; i < materialChanges.Length; i ++)
					{
						materialChanges[i].FixedUpdate();
					}
					//Materials don't get saved but change anyway when damaged
					
					//AND RACING
					if(race)
					{
						// A split race loads two additive scenes, "RaceN" and "RaceNPart2", and
						// waits only for the second one. A plain race loads and waits for "RaceN"
						// alone.
						if(ArrayPrefs.GetBool("SplitScene",false))
						{
						SceneManager.LoadSceneAsync("Race" + PlayerPrefs.GetInt("Race"),LoadSceneMode.Additive);
						AsyncOperation raceLoad = SceneManager.LoadSceneAsync("Race" + PlayerPrefs.GetInt("Race") + "Part2",LoadSceneMode.Additive);
						while(!raceLoad.isDone)
						{
							yield return null;
						}
						}
						else
						{
							AsyncOperation raceLoad = SceneManager.LoadSceneAsync("Race" + PlayerPrefs.GetInt("Race"),LoadSceneMode.Additive);
							while(!raceLoad.isDone)
							{
								yield return null;
							}
						}
						
						
						// One more end-of-frame wait after the additive load, before
						// RaceInitializer.instance is read.
						yield return new WaitForEndOfFrame();
						RaceInitializer race_initializer = RaceInitializer.instance;
						race_initializer.RaceTime = PlayerPrefs.GetFloat("RaceTime");
						
						if(ArrayPrefs.GetBool("FinishedCountdown"))//so you can unpause if you weren't when you saved
						{
							race_initializer.CancelCountdowns();
						}
						
						//Player
						RaceProgress.player.progress = PlayerPrefs.GetInt("PlayerProgress");
						Vector3 pos = ArrayPrefs.GetVector3("PlayerTarget");
						// Race waypoints are matched within about 0.32 units of the saved target
						// (squared distance under 0.1), and the last match wins.
						RaceWaypoints[] RaceWaypoints = FindObjectsOfType<RaceWaypoints>();
						Transform waypoint = null;
						Transform waypoint2 = null;
						for(int j = 0; j < RaceWaypoints.Length; j ++)
						{
							if((RaceWaypoints[j].transform.position-pos).sqrMagnitude < 0.1f)
							{
								waypoint = RaceWaypoints[j].transform;
							}
						}
						// The player's restored progress point is passed in with SendMessage,
						// which calls SetProgressPointOverride on any component of that object
						// that has it.
						RaceProgress.player.SendMessage("SetProgressPointOverride",waypoint);
						
						CarPhysics.Player.attachedRigidbody.velocity = ArrayPrefs.GetVector3("SpawnVelocity");
						CarPhysics.Player.attachedRigidbody.angularVelocity = ArrayPrefs.GetVector3("SpawnAngularVelocity");
						
						//End player
						
						//Racers
						if(race_initializer.cars.Count > 1)
						{
							// Racers start at cars[1], so cars[0] is skipped. The keys are offset
							// by one: cars[1] reads "_0", cars[2] reads "_1", and so on, the same
							// as in Save.
							for(int i = 1; i < race_initializer.cars.Count; i ++)
							{
								int carID = i -1;
							RaceProgress _RacerProgress = race_initializer.cars[i].GetComponent<RaceProgress>();
							_RacerProgress.progress = PlayerPrefs.GetInt("RacerProgress_" + carID);
							pos = ArrayPrefs.GetVector3("RacerTarget_" + carID);
							Vector3 pos2 = ArrayPrefs.GetVector3("RacerProgressTarget_" + carID);
							
							for(int j = 0; j < RaceWaypoints.Length; j ++)
							{
								if((RaceWaypoints[j].transform.position-pos).sqrMagnitude < 0.1f)
								{
									waypoint = RaceWaypoints[j].transform;
								}
								if((RaceWaypoints[j].transform.position-pos2).sqrMagnitude < 0.1f)
								{
									waypoint2 = RaceWaypoints[j].transform;
								}
							}
							// waypoint and waypoint2 are declared outside this loop and are only
							// overwritten on a match. If a racer has no match, it keeps the
							// previous racer's waypoint.
							_RacerProgress.SendMessage("SetWaypointOverride",new RaceWaypoints.Params(waypoint.GetComponent<RaceWaypoints>(),null,PlayerPrefs.GetFloat("RacerSpeed_" + carID)));
							_RacerProgress.SendMessage("SetProgressPointOverride",waypoint2);
							
							
							race_initializer.cars[i].transform.position = ArrayPrefs.GetVector3("RacerPosition_" + carID);
							race_initializer.cars[i].attachedRigidbody.velocity = ArrayPrefs.GetVector3("RacerVelocity_" + carID);
							// CalculateInfo runs after the velocity is restored, and
							// ForceSetGearAndRPM runs after the rotation; active cops below use
							// the same order.
							race_initializer.cars[i].CalculateInfo();
							race_initializer.cars[i].attachedRigidbody.angularVelocity = ArrayPrefs.GetVector3("RacerAngularVelocity_" + carID);
							race_initializer.cars[i].transform.eulerAngles = ArrayPrefs.GetVector3("RacerRotation_" + carID);
							race_initializer.cars[i].ForceSetGearAndRPM();
							//RacerHealth
							CarDamage racerDamage = race_initializer.cars[i].GetComponent<CarDamage>();
							racerDamage.frontHealth = PlayerPrefs.GetFloat("RacerDamageFront_" + carID);
							racerDamage.backHealth = PlayerPrefs.GetFloat("RacerDamageBack_" + carID);
							racerDamage.rightHealth = PlayerPrefs.GetFloat("RacerDamageRight_" + carID);
							racerDamage.leftHealth = PlayerPrefs.GetFloat("RacerDamageLeft_" + carID);
							racerDamage.topHealth = PlayerPrefs.GetFloat("RacerDamageTop_" + carID);
							if(ArrayPrefs.GetBool("RacerTires_" + carID, false))
							{
								racerDamage.BlowTiresSet();
							}
							if(ArrayPrefs.GetBool("RacerWrecked_" + carID, false))
							{
								
								racerDamage.WreckCar();
							}
							if(ArrayPrefs.GetBool("RacerHoodDamage_" + carID, false))
							{
								racerDamage.GetComponentInChildren<HoodAnimation>(true).isDamaged = true;
							}
							
							materialChanges = racerDamage.GetComponentsInChildren<MaterialChange>(true);
							for(int j = 0; j < materialChanges.Length; j ++)
							{
								materialChanges[j].FixedUpdate();
							}
							//Materials don't get saved but change anyway when damaged
							RacerCustomizer _RC = race_initializer.cars[i].GetComponentInChildren<RacerCustomizer>();
							if(race_initializer != null)
							{
							// RacerSave is true only when Save found no Mat in the racer's
							// settings. Only then were the part, camber, colour and rim keys
							// written, so only then are they applied.
							if(ArrayPrefs.GetBool("RacerSave_" + carID)) //used for pursuit races
							{
								Debug.Log(_RC,_RC);
								//Body
								RacerCustomizer.CustomSettings toApply = new RacerCustomizer.CustomSettings
								{
									frontBumper = PlayerPrefs.GetInt("RacerFrontBumper_" + carID),
									rearBumper = PlayerPrefs.GetInt("RacerRearBumper_" + carID),
									hood = PlayerPrefs.GetInt("RacerHood_" + carID),
									spoiler = PlayerPrefs.GetInt("RacerSpoiler_" + carID),
									side = PlayerPrefs.GetInt("RacerSide_" + carID),
									camber = PlayerPrefs.GetFloat("RacerCamber_" + carID),
									rideHeight = PlayerPrefs.GetFloat("RacerRideHeight_" + carID),
									materialType = PlayerPrefs.GetInt("RacerMaterialType_" + carID),
									mainColor = ArrayPrefs.GetColor("RacerColor0_" + carID),
									secondaryColor = ArrayPrefs.GetColor("RacerColor1_" + carID),
									WheelType = PlayerPrefs.GetInt("RacerRim_" + carID),
								};
								
								_RC.Customize(toApply);
							}
							}
						}
						}
					}
					
					// Each chasing cop is found by its saved prefab name, first among copPrefabs
					// and then among specialPrefabs.
					int activeCops = PlayerPrefs.GetInt("Active Cop Count");
					for(int i = 0; i < activeCops; i ++)
					{
						GameObject toSpawn = null;
						string prefabName = PlayerPrefs.GetString("Active Cop Name_" + i);
						// There is no break, so if several prefabs share a name the last one wins.
						for(int j = 0; j < SpawnCops.instance.copPrefabs.Length; j ++)
						{
							if(SpawnCops.instance.copPrefabs[j].name.Equals(prefabName))
							{
								toSpawn = SpawnCops.instance.copPrefabs[j];
							}
						}
						if(toSpawn == null)
						{
							for(int j = 0; j < SpawnCops.instance.specialPrefabs.Length; j ++)
							{
								if(SpawnCops.instance.specialPrefabs[j].name.Equals(prefabName))
								{
									toSpawn = SpawnCops.instance.specialPrefabs[j];
								}
							}
						}
						
						// A name found in neither array is treated as the SWAT car, and SwatPrefab
						// is spawned for it.
						bool isSwat = toSpawn == null;
						if(isSwat)
						{
							toSpawn = SpawnCops.instance.SwatPrefab;
						}
						if(toSpawn == null)
						{
							Debug.LogError("Police prefab is null");
						}
						GameObject _SpawnedPolice = Instantiate(toSpawn);
						Debug.Log(_SpawnedPolice,_SpawnedPolice);
						
						// Non-SWAT cops go back into StandardCops or SpecialCops according to the
						// saved flag, which Save sets from StandardCops.Contains.
						if(isSwat)
						{
							SpawnCops.SwatCar = _SpawnedPolice;
						}
						else if(ArrayPrefs.GetBool("Active Cop Type_" + i))
						{
							SpawnCops.StandardCops.Add(_SpawnedPolice);
						}
						else
						{
							SpawnCops.SpecialCops.Add(_SpawnedPolice);
						}
						
						_SpawnedPolice.transform.position = ArrayPrefs.GetVector3("Active Cop Position_" + i);
						_SpawnedPolice.transform.eulerAngles = ArrayPrefs.GetVector3("Active Cop Rotation_" + i);
						
						ChaseAI _Ai = _SpawnedPolice.GetComponent<ChaseAI>();
						
						CarPhysics toChase = null;
						Vector3 targetPos = ArrayPrefs.GetVector3("Active Cop Target_" + i);
						// The chase target is the first car within about 0.32 units of the saved
						// target position. If none is there, the player becomes the target.
						for(int j = 0; j < CarPhysics.AllCars.Count; j ++)
						{
							if((CarPhysics.AllCars[j].transform.position - targetPos).sqrMagnitude < 0.1f)
							{
								toChase = CarPhysics.AllCars[j];
								break;
							}
						}	
						
						if(toChase == null)
						{
							Debug.Log("wat",_SpawnedPolice);
							toChase = CarPhysics.Player;
						}
						
						_SpawnedPolice.transform.parent = TrafficPool.SpawnedStorer;
						
						TrafficCop _Traffic = _SpawnedPolice.GetComponent<TrafficCop>();
						
						
						_Traffic.ChaseTarget(toChase);
						
						CarPhysics _CCP = _SpawnedPolice.GetComponent<CarPhysics>();
						Rigidbody _R = _SpawnedPolice.GetComponent<Rigidbody>();
						_R.velocity = ArrayPrefs.GetVector3("Active Cop Velocity_" + i);
						// Velocity is set before CalculateInfo and ForceSetGearAndRPM, and angular
						// velocity after them, in the same order as for racers.
						_CCP.CalculateInfo();
						_CCP.ForceSetGearAndRPM();
						_R.angularVelocity = ArrayPrefs.GetVector3("Active Cop Angular Velocity_" + i);
						
						
						CarDamage _CD = _CCP.GetComponent<CarDamage>();
						// Health, tyres, wreck and hood are restored only for cops that have a
						// CarDamage component.
						if(_CD)
						{
						_CD.currentHealth = PlayerPrefs.GetFloat("Active Cop Health_" + i);
						_CD.backHealth = PlayerPrefs.GetFloat("Active Cop Back Health_" + i);
						_CD.frontHealth = PlayerPrefs.GetFloat("Active Cop Front Health_" + i);
						_CD.leftHealth = PlayerPrefs.GetFloat("Active Cop Left Health_" + i);
						_CD.rightHealth = PlayerPrefs.GetFloat("Active Cop Right Health_" + i);
						_CD.topHealth = PlayerPrefs.GetFloat("Active Cop Top Health_" + i);
						materialChanges = _CCP.GetComponentsInChildren<MaterialChange>(true);
						for(int j = 0; j < materialChanges.Length; j ++)
						{
							materialChanges[j].FixedUpdate();
						}
						//Materials don't get saved but change anyway when damaged
						if(ArrayPrefs.GetBool("Active Cop Tires_" + i, false))
						{
							_CD.BlowTiresSet();
						}
						if(ArrayPrefs.GetBool("Active Cop Wrecked_" + i, false))
						{
							_CD.WreckCar();
						}
						if(ArrayPrefs.GetBool("Active Cop Hood_" + i))
						{
							_SpawnedPolice.GetComponentInChildren<HoodAnimation>(true).isDamaged = true;
						}
						
						}
					}
					
					// Cops that were not chasing are rebuilt as traffic: they get a waypoint
					// target, speed and wreck state, but no damage values.
					int inactiveCopCount = PlayerPrefs.GetInt("Inactive Cop Count");
					for(int i = 0; i < inactiveCopCount; i ++)
					{
						GameObject toSpawn = null;
						string prefabName = PlayerPrefs.GetString("Inactive Cop Name_" + i);
						for(int j = 0; j < SpawnCops.instance.copPrefabs.Length; j ++)
						{
							if(SpawnCops.instance.copPrefabs[j].name.Equals(prefabName))
							{
								toSpawn = SpawnCops.instance.copPrefabs[j];
							}
						}
						
						if(toSpawn == null)
						{
							for(int j = 0; j < SpawnCops.instance.specialPrefabs.Length; j ++)
							{
								if(SpawnCops.instance.specialPrefabs[j].name.Equals(prefabName))
								{
									toSpawn = SpawnCops.instance.specialPrefabs[j];
								}
							}
						}
						
						bool isSwat = toSpawn == null;
						if(isSwat)
						{
							toSpawn = SpawnCops.instance.SwatPrefab;
						}
						Debug.Log(prefabName);
						if(toSpawn == null)
						{
							Debug.LogError("Police prefab is null");
						}
						GameObject _SpawnedPolice = Instantiate(toSpawn);
						if(isSwat)
						{
							SpawnCops.SwatCar = _SpawnedPolice;
						}
						else if(ArrayPrefs.GetBool("Inactive Cop Type_" + i))
						{
							SpawnCops.StandardCops.Add(_SpawnedPolice);
						}
						else
						{
							SpawnCops.SpecialCops.Add(_SpawnedPolice);
						}
						
						TrafficCar tCar = _SpawnedPolice.GetComponent<TrafficCar>();
						
						tCar.ForceSpawn = true;
						
						Transform waypoint = null;
						Vector3 pos = ArrayPrefs.GetVector3("Inactive Cop Waypoint_" + i);
						// Uses the same waypoint matching as traffic cars, within about 0.45 units
						// with the last match winning.
						for(int j = 0; j < trafficWaypoints.Length; j ++)
						{
							if((trafficWaypoints[j].transform.position-pos).sqrMagnitude < 0.2f)
							{
								waypoint = trafficWaypoints[j].transform;
							}
						}
						
						if(waypoint == null)
						{
							Debug.Log("wat");
						}
						
						tCar.NewTarget(new WaypointTraffic.Params(null, PlayerPrefs.GetFloat("Inactive Cop SpeedLimit_" + i), waypoint, true));
						// Placed after NewTarget, which turns the car to face its waypoint, as for traffic above.
						_SpawnedPolice.transform.position = ArrayPrefs.GetVector3("Inactive Cop Position_" + i);
						_SpawnedPolice.transform.eulerAngles = ArrayPrefs.GetVector3("Inactive Cop Rotation_" + i);
						tCar.CurrentSpeed = PlayerPrefs.GetFloat("Inactive Cop Speed_" + i);
						tCar.isWrecked = ArrayPrefs.GetBool("Inactive Cop Wrecked_" + i);
						
						tCar.transform.parent = TrafficPool.SpawnedStorer;
						
						tCar.MainBody.SetActive(true);
						tCar.ForceSpawn = false;
						
						Rigidbody _R = _SpawnedPolice.GetComponent<Rigidbody>();
						_R.velocity = ArrayPrefs.GetVector3("Inactive Cop Velocity_" + i);
						_R.angularVelocity = ArrayPrefs.GetVector3("Inactive Cop Angular Velocity_" + i);
					}
				}
				
				//AND OTHERS
				RefillNitro.RestoreNitro();
				// The helpers from here on run whether or not the player was busted.
				Helicopter.InitializeHelicopter();
				RoadBlockSpawner.restoreRoadblock();
				
				SkyDust.CanStart = true;
				
				yield return new WaitForEndOfFrame();
				//ALL DONE
				Destroy(this.screen);
				loadDirect = false;
				CarPhysics.Player.ForceSetGearAndRPM();
				//Sync with ground
				if(race && !ArrayPrefs.GetBool("FinishedCountdown"))
				{
					// A race saved before its countdown finished is resumed unpaused with
					// timeScale 1. In every other case the game stays paused after loading.
					Time.timeScale = 1;
					PauseMenuHandler.pauseMenuHandler.ForceUnPause();
				}
				// Each ActionCamera, including inactive ones, is aligned to the player's restored
				// velocity.
				ActionCamera[] cameras = Resources.FindObjectsOfTypeAll<ActionCamera>();//this is to fix an action camera bug
				
				for(int i = 0; i < cameras.Length; i ++)
				{
					cameras[i].ForceSetRotation(CarPhysics.Player.attachedRigidbody.velocity);
				}
				// From here on Save may write again, even though the wait below still holds clip
				// playback back.
				CanSave = true;
			
				// Clips are allowed to play again only after the next physics step.
				yield return new WaitForFixedUpdate();
				AudioManager.CanPlayClips = true;
			}
		}
		else if(level == SpawnPlayer.GameplayID || level == SpawnPlayer.debugID)
		{
			// A normal load into gameplay or debug restores only the time of day, after waiting
			// for the end of the frame.
			yield return new WaitForEndOfFrame();
			DaylightCycle.instance.time = PlayerPrefs.GetFloat("Time",300);
			CanSave = true;
		}
	}
	
	public static PersistentWorld instance = null;
	
	/// <summary>
	/// Both quit and pause go through Save, so the guards inside Save decide whether anything is
	/// written.
	/// </summary>
	void OnApplicationQuit()
	{
		PersistentWorld.Save();
	}
	
	void OnApplicationPause()
	{
	
		PersistentWorld.Save();
	}
	
    //shit that saves the game is here
	public static void Save()
	{ 
		// In the tutorial, only "In Garage" is set, so nothing from the world is saved.
		if(InitializeGame.inTutorial)
		{
			ArrayPrefs.SetBool("In Garage",true);
			return;
		}
		
		// Stops if there is no player transform or if a loading screen still exists. This reads
		// instance, so it needs Start to have run.
		if(!CarPhysics.PlayerTransform || instance.screen)
		{
			return;
		}
		
		if(!CanSave)
		{
			return;
		}
		if(TestZone.isTest)
		{
			return;
		}
		
		// The player's spawn transform, motion and damage are written only when the player is not
		// in the garage.
		if(!ArrayPrefs.GetBool("In Garage"))
		{
			ArrayPrefs.SetVector3("SpawnPosition", CarPhysics.PlayerTransform.position);
			ArrayPrefs.SetVector3("SpawnRotation", CarPhysics.PlayerTransform.eulerAngles);
			ArrayPrefs.SetVector3("SpawnVelocity", CarPhysics.Player.attachedRigidbody.velocity);
			ArrayPrefs.SetVector3("SpawnAngularVelocity", CarPhysics.Player.attachedRigidbody.angularVelocity);
			CarDamage.SavePlayer();
		}
		
		HoodAnimation playerHood = CarPhysics.Player.GetComponentInChildren<HoodAnimation>(true);
		if(playerHood != null)
		{
			ArrayPrefs.SetBool("Player Hood",playerHood.isDamaged);
		}
		else
		{
			ArrayPrefs.SetBool("Player Hood",false);
		}
		//Essential Part
		
		//WOAH ACTUAL SAVING !
		RefillNitro.SaveNitro();
		
		Train.SaveTrains();
		
		
		
		// carCount counts only the cars actually saved, so the keys stay 0 to count-1 with no
		// gaps. For example, if the second of three cars has carType -1, the other two are saved
		// as "_0" and "_1" with a count of 2.
		int carCount = 0;
		for(int i = 0; i < TrafficCar.allCars.Count; i ++)
		{
			TrafficCar currentCar = TrafficCar.allCars[i];
			// Cars with carType -1, or with no Target, are skipped because the restore needs a
			// type to pick a pooled car and a waypoint to aim it at.
			if(currentCar.carType == -1)
			{
				continue;
			}
			if(!currentCar.Target)
			{
				continue;
			}
			
			PlayerPrefs.SetInt("Traffic Type_" + carCount, currentCar.carType);
			ArrayPrefs.SetVector3("Traffic Position_"  + carCount, currentCar.transform.position);
			ArrayPrefs.SetVector3("Traffic Rotation_" + carCount, currentCar.transform.eulerAngles);
			PlayerPrefs.SetFloat("Traffic Speed_" + carCount, currentCar.CurrentSpeed);
			PlayerPrefs.SetFloat("Traffic SpeedLimit_" + carCount, currentCar.speedLimit);
			Rigidbody currentRigidbody = currentCar.GetComponent<Rigidbody>();
			ArrayPrefs.SetVector3("Traffic Velocity_" + carCount, currentRigidbody.velocity);
			ArrayPrefs.SetVector3("Traffic Angular Velocity_" + carCount, currentRigidbody.angularVelocity);
			ArrayPrefs.SetBool("Traffic Wrecked_" + carCount, currentCar.isWrecked);
			ArrayPrefs.SetVector3("Traffic Waypoint_" + carCount, currentCar.Target.position);
			
			ColorChooser _CC = currentCar.gameObject.GetComponent<ColorChooser>();
			if(_CC)
			{
				PlayerPrefs.SetInt("Traffic Color_" + carCount, _CC.CurrentColor);
			}
			else
			{
				PlayerPrefs.SetInt("Traffic Color_" + carCount, -1);
			}
				
			carCount ++;
		}
		// The count is written after the loop, so it matches the number of indexed entries.
		PlayerPrefs.SetInt("Traffic Count",carCount);
		
		
		List<GameObject> parkedCars = ParkedCarSpawner.AllSpawnedCars;
		PlayerPrefs.SetInt("Parked Count",parkedCars.Count);
		// Parked lists are saved by list index; a car whose name matches no prefab keeps its old
		// "Parked Type" key.
		for(int i = 0; i < parkedCars.Count; i ++)
		{
			GameObject _Car = parkedCars[i];
			// The type is the index of the prefab whose name equals the car's name. This works
			// because the restore renames each copy to its prefab's name.
			for(int j = 0; j < ParkedCars.instance.Cars.Length; j ++)
			{
				if(_Car.name.Equals(ParkedCars.instance.Cars[j].name))
				{
					PlayerPrefs.SetInt("Parked Type_" + i, j);
				}
			}
			ArrayPrefs.SetVector3("Parked Position_" + i, _Car.transform.position);
			ArrayPrefs.SetVector3("Parked Rotation_" + i, _Car.transform.eulerAngles);
			Rigidbody _CR = _Car.GetComponent<Rigidbody>();
			ArrayPrefs.SetVector3("Parked Velocity_" + i, _CR.velocity);
			ArrayPrefs.SetVector3("Parked Angular Velocity_" + i, _CR.angularVelocity);
			
			ColorChooser _CC = _Car.GetComponent<ColorChooser>();
			if(_CC)
			{
				PlayerPrefs.SetInt("Parked Color_" + i, _CC.CurrentColor);
			}
			else
			{
				PlayerPrefs.SetInt("Parked Color_" + i, -1);
			}
		}
		
		parkedCars = ParkedCarSpawner.AllSpawnedPolice;
		PlayerPrefs.SetInt("Parked Police Count",parkedCars.Count);
		for(int i = 0; i < parkedCars.Count; i ++)
		{
			GameObject _Car = parkedCars[i];
			for(int j = 0; j < ParkedCars.instance.Police.Length; j ++)
			{
				if(_Car.name.Equals(ParkedCars.instance.Police[j].name))
				{
					PlayerPrefs.SetInt("Parked Police Type_" + i, j);
				}
			}
			ArrayPrefs.SetVector3("Parked Police Position_" + i, _Car.transform.position);
			ArrayPrefs.SetVector3("Parked Police Rotation_" + i, _Car.transform.eulerAngles);
			Rigidbody _CR = _Car.GetComponent<Rigidbody>();
			ArrayPrefs.SetVector3("Parked Police Velocity_" + i, _CR.velocity);
			ArrayPrefs.SetVector3("Parked Police Angular Velocity_" + i, _CR.angularVelocity);
		}
		parkedCars.Clear();
		parkedCars = null;
		
		Helicopter.SaveHelicopter();
		
		RoadBlockSpawner.saveRoadBlock();
		
		// FindObjectsOfTypeAll also returns prefab assets and disabled objects, and the
		// activeInHierarchy check skips both.
		TrafficCop[] traffic = Resources.FindObjectsOfTypeAll<TrafficCop>();
		int inactiveCopCount = 0;
		int ActiveCopCount = 0;
		for(int i = 0; i < traffic.Length; i ++)
		{
			if(!traffic[i].gameObject.activeInHierarchy)
			{
				continue;
			}
			
			// Chasing cops are saved under "Active Cop" keys with their damage and chase target.
			// The others go under "Inactive Cop" keys with their traffic waypoint, and those
			// without a Target are skipped.
			if(traffic[i].isChasing)
			{
				// Removing "(Clone)" gives back the prefab name that the restore looks up in
				// copPrefabs and specialPrefabs.
				PlayerPrefs.SetString("Active Cop Name_" + ActiveCopCount, traffic[i].gameObject.name.Replace("(Clone)",string.Empty).Trim());
				Rigidbody _CR = traffic[i].GetComponent<Rigidbody>();
				ChaseAI _AI = traffic[i].GetComponent<ChaseAI>();
				ArrayPrefs.SetVector3("Active Cop Position_" + ActiveCopCount, traffic[i].transform.position);
				ArrayPrefs.SetVector3("Active Cop Rotation_" + ActiveCopCount, traffic[i].transform.eulerAngles);
				ArrayPrefs.SetVector3("Active Cop Velocity_" + ActiveCopCount, _CR.velocity);
				ArrayPrefs.SetVector3("Active Cop Angular Velocity_" + ActiveCopCount, _CR.angularVelocity);
				// Only the target's position is saved, and the restore finds the car nearest to it
				// again.
				ArrayPrefs.SetVector3("Active Cop Target_" + ActiveCopCount, _AI.Target.transform.position);
				
				ArrayPrefs.SetBool("Active Cop Type_" + ActiveCopCount, SpawnCops.StandardCops.Contains(traffic[i].gameObject));
				CarDamage _CD = traffic[i].GetComponent<CarDamage>();
				PlayerPrefs.SetFloat("Active Cop Health_" + ActiveCopCount, _CD.currentHealth);
				PlayerPrefs.SetFloat("Active Cop Top Health_" + ActiveCopCount, _CD.topHealth);
				PlayerPrefs.SetFloat("Active Cop Left Health_" + ActiveCopCount, _CD.leftHealth);
				PlayerPrefs.SetFloat("Active Cop Right Health_" + ActiveCopCount, _CD.rightHealth);
				PlayerPrefs.SetFloat("Active Cop Front Health_" + ActiveCopCount, _CD.frontHealth);
				PlayerPrefs.SetFloat("Active Cop Back Health_" + ActiveCopCount, _CD.backHealth);
				ArrayPrefs.SetBool("Active Cop Tires_" + ActiveCopCount, _CD.TiresBlown);
				ArrayPrefs.SetBool("Active Cop Wrecked_" + ActiveCopCount, _CD.isWrecked);
				HoodAnimation _HoodAnimation = traffic[i].GetComponentInChildren<HoodAnimation>();
				if(_HoodAnimation != null)
				{
					ArrayPrefs.SetBool("Active Cop Hood_" + ActiveCopCount,_HoodAnimation.isDamaged);
				}
				else
				{
					ArrayPrefs.SetBool("Active Cop Hood_" + ActiveCopCount,false);
				}
				ActiveCopCount ++;
			}
			else
			{
				TrafficCar _TC = traffic[i].GetComponent<TrafficCar>();
				if(!_TC.Target)
				{
					continue;
				}
				PlayerPrefs.SetString("Inactive Cop Name_" + inactiveCopCount, traffic[i].gameObject.name.Replace("(Clone)",string.Empty).Trim());
				ArrayPrefs.SetVector3("Inactive Cop Position_" + inactiveCopCount, _TC.transform.position);
				ArrayPrefs.SetVector3("Inactive Cop Rotation_" + inactiveCopCount, _TC.transform.eulerAngles);
				PlayerPrefs.SetFloat("Inactive Cop Speed_" + inactiveCopCount, _TC.CurrentSpeed);
				PlayerPrefs.SetFloat("Inactive Cop SpeedLimit_" + inactiveCopCount, _TC.speedLimit);
				Rigidbody _CR = _TC.GetComponent<Rigidbody>();
				ArrayPrefs.SetVector3("Inactive Cop Velocity_" + inactiveCopCount, _CR.velocity);
				ArrayPrefs.SetVector3("Inactive Cop Angular Velocity_" + inactiveCopCount, _CR.angularVelocity);
				Debug.Log(_TC.isWrecked,_TC);
				ArrayPrefs.SetBool("Inactive Cop Wrecked_" + inactiveCopCount, _TC.isWrecked);
				ArrayPrefs.SetVector3("Inactive Cop Waypoint_" + inactiveCopCount, _TC.Target.position);
				ArrayPrefs.SetBool("Inactive Cop Type_" + inactiveCopCount, SpawnCops.StandardCops.Contains(traffic[i].gameObject));
				inactiveCopCount ++;
			}
		}
		PlayerPrefs.SetInt("Active Cop Count",ActiveCopCount);
		PlayerPrefs.SetInt("Inactive Cop Count",inactiveCopCount);
		
		// Chase timers, the fine and aggressiveness are written only while the player is wanted,
		// but the "Player Wanted" flag is always written.
		ChaseManager chase = ChaseManager.player;
		
		if(ChaseManager.isPlayerWanted)
		{
			PlayerPrefs.SetFloat("Player Chase Time",chase.ChaseTime);
			PlayerPrefs.SetFloat("Player Arrest Time",chase.ArrestTimer);
			PlayerPrefs.SetFloat("Player Escape Time",chase.EscapeTimer);
			// If the ChaseUI is not cached, it is searched for before the fine is read.
			if(!ChaseUI.instance)
			{
				ChaseUI.instance = FindObjectOfType<ChaseUI>();
			}
			if(ChaseUI.instance)
			{
				PlayerPrefs.SetInt("Fine",ChaseUI.instance.fine);
			}
			else
			{
				Debug.LogError("No chase UI");
			}
			
			PlayerPrefs.SetInt("Player Chase Aggression",chase.aggressiveness);
		}
		ArrayPrefs.SetBool("Player Wanted", ChaseManager.isPlayerWanted);
		
		//Racing:
		
		if(PlayerPrefs.GetInt("Race",-1) >= 0)
		{
			// A non-negative "Race" key means a race is in progress; in that case the race timer,
			// the countdown state and each racer are saved.
			ArrayPrefs.SetBool("SaveRace",true);
			//save race
			RaceInitializer race_initializer = RaceInitializer.instance;
			PlayerPrefs.SetFloat("RaceTime",race_initializer.RaceTime);
			ArrayPrefs.SetBool("FinishedCountdown",race_initializer.FinishedCountdown);
			//Save the player
			PlayerPrefs.SetInt("PlayerProgress",RaceProgress.player.progress);
			ArrayPrefs.SetVector3("PlayerTarget",RaceProgress.player.nextWaypoint.position);
			if(RaceProgress.player.NextOptional == null)
			{
				ArrayPrefs.SetBool("NextOptionalExists",false);
			}
			else
			{
				ArrayPrefs.SetBool("NextOptionalExists",true);
				ArrayPrefs.SetVector3("NextOptional",RaceProgress.player.NextOptional.position);
				PlayerPrefs.SetInt("OptionalAdd",RaceProgress.player.OptionalAdd);
			}
				
			if(race_initializer.cars.Count > 1) //can be false for command sprints or if you load after you won
			{
				// Racer keys use carID = i - 1, which matches the offset used by the restore.
				for(int i = 1; i < race_initializer.cars.Count; i ++)
				{
					int carID = i -1;
					//Save the racers (progress and spawning waypoint)
					RaceProgress currentProgress = race_initializer.cars[i].GetComponent<RaceProgress>();
					RaceAI currentAI = race_initializer.cars[i].GetComponent<RaceAI>();
					
					PlayerPrefs.SetInt("RacerProgress_" + carID, currentProgress.progress);
					ArrayPrefs.SetVector3("RacerTarget_" + carID, currentAI.nextWaypoint.position);
					ArrayPrefs.SetVector3("RacerProgressTarget_" + carID, currentProgress.nextWaypoint.position);
				
					PlayerPrefs.SetFloat("RacerSpeed_" + carID, currentAI.maxSpeed);
					ArrayPrefs.SetVector3("RacerPosition_" + carID, race_initializer.cars[i].transform.position);
					ArrayPrefs.SetVector3("RacerVelocity_" + carID, currentAI.velocity);
					ArrayPrefs.SetVector3("RacerAngularVelocity_" + carID, race_initializer.cars[i].attachedRigidbody.angularVelocity);
					ArrayPrefs.SetVector3("RacerRotation_" + carID, race_initializer.cars[i].transform.eulerAngles);
				
					//Save Racer Health
					CarDamage racerDamage = race_initializer.cars[i].GetComponent<CarDamage>();
					PlayerPrefs.SetFloat("RacerDamageFront_" + carID, racerDamage.frontHealth);
					PlayerPrefs.SetFloat("RacerDamageBack_" + carID, racerDamage.backHealth);
					PlayerPrefs.SetFloat("RacerDamageRight_" + carID, racerDamage.rightHealth);
					PlayerPrefs.SetFloat("RacerDamageLeft_" + carID, racerDamage.leftHealth);
					PlayerPrefs.SetFloat("RacerDamageTop_" + carID, racerDamage.topHealth);
					ArrayPrefs.SetBool("RacerTires_" + carID, racerDamage.TiresBlown);
					ArrayPrefs.SetBool("RacerWrecked_" + carID, racerDamage.isWrecked);
					HoodAnimation _HA = racerDamage.GetComponentInChildren<HoodAnimation>(true);
					if(_HA)
					{
						ArrayPrefs.SetBool("RacerHoodDamage_" + carID, _HA.isDamaged);
					}
					else
					{
						ArrayPrefs.SetBool("RacerHoodDamage_" + carID, false);
					}
					
					RacerCustomizer _RC = race_initializer.cars[i].GetComponentInChildren<RacerCustomizer>();
					
					if(race_initializer != null)//used for pursuit races
					{
						RacerCustomizer.CustomSettings current = _RC.settings;
						// Settings with a Mat are marked RacerSave false and their parts are not
						// written, so the restore leaves that racer as it spawns.
						if(current.Mat != null)
						{
						ArrayPrefs.SetBool("RacerSave_" + carID, false);
						}
						else
						{
						ArrayPrefs.SetBool("RacerSave_" + carID, true);
						//Save information
						PlayerPrefs.SetInt("RacerFrontBumper_" + carID,current.frontBumper);
						PlayerPrefs.SetInt("RacerRearBumper_" + carID,current.rearBumper);
						PlayerPrefs.SetInt("RacerHood_" + carID,current.hood);
						PlayerPrefs.SetInt("RacerSpoiler_" + carID,current.spoiler);
						PlayerPrefs.SetInt("RacerSide_" + carID,current.side);
						PlayerPrefs.SetFloat("RacerCamber_" + carID,current.camber);
						PlayerPrefs.SetFloat("RacerRideHeight_" + carID,current.rideHeight);
						PlayerPrefs.SetInt("RacerMaterialType_" + carID,current.materialType);
						ArrayPrefs.SetColor("RacerColor0_" + carID,current.mainColor);
						ArrayPrefs.SetColor("RacerColor1_" + carID,current.secondaryColor);
						PlayerPrefs.SetInt("RacerRim_" + carID,current.WheelType);
						}
					}
				}
			}
		}
		else
		{
			// Outside a race, both race flags are cleared so that the restore's countdown check
			// sees false.
			ArrayPrefs.SetBool("SaveRace",false);
			ArrayPrefs.SetBool("FinishedCountdown",false);
		}
		
		// If a race is saved before its countdown finished, the active cop count is set to 0, so
		// no chasing cops are restored into it.
		if(!ArrayPrefs.GetBool("FinishedCountdown") && ArrayPrefs.GetBool("SaveRace"))
		{
			PlayerPrefs.SetInt("Active Cop Count",0);
		}
		
		ActionSpawner.Save();
		
		// Writes the time of day that OnLevelWasLoaded reads back on every gameplay load.
		PlayerPrefs.SetFloat("Time", DaylightCycle.instance.time);
		// Writes all the keys set above to disk.
		PlayerPrefs.Save();
	}
	
	
}
