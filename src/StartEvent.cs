/*
 * Places a map marker for a race event. Start spawns the indicator and labels it with the display
 * name of eventType and with EventName. Events tracks enabled instances. LateUpdate hides the
 * marker beyond 300 units from the current camera (90000 is 300 squared), during an event or while
 * the player is wanted; otherwise it turns the marker toward the camera.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class StartEvent : MonoBehaviour
{
	[SerializeField]
	public enum EventType
	{
		Circuit,
		Sprint,
		Getaway,
		TimeTrial,
		TestDrive
	}

	public string EventName;
	public int eventTime = -1;
	public int Setup = -1;

	/// <summary>
	/// Indexed by (int)eventType, so the order must match EventType.
	/// </summary>
	public static readonly string[] eventTypes = new string[]{"Circuit","Sprint","Getaway","Time Trial", "Test Drive"};
	Transform indicator;

	public static List<StartEvent> Events = new List<StartEvent>();

	GameObject g;

	public EventType eventType;
	public string EventDescription;
	public int EventNumber;
	public int tier;

	[Header("Loading")]
	public bool SplitScene;

	void Start()
	{
		g = Instantiate<GameObject>(GraphicsManager.instance.EventIndicator);
		indicator = g.transform;

		indicator.parent = transform;
		indicator.localPosition = Vector3.zero;
		indicator.Find("Mesh/C/EventType").GetComponent<Text>().text = eventTypes[(int)eventType];
		indicator.Find("Mesh/C/EventName").GetComponent<Text>().text = EventName;
	}
	void OnEnable()
	{
		Events.Add(this);
	}
	void OnDisable()
	{
		Events.Remove(this);
	}

	void LateUpdate()
	{
		Vector3 position = CameraManager.TransformCurrent.position;

		if ((indicator.position - position).sqrMagnitude > 90000f || StartEventManager.isInEvent || ChaseManager.isPlayerWanted)
		{
			g.SetActive(false);
		}
		else
		{
			g.SetActive(true);
			// Levelling the target turns the marker only around its vertical axis.
			position.y = indicator.position.y;
			indicator.LookAt(position);
		}
	}

	void OnDestroy()
	{
		Events.Remove(this);
	}
}
