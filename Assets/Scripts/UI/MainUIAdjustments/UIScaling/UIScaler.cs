using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Applies DPI-based scaleFactor to the listed canvases and reports the resulting portrait canvas
/// size.
/// </summary>
public class UIScaler : Manager<UIScaler>
{
	[SerializeField]
	private RectTransform mainUICanvas;
	[SerializeField]
	private List<CanvasScaler> canvasScalerList = new List<CanvasScaler>();

	public delegate void ScaleUI();
	public static event ScaleUI OnUIRescaling;

    // The mainUi (screen) size, regardless of orientation (portrait, this value will be fixed)
    private Vector2 screenSizePortrait = Vector2.zero;

	public override void InitializeOnAwake() {}

	public IEnumerator Initialize()
	{
		// Scale all canvases with dpi
		ScaleCanvas();

		// Two frames let the canvas scalers apply the new scaleFactor before sizeDelta is read.
		yield return null;
		yield return null;

		// This is needed to get the values of the main canvas, needed in the whole ui
        screenSizePortrait = mainUICanvas.sizeDelta;
        
		// Send OnEvent ScaleUI to all exceptions that are waiting to get the right values after scaling
		if(OnUIRescaling != null)
			OnUIRescaling();
	}

	/// <summary>
	/// Only scales to pixels, without applying the density settings of the selected resolution
	/// </summary>
	public void ScaleCanvas()
	{
		// Scale is DPI / 160, so 320 DPI gives 2. An unknown DPI (0) keeps 1. In the editor it
		// returns before any scaler is changed.
		if(Debug.isDebugBuild)
			Debug.Log("Scaling Canvas");

		// Remove density setting from the Canvas scalers
		if(Settings.DPI == 0)
			Debug.LogWarning("<color=red>Can't determine DPI, leaving the scale 1</color>");

		// DPI on most devices are 160 -> 1
		float scale = Settings.DPI == 0 ? 1 : Settings.DPI * 0.00625f;

		// Baseviewport height is already taken into account
		if(Application.isEditor)
		{
			Debug.Log("Editor so no scaling needed");
			return;
		}

		if(Debug.isDebugBuild)
			Debug.Log("<color=yellow>DPI: " + Settings.DPI + " Scale: " + scale + "</color>");

		foreach(CanvasScaler scaler in canvasScalerList)
		{
			if(scaler != null)
				scaler.scaleFactor = scale;
			else
				Debug.LogWarning("Scaler is List null in MainUI");
		}
	}

    public Vector2 ScreenSizePortrait { get { return screenSizePortrait; } }

    /// <summary>
    /// A DPI of 0 or 96 is treated as 1:1. Otherwise one dp is DPI / 160 pixels.
    /// </summary>
    public static float DPToPixel(int dp)
    {
        if(Settings.DPI == 0 || Settings.DPI == 96)
            return dp;

// For the iPhone 6 plus
		if(Settings.IsiPhonePlus)
			return dp * 2.50625f; // Magic number

		return dp * (Settings.DPI / 160);
	}

	/// <summary>
	/// Inverse of DPToPixel, floored. The 401 equals 2.50625 × 160, matching the iPhone Plus factor
	/// there.
	/// </summary>
	public static int PixelToDP(float px)
	{
		if(Settings.DPI == 0 || Settings.DPI == 96)
			return Mathf.FloorToInt(px);

// For the iPhone 6 plus, gives the best scaling results
		if(Settings.IsiPhonePlus)
			return Mathf.FloorToInt(px * 160 / 401); // Magic number

		return Mathf.FloorToInt(px * 160 / Settings.DPI);
	}

	/// <summary>
	/// Re-reads the portrait size and notifies listeners like Initialize does, but without
	/// rescaling the canvases.
	/// </summary>
	private void ReScale()
	{
        screenSizePortrait = mainUICanvas.sizeDelta;

		if(OnUIRescaling != null)
			OnUIRescaling();
	}
}
