/*
 * Lets a cop car run as pooled traffic and turns it into a pursuer once a car from the shared
 * targets list hits it, or comes near while speeding or wanted. Awake sets up traffic mode.
 * FixedUpdate and OnCollisionEnter both end in ChaseTarget, which hands control to ChaseAI and
 * CarPhysics and disables this component, so the switch happens only once. OnDisable, OnDestroy
 * and Terminate keep the SpawnCops and TrafficPool lists in step with the car's lifetime.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(CarPhysics))]
public class TrafficCop : MonoBehaviour {

	ChaseAI chaseAI; TrafficCar trafficCar; CarPhysics carPhysics;
	[HideInInspector] public bool isChasing = false;
	public static List<CarPhysics> targets = new List<CarPhysics>();
	public static float zoneSpeedLimit = 85;
	public GameObject sirens;
	public GameObject disable;
	public GameObject prefab;
	TrafficSound TS;

	/// <summary>
	/// Drops the cop from both SpawnCops lists, requests a replacement by level, then destroys it.
	/// Negative levels use RequestSwat, level 0 asks for a standard cop, and higher levels ask for
	/// a special cop of that level.
	/// </summary>
	void Terminate (int level) {
		SpawnCops.StandardCops.Remove(gameObject);
		SpawnCops.SpecialCops.Remove(gameObject);

		if (ChaseManager.isPlayerWanted) {
			// Above aggressiveness 18 the override request is used, and level 0 becomes the
			// player's Tier clamped to 0..5, so Tier 7 asks for level 5.
			if (ChaseManager.player.aggressiveness > 18) {
				if (level < 0) {
					SpawnCops.instance.StartCoroutine (SpawnCops.instance.RequestSwat ());
				} else if (level == 0) {
					SpawnCops.instance.StartCoroutine (SpawnCops.instance.RequestSpecialCopOverride(Mathf.Clamp (CarPhysics.Player.Tier, 0, 5)));
				} else {
					SpawnCops.instance.StartCoroutine (SpawnCops.instance.RequestSpecialCopOverride(level));
				}
			} else {
				if (level < 0) {
					SpawnCops.instance.StartCoroutine (SpawnCops.instance.RequestSwat ());
				} else if (level == 0) {
					SpawnCops.instance.StartCoroutine (SpawnCops.instance.RequestCop ());
				} else {
					SpawnCops.instance.StartCoroutine (SpawnCops.instance.RequestSpecialCop(level));
				}
			}
		} else if (level == 0) {
			if (SpawnCops.StandardCops.Count == 0) {
				SpawnCops.instance.StartCoroutine (SpawnCops.instance.RequestCop ());
			}
		}
		Debug.Log ("Destroy", gameObject);
		Destroy (gameObject);
	}

	/// <summary>
	/// Also runs when TrafficPool.Pool sends OnDisable. While the player is not wanted and no event
	/// runs, special cops are destroyed rather than pooled. Standard cops are destroyed only while
	/// more than one is listed, so the last one stays in the pool.
	/// </summary>
	void OnDisable () {
		if (!ChaseManager.isPlayerWanted) {
			if (StartEventManager.isInEvent == false) {
				if (chaseAI.CopLevel == 0) {
					if (SpawnCops.StandardCops.Count > 1) {
						SpawnCops.StandardCops.Remove (gameObject);
						TrafficPool.PooledObjects.Remove (gameObject);
						Debug.Log ("Destroy", gameObject);
						Destroy (gameObject);
					}
				} else {
					SpawnCops.SpecialCops.Remove (gameObject);
					TrafficPool.PooledObjects.Remove (gameObject);
					Debug.Log ("Destroy", gameObject);
					Destroy (gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Destroy takes effect after Pool has already added the object to PooledObjects, so this
	/// removal keeps destroyed cops out of the pool.
	/// </summary>
	void OnDestroy () {
		SpawnCops.StandardCops.Remove (gameObject);
		SpawnCops.SpecialCops.Remove (gameObject);
		TrafficPool.PooledObjects.Remove (gameObject);
	}

	void Awake () {
		gameObject.name = prefab.name;
		chaseAI = GetComponent<ChaseAI>();
		trafficCar = GetComponent<TrafficCar>();
		trafficCar.carType = -1;
		carPhysics = GetComponent<CarPhysics>();
		trafficCar.bodyRoll = carPhysics.maxBodyRoll;
		trafficCar.VisualBody = carPhysics.body;
		trafficCar.brakeLights = carPhysics.brakeLight;
		chaseAI.enabled = false;
		carPhysics.reverseLight.SetActive(false);
		trafficCar.enabled = true;
		carPhysics.enabled = false;
		TS = gameObject.AddComponent<TrafficSound> ();
		TS.Sound = carPhysics.Sound;
		// Top pitch sits two thirds of the way from minPitch to maxPitch: min 0.5 and max 2 give
		// (4 + 0.5) / 3 = 1.5.
		TS.MaxPitch = (carPhysics.maxPitch * 2f + carPhysics.minPitch) / 3f;
		TS.MinPitch = carPhysics.minPitch;
		TS.MaxVolume = carPhysics.maxVolume;
		TS.gears = carPhysics.Gears.Length;
	}
    void OnCollisionEnter(Collision collision) {
        if (enabled) {   
            for (int j = 0; j < collision.contacts.Length; j++) {
                Transform t = collision.contacts[j].otherCollider.transform;
                CarPhysics cp = t.GetComponent<CarPhysics>();

                // Walks up from the touched collider to the first transform carrying CarPhysics,
                // stopping at the root.
                while (!cp && t.parent) {
                    t = t.parent;
                    cp = t.GetComponent<CarPhysics>();
                    if (!t.parent) {
                        break;
                    }
                }
                if (cp) {
                    for (int i = 0; i < targets.Count; i++) {
                        if (targets[i] == cp) {
                            ChaseTarget(cp);
                        }
                    }
                }
            }
        }
    }

	void FixedUpdate() {
		if (!trafficCar.PermanentDisable && !SpawnCops.canSpawnCops) {
			TrafficPool.Pool (gameObject);
			return;
		}
		if (targets.Count > 0) {
			for (int i = 0; i < targets.Count; i++) {
				Vector3 difference = targets[i].transform.position - transform.position;
				// Targets more than 20 units above or below are ignored; the rest are measured on
				// the horizontal plane only.
				if (Mathf.Abs(difference.y) > 20) {
					continue;
				}
				difference.y = 0;
				float sqrMagnitude = difference.sqrMagnitude;

				// 2500 is 50 squared: an offset of (30, 5, 40) gives 900 + 1600 = 2500, which is
				// not inside.
				if (sqrMagnitude < 2500) {
					if (targets[i].GetSpeed(CarPhysics.Unit.MilesPerHour) > zoneSpeedLimit) {
						ChaseTarget(targets[i]);
						break;
					}
					if (targets[i].GetComponent<ChaseManager>() != null && targets[i].GetComponent<ChaseManager>().wanted) {
						ChaseTarget(targets[i]);
						break;
					}
				}
			}
		}
	}

    /// <summary>
    /// Does nothing if the cop is already chasing or the target's ChaseManager reports Escaped.
    /// Otherwise ChaseAI and CarPhysics take over. The rigidbody gets the traffic speed along the
    /// car's forward axis, so the handover keeps its momentum.
    /// </summary>
    public void ChaseTarget(CarPhysics target) {
		if (enabled) {
			ChaseManager CM = target.GetComponent<ChaseManager> ();
			if (CM) { if (CM.Escaped) { return; } }

	        chaseAI.enabled = true;
	        chaseAI.Target = target;
	        if (sirens) {
	            sirens.SetActive(true);
	        }
	        if (disable) {
	            Destroy(disable);
	        }
	        Destroy(TS);
	        carPhysics.enabled = true;
	        isChasing = true;
	        enabled = false;
	        if (trafficCar) {
	            trafficCar.UnparentBody();
	            trafficCar.PermanentDisable = true;
	            trafficCar.enabled = false;
	            trafficCar.MainBody.SetActive(true);
	            trafficCar.driveCollider.SetActive(false);
	            trafficCar.hitCollider.SetActive(true);
	            if (carPhysics.attachedRigidbody) {
	                carPhysics.attachedRigidbody.velocity = transform.forward * trafficCar.CurrentSpeed;
	            }
	            GetComponent<Rigidbody>().useGravity = true;
		        carPhysics.RecalculateValues();
	        }
		}
    }
}
