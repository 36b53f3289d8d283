/*
 * Opens and closes a navigation drawer by sliding the current menu window sideways along a curve.
 * SetRectTransformValues has to be run as a coroutine after the frame so the screen size can be
 * read. It sets the drawer width and places the deactivation area. While a slide runs,
 * MenuStates.IsAnimating is true.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Nav drawer.
/// </summary>
public class NavDrawer : Manager<NavDrawer>
{
	#region Unity interface

	[SerializeField]
	RectTransform mainWindowTransform;

	[SerializeField]
	RectTransform navDrawerTransform;

	[SerializeField]
	RectTransform deactivationArea;

	[SerializeField]
	AnimationCurve animCurve;

	#endregion

	public bool isOpen;

	int animationID;
	[SerializeField]
	float animationTime = 1.0f;
	[SerializeField]
	float animationSpeed = 1.0f;
	/// <summary>
	/// Default width used until SetRectTransformValues works it out from the screen.
	/// </summary>
	float navDrawerWidth = 580.0f;

    #region                 Initialization

	public override void InitializeOnAwake()
    {
		// Nothing here for now
	}


	public IEnumerator SetRectTransformValues()
	{
		yield return new WaitForEndOfFrame();
		// The drawer width is the screen width less 56 dp, converted back to dp with UIScaler.
		navDrawerWidth = Screen.width - UIScaler.DPToPixel(56);
		navDrawerWidth = UIScaler.PixelToDP(navDrawerWidth);
		deactivationArea.anchoredPosition = new Vector2(navDrawerWidth, deactivationArea.anchoredPosition.y);
        deactivationArea.gameObject.SetActive(false);

		// An empty curve is replaced with a linear 0-to-1 curve.
		if (animCurve.keys.Length == 0)
        {
			Debug.LogWarning("No animation set for: " + gameObject.name + " creating one.");
			animCurve = AnimationCurve.Linear(0.0f,0.0f,1.0f,1.0f);
        }
	}

    #endregion


	public void ToggleDrawer()
    {
		Manager<MenuStates>.Instance.IsAnimating = true;
		StartCoroutine(AnimateNavDrawer());
    }

	public IEnumerator AnimateNavDrawer()
    {
		// Calculate the Start position and End position
		Vector2 endValue = (isOpen) ? new Vector2(0, 0) : new Vector2(navDrawerWidth, 0);
		isOpen = !isOpen;

		mainWindowTransform = Manager<MenuStates>.Instance.CurrentState.Window;

		Vector2 startValue = new Vector2(mainWindowTransform.anchoredPosition.x, 0);
		deactivationArea.gameObject.SetActive(isOpen);

		// Start lerping
		float time = 0;
		// A toggle during a slide bumps animationID. The older run then stops on its next step
		// without setting its end value, and the new run starts from the window's current x.
		int currentAnimationID = ++animationID;
		while (time < animationTime)
		{
			if (currentAnimationID != animationID)
			{
				yield break;
			}

			// Calculate the lerping
			float percentAnimation = animCurve.Evaluate(time / animationTime);
			Vector2 newValue = Vector2.Lerp(startValue, endValue, percentAnimation);
			mainWindowTransform.anchoredPosition = new Vector2(newValue.x, 0);

			// animationSpeed scales time; with animationTime 1 and speed 2, the slide takes about
			// 0.5 seconds.
			time += Time.deltaTime * animationSpeed;
			yield return null;
		}
		
		// Make sure we actually get the end value
		mainWindowTransform.anchoredPosition = endValue;
		Manager<MenuStates>.Instance.IsAnimating = false;

		yield return null;
	}

	/// <summary>
	/// Hides the area without changing isOpen or moving the window.
	/// </summary>
	public void TurnOffDeactivationArea()
    {
		deactivationArea.gameObject.SetActive(false);
    }

	#region Properties

	public AnimationCurve AnimationCurve { get { return animCurve; } }
	public float AnimationTime { get { return animationTime; }	}
	public float AnimationSpeed	{ get { return animationSpeed; } }
	#endregion
}
