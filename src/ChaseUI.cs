/*
 * Shows the player's pursuit state and builds the fine. The fine is a base of 20 per whole second
 * of ChaseManager.ChaseTime, plus additionalFine, which starts at twice the speed when the chase
 * begins. Speeding adds to it once a second, and hard impacts add to it on each collision. Update
 * reads the manager each frame to drive the timer, cop count, escape countdown and siren
 * intensity. When the manager becomes disabled, the display resets and this component turns itself
 * off.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class ChaseUI : MonoBehaviour {
	public static ChaseUI instance;
	Text DisplayText;
	Text copText;
	public ChaseManager CM;
	bool shouldDisplayText;
	bool escaping;
	Text TimeText;
	Text FineText;
	Text pursuit;
	Color Orange = new Color(1,0.5f,0,1);
	Image Cop;
	float additionalFine;
	bool active = true;

	/// <summary>
	/// With ChaseTime 12.7 the base is 240; setting fine to 500 stores 260 extra so the getter
	/// returns 500.
	/// </summary>
	public int fine {
		get {
			return Mathf.FloorToInt(CM.ChaseTime)*20+Mathf.RoundToInt(additionalFine);
		}
		set {
			additionalFine = value-Mathf.FloorToInt(CM.ChaseTime)*20;
		}
	}
	void Awake() {
		instance = this;
		copText = GameObjectExtension.FindWithTag("UI/NumberOfCops").GetComponent<Text>();
		DisplayText = GameObjectExtension.FindWithTag("UI/EscapeTimer").GetComponent<Text>();

		TimeText = GameObjectExtension.FindGameObject("Time Text").GetComponent<Text>();
		pursuit = GameObjectExtension.FindGameObject("Pursuit Text").GetComponent<Text>();
		FineText = GameObjectExtension.FindGameObject("Fine Text").GetComponent<Text>();
		anim = GameObjectExtension.FindGameObject("Cop Text Animation").GetComponent<AnimateText>();
		Cop = GameObjectExtension.FindGameObject("Cop Image").GetComponent<Image>();
		DisplayText.enabled=false;
	}
	void EverySecond() {
		if (!CM) {
			CancelInvoke();
			return;
		}
		if(CM.Busted) {
			CancelInvoke();
			return;
		}
		float currentSpeed = CM.carPhysics.GetSpeed(CarPhysics.Unit.MilesPerHour);
		// The tiers add up: above 100 mph +10, above 150 +20, above 200 +40, above 250 +80 per
		// second.
		if (currentSpeed>100) {
			additionalFine+=10;
			if (currentSpeed>150) {
				additionalFine+=10;
				if (currentSpeed>200) {
					additionalFine+=20;
					if (currentSpeed>250) {
						additionalFine+=40;
					}
				}
			}
		}
	}
	void OnCollisionEnter(Collision collision) {
		if (CM==null) {
			return;
		}
		if (CM.Busted) {
			return;
		}
		List<float> fn = new List<float>();
		List<float> fc = new List<float>();
		for (int i=0; i < collision.contacts.Length; i++) {
			Rigidbody otherRigidbody = collision.contacts[i].otherCollider.attachedRigidbody;
			if (otherRigidbody!=null) {
				// Only the speed along the contact normal counts; impacts under 5 are ignored.
				float sum = Mathf.Abs(Vector3.Dot(collision.contacts[i].normal,collision.relativeVelocity));
				if (sum<5) {
					continue;
				}
				if (otherRigidbody.isKinematic==false) {
					fn.Add(sum);
					if (otherRigidbody.GetComponent<ChaseAI>()!=null) {
						fc.Add(sum);
					}
				}
			}
		}
		if (fn.Count>0) {
			additionalFine+=fn.Max()*6;
		}
		// A hit on a ChaseAI body is counted in both lists, so an impact of 10 against a cop adds
		// 120.
		if (fc.Count>0) {
			additionalFine+=fc.Max()*6;
		}
	}

	void OnEnable() {
		active = true;
		CM = gameObject.GetComponent<ChaseManager>();
		if (CM==null) {
			enabled=false;
		} else {
			additionalFine = CM.carPhysics.GetSpeed(CarPhysics.Unit.MilesPerHour)*2;
			// EverySecond first runs one second after enabling, then every second.
			InvokeRepeating("EverySecond",1,1);
		}
		shouldDisplayText=true;
	}
	/// <summary>
	/// Keeps "Escaped!" on screen for two seconds before hiding the display and disabling the
	/// component.
	/// </summary>
	IEnumerator Disable() {
		escaping=true;
		DisplayText.text="Escaped!";
		active=false;
		pursuit.color=Color.white;
		TimeText.color=Color.white;
		Cop.color = Color.white;
		CancelInvoke();
		yield return new WaitForSeconds(2);
		DisplayText.enabled=false;
		escaping=false;
		shouldDisplayText=false;
		enabled=false;
	}

	/// <summary>
	/// Resets the display immediately, without the escape message.
	/// </summary>
	void disable() {
		active=false;
		pursuit.color=Color.white;
		TimeText.color=Color.white;
		Cop.color = Color.white;
		CancelInvoke();
		DisplayText.enabled=false;
		escaping=false;
		shouldDisplayText=false;
		copText.text="x0";
		enabled=false;
		FineText.text="$0";
		TimeText.text="00:00.00";
	}

	void OnDestroy() {
		instance =null;
	}

	AnimateText anim;
	int lastCount;
	string s;
	void Update () {
		if (!active) {
			return;
		}
		if (!CM.enabled) {
			disable();
			return;
		}
		FineText.text = "$"+fine.ToString("N0");
		copText.text = "x" + CM.Pursuers.Count;
		if (lastCount!=CM.Pursuers.Count) {
			anim.Animate(copText.text);
		}
		lastCount = CM.Pursuers.Count;
		if (CM.Busted) {
			UISirens.additiveValue=0;
		}
		float time=CM.ChaseTime;
		if (time<=0) {
			pursuit.color=Color.white;
			TimeText.color=Color.white;
			Cop.color=Color.white;
		} else if (CM.Escaped==false){
			pursuit.color=Color.red;
			TimeText.color=Color.red;
			// The format is minutes, seconds and hundredths, so 75.43 shows "01:15.43"; s keeps
			// the last value to show after escaping.
			TimeText.text = Mathf.Floor(time/60).ToString("00")+":"+Mathf.Floor(time%60).ToString("00")+"."+Mathf.Floor((time*100)%100).ToString("00");
			s = TimeText.text;
			// The cop icon switches between red and blue every second.
			if (time % 2 > 1) {
				Cop.color=Color.blue;
			} else {
				Cop.color=Color.red;
			}
		} else {
			TimeText.text=s;
			TimeText.color=Color.white;
			pursuit.color=Color.white;
			Cop.color=Color.white;
		}

		if (escaping) {
			UISirens.additiveValue=0;
			DisplayText.text=("Escaped!");
		} else {
			UISirens.additiveValue=0;
			if (CM.Escaped==false) {
				shouldDisplayText=true;
			}
			if (CM.isEscaping) {
				Cop.color=Color.gray;
				TimeText.color= Color.gray;
				pursuit.color=Color.gray;
				DisplayText.enabled=true;
				if (CM.EscapeTimer>0) {
					// The countdown is rounded up, so 3.2 s left shows "Escaping in 4".
					DisplayText.text = "Escaping in " + Mathf.Ceil(CM.EscapeTimer);
				} else if (CM.Escaped) {
					DisplayText.text="Escaped!";
					StartCoroutine(Disable());
				}
			} else if (CM.isArresting) {
				if (CM.ArrestTimer>0) {
					// Sirens rise from 0 at a full 3 s timer to 0.75 as it empties; 1.5 s gives
					// 0.375.
					UISirens.additiveValue=Mathf.Lerp(0.75f,0f,CM.ArrestTimer/3f);
				} else if (CM.Busted) {
					UISirens.additiveValue=0;
				}
			} else {
				UISirens.additiveValue=0;
				DisplayText.enabled=false;
			}
			if (!shouldDisplayText) {
				DisplayText.enabled=false;
			}
		}
	}
}
