/*
 * Polls the screen size every frame in a coroutine on the given MonoBehaviour and raises both
 * static events when either dimension changes. It also supplies a DPI with a 300 fallback and a
 * pixel-to-centimetre conversion.
 */
using System.Collections;
using UnityEngine;

namespace Lanneza
{
public class ScreenTracker
{
	MonoBehaviour parent;

	float width;
	float height;

	public static float dpi {
		get {
			float DPI = Settings.DPI;
			if (DPI == 0) {
				DPI = 300;
			}
			return DPI;
		}
	}

	public ScreenTracker(MonoBehaviour parent)
	{
		this.parent = parent;
	}

	public void Start()
	{
		parent.StartCoroutine(Track());
	}

	IEnumerator Track()
	{
		while (true) {
			float newWidth = Screen.width;
			float newHeight = Screen.height;

			// The stored size starts at zero, so the first frame fires both events with the
			// starting size.
			if (newWidth != width || newHeight != height) {
				width = newWidth;
				height = newHeight;

				if (ScreenChanged != null) {
					ScreenChanged(width, height);
				}
				if (OnScreenResize != null) {
					OnScreenResize();
				}
			}

			yield return null;
		}
	}

	public delegate void ScreenChangedHandler (float width, float height);
	public static event ScreenChangedHandler ScreenChanged;

	public delegate void ScreenChangedEventHandler ();
	public static event ScreenChangedEventHandler OnScreenResize;

	//Extra
	public static float PXtoCM(float px)
	{
		float inch = 2.54f;
		float d = dpi / inch;
		// Example: at 300 dpi there are about 118.1 pixels per centimetre, so 300 px is 2.54 cm.
		return px / d; 
	}
}
}
