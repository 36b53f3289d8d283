using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Sets the LayoutElement preferred height from the canvas width divided by
/// ScaleHeightByWidthRatio, or fills the remaining canvas height.
/// </summary>
[RequireComponent(typeof(LayoutElement))]
[RequireComponent(typeof(RectTransform))]
public class RatioPreferred : MonoBehaviour
{
	// multiply by x to get
	// 2 for cubecontent tile width/height ratio
	// 6 for double tile width/height ratio
	public float ScaleHeightByWidthRatio = 2;
	public bool FillRest;

	public bool maxDP = true;
	public int maxDPHeight = 200;

	private LayoutElement layout;
	private RectTransform rectTransform;

	public void Start()
	{
		layout = GetComponent<LayoutElement>();
		rectTransform = GetComponent<RectTransform>();

		// Check if the main ui has been initialized already
		if (MainUI.MainUIInitialized)
		{
			StartCoroutine(SetScalingNow());
		}
		else
		{
			// Unsubscribes on its first call, so scaling runs once.
			MainUI.OnUIInitialization += SetScaling;
		}
	}

	void SetScaling()
	{
		// Unsubscribe
		MainUI.OnUIInitialization -= SetScaling;

		StartCoroutine(SetScalingNow());
	}

	IEnumerator SetScalingNow()
	{
		// Skip one frame to get all the correct RectTransform values
		yield return new WaitForEndOfFrame();

		// Check for not null and if the MainUI class has been initialized yet
		if (MainUI.Instance != null && MainUI.MainUIInitialized)
		{
			Vector2 canvasSize = MainUI.Instance.CanvasSize;
			// With a canvas width of 1080 and a ratio of 2 this gives 540. When maxDP is set that
			// exceeds 200, so the height is clipped to maxDPHeight. In FillRest mode a canvas
			// height of 1920 and an anchored y of -300 give 1620.
			float preferredHeight = canvasSize.x / ScaleHeightByWidthRatio;

			// Check if layout is not filling the rest (exact ratio height)
			if(!FillRest)
			{
				if(preferredHeight <= maxDPHeight && maxDP)
				{
					// Normal flow, not rescaling
					layout.preferredHeight = canvasSize.x / ScaleHeightByWidthRatio;
				}
				else if(preferredHeight > maxDPHeight && maxDP)
				{
					// Cliping preferred height to maxHeight
					layout.preferredHeight = maxDPHeight;
				}
				else
				{
					// Normal flow, not rescaling
					layout.preferredHeight = canvasSize.x / ScaleHeightByWidthRatio;
				}
			}
			else
			{
				// Wait for the recttransform to scale to the correct size
				yield return new WaitForEndOfFrame();

				// Layout is filling the rest, recttransform initializes at size 0, so we need to wait
				// for him to scale using the anchors
				layout.preferredHeight = canvasSize.y - Mathf.Abs(rectTransform.anchoredPosition.y);
			}
		}
	}
}
