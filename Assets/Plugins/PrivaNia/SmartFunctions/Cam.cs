using UnityEngine;

namespace Lanneza
{
/// <summary>
/// Converts between perspective field of view and orthographic size so both cameras frame the same
/// height at the focus point's distance.
/// </summary>
public class Cam
{
	/// <summary>
	/// Gets the FOV needed to perfectly match orthographic to perspective camera with same camera/focus point distance
	/// </summary>
	public static float FOVToOrtho(Camera cam, Transform focusPoint)
	{
		return FOVToOrtho(cam.transform.position, cam.fieldOfView, focusPoint.position);
	}

	public static float FOVToOrtho(Vector3 camLocation, float fov, Vector3 focusPoint)
	{
		// Returns the orthographic size (half-height), not an angle. Example: fov 60 at distance
		// 10 gives tan(30°)·10 ≈ 5.77.
		return Mathf.Tan((fov / 2) * Mathf.Deg2Rad) * Vector3.Distance(camLocation, focusPoint);
	}

	/// <summary>
	/// Gets the FOV needed to perfectly match perspective to orthographic camera with same camera/focus point distance
	/// </summary>
	public static float OrthoToFOV(Camera cam, Transform focusPoint)
	{
		return OrthoToFOV(cam.transform.position, cam.orthographicSize, focusPoint.position);
	}

	public static float OrthoToFOV(Vector3 camPos, float ortho, Vector3 focusPoint)
	{
		// Inverse of FOVToOrtho: size 5.77 at distance 10 gives 2·atan(0.577) ≈ 60 degrees.
		return Mathf.Atan(ortho / Vector3.Distance(camPos, focusPoint)) * Mathf.Rad2Deg * 2;
	}

	public static float GetFovForFit(float w, float h, Vector3 camPos, float aspect, Vector3 targetCenter)
	{
		// Taking the larger of h and w/aspect makes both dimensions fit. A zero distance drives
		// the angle to 180.
		return 2.0f * Mathf.Atan( Mathf.Max( h, w / aspect ) * 0.5f / Vector3.Distance(camPos, targetCenter) ) * Mathf.Rad2Deg;
	}

	public static float CameraDistanceToEncapsulateBounds(float aspect, Bounds b, float margin, float fov)
	{
		float wantedHeight = b.extents.y + margin;
		Vector3 p = b.max;
		p.y = b.center.y;
		// Horizontal diagonal of the box in x and z, ignoring y. With extents (1,1,1) this is 2·√2
		// ≈ 2.83.
		float objectWidth = Vector3.Distance(p, b.center) * 2;
		if (wantedHeight * aspect < objectWidth + 2 * margin) {
			wantedHeight = (2 * margin + objectWidth) / aspect;
		}
		float rad = wantedHeight * 0.5f / Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
		// Example: aspect 1, margin 0, fov 90 and the box above give rad 1.41 and a result of
		// 4.24.
		return rad + objectWidth;
	}
}
}
