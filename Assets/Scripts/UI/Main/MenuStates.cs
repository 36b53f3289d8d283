/*
 * MenuState pairs a State value with a window RectTransform. MenuStates tracks the current and
 * previous MenuState and slides windows horizontally. SwitchWindow slides the current window out
 * to the canvas width, deactivates it, then slides the next one in to zero. Side windows slide in
 * over the current window and back out, with previousState recording where to return. Every slide
 * uses AnimateWindow, which takes NavDrawer's curve and timing, disables the EventSystem and sets
 * IsAnimating, which ChangeMenu and MainUI check before acting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuState : MonoBehaviour
{
	public MenuStates.State State;

	[SerializeField]
	private RectTransform window;

	public RectTransform Window
	{
		get 
		{
			// Falls back to the RectTransform on the same object and caches it.
			if(window == null)
				window = GetComponent<RectTransform>();

			return window; 
		}

		set 
		{ 
			window = value; 
		}
	}
}

public class MenuStates : Manager<MenuStates>
{
	public delegate void WindowSwitchEnd();
	public static event WindowSwitchEnd OnWindowSwitchEnd;

	public delegate void WindowOpenEnd();
	public static event WindowOpenEnd OnWindowOpenEnd;

	public delegate void WindowCloseEnd();
	public static event WindowCloseEnd OnWindowCloseEnd;

	public enum State { ObjectView, VRImageView, NavWindow, SideWindow, ObjectBrowser }

	/// <summary>
	/// SwitchWindow reads currentState.Window, so this must be assigned before the first switch.
	/// </summary>
	[SerializeField]
	private MenuState currentState;
	[SerializeField]
	private MenuState previousState;

	[SerializeField]
	private List<MenuState> States;

	#region Instantiators
	/// <summary>
	/// Each of these getters returns the first entry with the matching State, or null when there is
	/// none.
	/// </summary>
	public MenuState ObjectViewState
	{
		get
		{
			foreach(MenuState window in States)
			{
				if(window.State == State.ObjectView)
					return window;
			}
			return null;
		}
	}

	public MenuState VRImageViewState
	{
		get
		{
			foreach(MenuState window in States)
			{
				if(window.State == State.VRImageView)
					return window;
			}
			return null;
		}
	}

	public MenuState NavMenuState
	{
		get
		{
			foreach(MenuState window in States)
			{
				if(window.State == State.NavWindow)
					return window;
			}
			return null;
		}
	}
	#endregion

	public override void InitializeOnAwake() {}

	// Animation applied
	public void ChangeMenu(MenuState nextMenuState)
	{
		if(isAnimating)
			return;
		
		if(nextMenuState.Window == null)
		{
			Debug.LogError("Next window is null in ChangeMenu() of MainUI");
			return;
		}

		// Choosing the menu that is already shown only toggles the drawer.
		if(nextMenuState == currentState)
		{
			NavDrawer.Instance.ToggleDrawer();
			
			if(Debug.isDebugBuild)
				Debug.Log("next window is the same as current, toggling nav drawer");
		}
		else
		{
			// Marks the drawer closed directly, without running its toggle.
			NavDrawer.Instance.TurnOffDeactivationArea();
			NavDrawer.Instance.isOpen = false;
			
			// animate it
			StartCoroutine(SwitchWindow(nextMenuState));
		}
	}

	// Animation used
	public IEnumerator SwitchWindow(MenuState nextState)
	{
		isAnimating = true;
		
		nextState.gameObject.SetActive(true);
		
		Vector2 firstWindowStartValue = currentState.Window.anchoredPosition;
		Vector2 firstWindowEndValue = new Vector2(MainUI.Instance.CanvasSize.x, 0f);

		yield return StartCoroutine(AnimateWindow(currentState.Window, firstWindowStartValue, firstWindowEndValue));
        // Deactivated only after it has finished sliding off-screen.
        currentState.gameObject.SetActive(false);
		
		Vector2 secondWindowStartValue = nextState.Window.anchoredPosition;
		Vector2 secondWindowEndValue = Vector2.zero;

		yield return StartCoroutine(AnimateWindow(nextState.Window, secondWindowStartValue, secondWindowEndValue));

		// The states are swapped only after both slides finish.
		previousState = currentState;
		currentState = nextState;
		
		isAnimating = false;

		if(OnWindowSwitchEnd != null)
			OnWindowSwitchEnd();
	}

	// Animation used
	public void OpenSideWindow(MenuState sideWindow)
	{
		if(sideWindow == currentState)
			return;
		
		// The states change before the slide starts, so callers already see the side window as
		// current.
		previousState = currentState;
		currentState = sideWindow;
		
		StartCoroutine(OpenSideWindow(sideWindow.Window));
	}

	public IEnumerator OpenSideWindow(RectTransform sideWindow)
	{
		isAnimating = true;
		
		Vector2 startValue = sideWindow.anchoredPosition;
		Vector2 endValue = Vector2.zero;
		
		yield return StartCoroutine(AnimateWindow(sideWindow, startValue, endValue));
		
		if(OnWindowOpenEnd != null)
			OnWindowOpenEnd();

		isAnimating = false;
	}

	// Animation applied
	public void CloseSideWindow(MenuState sideWindow)
	{
		// Only one side-window level is remembered; previousState is cleared here.
		currentState = previousState;
		previousState = null;

		StartCoroutine(CloseSideWindow(sideWindow.Window));
	}

    // Animation used
	IEnumerator CloseSideWindow(RectTransform sideWindow)
	{
		Vector2 startValue = sideWindow.anchoredPosition;
		Vector2 endValue = new Vector2(MainUI.Instance.CanvasSize.x, 0);
		
		yield return StartCoroutine(AnimateWindow(sideWindow, startValue, endValue));
		
		if(OnWindowCloseEnd != null)
			OnWindowCloseEnd();
	}

	IEnumerator AnimateWindow(RectTransform window, Vector2 startValue, Vector2 endValue)
	{
		NavDrawer navDrawer = NavDrawer.Instance;
		EventSystem eventSystem = EventSystem.current;
		AnimationCurve animCurve = NavDrawer.Instance.AnimationCurve;
		
        // Turn of eventystem while animating
		eventSystem.gameObject.SetActive(false);
		IsAnimating = true;
		
		float time = 0.0f;
		
		while(time < navDrawer.AnimationTime)
		{
			float percentAnimation = animCurve.Evaluate(time / navDrawer.AnimationTime);
			Vector2 newValue = Vector2.Lerp(startValue, endValue, percentAnimation);
			window.anchoredPosition = newValue;
			
			time += Time.deltaTime * navDrawer.AnimationSpeed;
			yield return null;
		}
		
		eventSystem.gameObject.SetActive(true);
		window.anchoredPosition = endValue;
		IsAnimating = false;
	}

	public bool IsAnimating
	{
		get { return isAnimating; }
		set { isAnimating = value; }
	}

	private bool isAnimating;

	public MenuState CurrentState
	{
		get { return currentState; }
		set { currentState = value; }
	}

	public MenuState PreviousState
	{
		get { return previousState; }
		set { previousState = value; }
	}
}
