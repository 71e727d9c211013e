/*
 * Runs a repeating two-signal cycle for an intersection. Each group's lamps are shown by
 * activating objects, and its Blocker colliders are enabled whenever that group may not go. Each
 * phase coroutine sets both groups, waits, then starts the next: I_Green, I_Yellow, I_Red,
 * I_Yellow2 and back to I_Green. Enabling starts at I_Green and disabling stops the chain, so
 * re-enabling always restarts from the first group's green.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrafficLight : MonoBehaviour {

	[Header("First Light")]
	public GameObject[] Green;
	public GameObject[] Yellow;
	public GameObject[] Red;
	public Collider[] Blocker;
	[Header("Second Light")]
	public GameObject[] m_Green;
	public GameObject[] m_Yellow;
	public GameObject[] m_Red;
	public Collider[] m_Blocker;
	[Header("Timing Settings")]
	public float GreenTime;
	/// <summary>
	/// Shared by both yellow phases and, being a constant, not settable in the inspector.
	/// </summary>
	public const float YellowTime = 4;
	public float RedTime;


	void OnEnable() {
		StartCoroutine(I_Green());
	}
	void OnDisable() {
		StopAllCoroutines();
	}
	/// <summary>
	/// First group green with its blockers off, second group red and blocked, for GreenTime
	/// seconds.
	/// </summary>
	IEnumerator I_Green() {
		int times;
		// 1
		for (times = 0; times < Green.Length; times++) {
			Green[times].SetActive(true);
		}
		for (times = 0; times < Yellow.Length; times++) {
			Yellow[times].SetActive(false);
		}
		for (times = 0; times < Red.Length; times++) {
			Red[times].SetActive(false);
		}
		for (times = 0; times < Blocker.Length; times++) {
			Blocker[times].enabled = false;
		}
		// 2
		for (times = 0; times < m_Green.Length; times++) {
			m_Green[times].SetActive(false);
		}
		for (times = 0; times < m_Yellow.Length; times++) {
			m_Yellow[times].SetActive(false);
		}
		for (times = 0; times < m_Red.Length; times++) {
			m_Red[times].SetActive(true);
		}
		for (times = 0; times < m_Blocker.Length; times++) {
			m_Blocker[times].enabled = true;
		}
		// Wait
		yield return new WaitForSeconds(GreenTime);
		StartCoroutine(I_Yellow());
	}
	/// <summary>
	/// First group yellow and already blocked while the second stays red, so both groups are
	/// blocked for YellowTime.
	/// </summary>
	IEnumerator I_Yellow() {
		int times;
		// 1
		for (times = 0; times < Green.Length; times++) {
			Green[times].SetActive(false);
		}
		for (times = 0; times < Yellow.Length; times++) {
			Yellow[times].SetActive(true);
		}
		for (times = 0; times < Red.Length; times++) {
			Red[times].SetActive(false);
		}
		for (times = 0; times < Blocker.Length; times++) {
			Blocker[times].enabled = true;
		}
		// 2
		for (times = 0; times < m_Green.Length; times++) {
			m_Green[times].SetActive(false);
		}
		for (times = 0; times < m_Yellow.Length; times++) {
			m_Yellow[times].SetActive(false);
		}
		for (times = 0; times < m_Red.Length; times++) {
			m_Red[times].SetActive(true);
		}
		for (times = 0; times < m_Blocker.Length; times++) {
			m_Blocker[times].enabled = true;
		}
		// Wait
		yield return new WaitForSeconds(YellowTime);
		StartCoroutine(I_Red());
	}
	/// <summary>
	/// Roles swap: first group red and blocked, second group green with its blockers off, for
	/// RedTime seconds, so RedTime is the second group's green time.
	/// </summary>
	IEnumerator I_Red() {
		int times;
		// 1
		for (times = 0; times < Green.Length; times++) {
			Green[times].SetActive(false);
		}
		for (times = 0; times < Yellow.Length; times++) {
			Yellow[times].SetActive(false);
		}
		for (times = 0; times < Red.Length; times++) {
			Red[times].SetActive(true);
		}
		for (times = 0; times < Blocker.Length; times++) {
			Blocker[times].enabled = true;
		}
		// 2
		for (times = 0; times < m_Green.Length; times++) {
			m_Green[times].SetActive(true);
		}
		for (times = 0; times < m_Yellow.Length; times++) {
			m_Yellow[times].SetActive(false);
		}
		for (times = 0; times < m_Red.Length; times++) {
			m_Red[times].SetActive(false);
		}
		for (times = 0; times < m_Blocker.Length; times++) {
			m_Blocker[times].enabled = false;
		}
		// Wait
		yield return new WaitForSeconds(RedTime);
		StartCoroutine(I_Yellow2());
	}
	/// <summary>
	/// Second group yellow and blocked while the first stays red. One full cycle lasts GreenTime +
	/// RedTime + 2 × YellowTime; with 10 and 12 that is 10 + 12 + 8 = 30 seconds.
	/// </summary>
	IEnumerator I_Yellow2() {
		int times;
		// 1
		for (times = 0; times < Green.Length; times++) {
			Green[times].SetActive(false);
		}
		for (times = 0; times < Yellow.Length; times++) {
			Yellow[times].SetActive(false);
		}
		for (times = 0; times < Red.Length; times++) {
			Red[times].SetActive(true);
		}
		for (times = 0; times < Blocker.Length; times++) {
			Blocker[times].enabled = true;
		}
		// 2
		for (times = 0; times < m_Green.Length; times++) {
			m_Green[times].SetActive(false);
		}
		for (times = 0; times < m_Yellow.Length; times++) {
			m_Yellow[times].SetActive(true);
		}
		for (times = 0; times < m_Red.Length; times++) {
			m_Red[times].SetActive(false);
		}
		for (times = 0; times < m_Blocker.Length; times++) {
			m_Blocker[times].enabled = true;
		}
		// Wait
		yield return new WaitForSeconds(YellowTime);
		StartCoroutine(I_Green());
	}
}
