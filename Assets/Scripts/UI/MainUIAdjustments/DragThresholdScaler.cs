using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(EventSystem))]
public class DragThresholdScaler : MonoBehaviour
{
	[SerializeField]
	private int dPDrag = 30; // 30dp drag threshold  

	/// <summary>
	/// At 320 DPI the 30 dp threshold becomes 60 pixels; the int cast drops fractions.
	/// </summary>
	public void Start()
	{
		// At first width/height 30 dp convert pixel, by using the dpi propert from the device  
		EventSystem.current.pixelDragThreshold = (int)UIScaler.DPToPixel(dPDrag);  
	}
}
