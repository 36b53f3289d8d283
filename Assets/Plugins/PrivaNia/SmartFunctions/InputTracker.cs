/*
 * Polls touch input once per frame in a coroutine and turns it into shared static state: a gesture
 * state, screen and GUI positions, a movement delta and a pinch scroll delta. On a press it
 * raycasts through cameraToCheck, so SetCamera must run before StartTracker. It then sends Down,
 * Drag, Click and Up to every IClickable under the hit object. GetTouchActions writes the state
 * and ParseTouches reads it in the same frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Lanneza
{
public class InputTracker
{
	/// <summary>
	/// Start lasts one frame after a press, Hold follows while the finger stays down, and End lasts
	/// one frame after release; Right marks a two-finger pan.
	/// </summary>
	public enum State { None, Start, End, Hold, Hover, Right }
	public static State state;
	public static Vector3 pos;
	public static Vector3 posGUI;
	public static Vector3 posDelta;
	public static float scrollDelta;

	/// <summary>
	/// Pinch and pan threshold in pixels, a fifth of the DPI; with the 300 fallback that is 60
	/// pixels.
	/// </summary>
	private static float minScrollDistance { get { return 0.2f * Lanneza.ScreenTracker.dpi; } }
	/// <summary>
	/// Seconds a press must be held before Drag fires; a release within this time counts as a
	/// Click.
	/// </summary>
	private static float dragTimeout = 0.3f;
	public static float mouseScrollSensitivity = 50;

	private static GameObject downObj;
	private static List<IClickable> downCalls;
	private static float timer;

	private static GameObject hoverObj;
	private static List<IClickable> hoverCalls;

	public static Vector3 downStart;
	private static float startDistance;
	private static float prevScroll;

	public static Camera cameraToCheck;
	private static bool running = true;	

	public static void SetCamera(Camera camToCheck)
	{
		cameraToCheck = camToCheck;
	}

	public static void EnableTracker()
	{
		running = true;
	}

	public static void DisableTracker()
	{
		running = false;
	}

	public static void StartTracker(MonoBehaviour parent)
	{
		parent.StartCoroutine(CheckDownState());
	}

	public static IEnumerator CheckDownState()
	{
		while (true) {
			if (!running) {
				yield return null;
				continue;
			}

			//convert input to state variables
			GetTouchActions();

			ParseTouches();

			yield return null;
		}
	}

	static void ParseTouches()
	{
		// On a new press the hold timer restarts, and the collider under the point, if there is
		// one, becomes downObj and receives Down.
		if (state == State.Start) {
			timer = 0;
			Ray ray = cameraToCheck.ScreenPointToRay(pos);

			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, Mathf.Infinity)) {
				downObj = hit.collider.gameObject;
				Down();
			}
		}
		else if (state == State.Hold) {
			timer += Time.deltaTime;
			if (timer > dragTimeout) {
				Drag();
			}
		}
		else if (state == State.End) {
			// Example: a release after 0.2 s gives Click then Up; after 0.5 s it gives only Up,
			// and Drag has run on every frame past 0.3 s.
			if (timer <= dragTimeout) {
				Click();
			}
			Up();
		}
		else if (state == State.None) {
			posDelta = Vector3.zero;
		}
	}

	static void GetTouchActions()
	{
		if (Input.touchCount == 1) {
			Vector3 npos = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0);
			posDelta = npos - pos;
			pos = npos;
			posGUI = new Vector3(pos.x, Screen.height - pos.y, 0);

			if (Input.GetTouch(0).phase == TouchPhase.Began) {
				state = State.Start;
			}
			else if (Input.GetTouch(0).phase == TouchPhase.Ended) {
				state = State.End;
			}
			else if (Input.GetTouch(0).phase == TouchPhase.Stationary || Input.GetTouch(0).phase == TouchPhase.Moved) {
				// A moving finger with no earlier Start, such as one left after lifting the second
				// finger, is treated as a new press.
				if (!(state == State.Start || state == State.Hold)) {
					state = State.Start;
				}
				else {
					state = State.Hold;
				}
			}

			scrollDelta = 0;
			prevScroll = 0;
		}
		else if (Input.touchCount == 2) {
			// With two fingers, pos is their midpoint and scrollDelta comes from the change in the
			// distance between them.
			float sDistance = 0;
			float distance = 0;
			float distMove = 0;

			Vector3 p1 = Input.GetTouch(0).position;
			Vector3 p2 = Input.GetTouch(1).position;
			p1.z = 0;
			p2.z = 0;
			Vector3 newPos = (p1 + p2) / 2;

			if (pos == Vector3.zero) {
				posDelta = Vector3.zero;
			}
			else {
				posDelta = newPos - pos;

				sDistance = Vector3.Distance(p1, p2);

				distMove = Vector3.Distance(newPos, downStart);
				distance = Mathf.Abs(sDistance - startDistance);

				// Scrolling begins only once the spacing differs from the starting spacing by more
				// than the threshold. The first such frame only records prevScroll; later frames
				// give how much the spacing shrank since then, which is positive when pinching in.
				if (distance > minScrollDistance && startDistance != 0) {
					scrollDelta = (!Mathf.Approximately(prevScroll, 0)) ? (prevScroll - sDistance) : 0;
					prevScroll = sDistance;
				}
			}

			pos = newPos;
			posGUI = new Vector3(pos.x, Screen.height - pos.y, 0);

			if (!Mathf.Approximately(scrollDelta, 0)) {
				// Scaling example: with dpi 300 the threshold is 60, so a 35 pixel pinch step
				// gives 35 * 60 / 70 = 30.
				scrollDelta *= minScrollDistance;
				scrollDelta /= 70;
			}

			// When either finger lands, the deltas are zeroed, and the midpoint and spacing become
			// the baseline for the pan and pinch thresholds.
			if (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began) {
				posDelta = Vector3.zero;
				scrollDelta = 0;

				startDistance = sDistance;
				prevScroll = 0;

				downStart = pos;
			}
			else if (distance < minScrollDistance && downStart != Vector3.zero && distMove > minScrollDistance) {
				state = State.Right;
			}
			else {
				state = State.None;
			}
		}
		else {
			// Lifting all fingers after a press gives one End frame; every other state falls back
			// to None.
			if (state == State.Hold || state == State.Start) {
				state = State.End;
			}
			else {
				state = State.None;
			}
			scrollDelta = 0;
			prevScroll = 0;
		}
	}

	static void GetMouseActions()
	{
		Vector3 npos = Input.mousePosition;
		posDelta = npos - pos;
		pos = npos;
		posGUI = new Vector3(pos.x, Screen.height - pos.y, 0);

		if (Input.GetMouseButton(0)) {
			if (state == State.None || state == State.Hover) {
				state = State.Start;
				posDelta = Vector3.zero; //prevent initial drag when hovering previously
			}
			else if (state == State.Start) {
				state = State.Hold;
			}
		}
		else if (Input.GetMouseButton(1)) {
			//reset delta position when going from another state
			if (state != State.Right) {
				posDelta = Vector3.zero;
			}
			state = State.Right;
		}
		else {
			posDelta = Vector3.zero;

			if (state == State.Start || state == State.Hold) {
				state = State.End;
			}
			else {
				Ray ray = cameraToCheck.ScreenPointToRay(pos);
				RaycastHit hit;
				if (Physics.Raycast(ray, out hit, Mathf.Infinity)) {
					//check if still hovering an object
					if (hoverObj != hit.collider.gameObject) {
						//end previous hover
						HoverEnd();
						//start new hover;
						hoverObj = hit.collider.gameObject;
						HoverStart();
					}

					hoverObj = hit.collider.gameObject;
					if (state != State.Hover) {
						HoverStart();
					}
					else {
						Hover();
					}
					state = State.Hover;
				}
				else {
					if (state == State.Hover) {
						HoverEnd();
					}
					state = State.None;
				}
			}

			//Get input from mousewheel
			float delta = Input.GetAxis("Mouse ScrollWheel");
			// Wheel input builds up in scrollDelta, scaled by mouseScrollSensitivity and negated,
			// so scrolling up gives a negative value; a still wheel resets it to zero.
			if (delta != 0) {
				scrollDelta -= delta * mouseScrollSensitivity;
			}
			else {
				scrollDelta = delta;
			}
		}
	}

	/// <summary>
	/// Collects the listeners once per press, so Drag, Click and Up reach the same list even if the
	/// hierarchy changes during the press.
	/// </summary>
	static void Down()
	{
		if (downObj == null) {
			return;
		}
		downCalls = General.GetAllClassesInChilds<IClickable>(downObj.transform);

		foreach (IClickable i in downCalls) {
			i.Down();
		}
	}

	static void Drag()
	{
		if (downCalls != null && downCalls.Count > 0) {
			foreach (IClickable i in downCalls) {
				i.Drag();
			}
		}
	}

	static void Click()
	{
		if (downCalls != null && downCalls.Count > 0) {
			foreach (IClickable i in downCalls) {
				i.Click();
			}
		}
	}

	static void Up()
	{
		if (downCalls != null && downCalls.Count > 0) {
			foreach (IClickable i in downCalls) {
				i.Up();
			}
			// Clearing the list ends the press; Drag and Click do nothing until the next Down.
			downCalls = null;
		}
	}

	static void HoverStart()
	{
		if (hoverObj == null) {
			return;
		}
		hoverCalls = General.GetAllClassesInChilds<IClickable>(hoverObj.transform);

		foreach (IClickable i in hoverCalls) {
			i.HoverStart();
		}
	}

	static void Hover()
	{
		if (hoverCalls != null && hoverCalls.Count > 0) {
			foreach (IClickable i in hoverCalls) {
				i.Hover();
			}
		}
	}

	static void HoverEnd()
	{
		if (hoverCalls != null && hoverCalls.Count > 0) {
			foreach (IClickable i in hoverCalls) {
				i.HoverEnd();
			}
			hoverCalls = null;
		}
	}
}
}
