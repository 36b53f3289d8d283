using System;
using System.Collections.Generic;
using System.Linq;
using ZenvoDex.Analytics;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Produces interactable hotspots in the VR space with certain options
/// </summary>
public class HotspotManager : Manager<HotspotManager> 
{
    #region Unity Inspector
    [Header("Individual Hotspot Preferences")]
    [SerializeField]
    private GameObject hotspotPrefab;
    [SerializeField]
    [TooltipAttribute("Layer this Hotspot should land on (PanoramaUI?)")]
    private string targetLayerMask = "PanoramaUI";
    [SerializeField]
    [TooltipAttribute("Any hotspot over the horizon value will stick to a wall, under will lie down.")]
    private int horizonValue = -5;
    [SerializeField]
    [TooltipAttribute("The assigned parent for placed hotspots. All hotspots will be childed to it")]
    private GameObject parentGameObject;
    [SerializeField]
    [TooltipAttribute("Minimum depth to consider upscaling.")]
    private int upscaleDepth = 5;
    #endregion

    // Currently spawned hotspot references
    private List<GameObject> activeGameObjects = new List<GameObject>();
    private Camera targetCameraPivot;
  
    public override void InitializeOnAwake()
    {
    }

    public void Start()
    {
        // Camera to look at in the setups, used to allow interaction in sphere
        var foundCamholder = CameraContainer.Instance.GetCamholderByName("PanoRendererDuo");
        if (foundCamholder != null)
        {
            targetCameraPivot = foundCamholder.LeftCamera;
        }
        
        // Stays null when the camera holder is missing; SpawnNewHotspot and TargetCameraTransform
        // read its transform and then fail.
        if (targetCameraPivot == null)
        {
            Debug.LogError("Target Camera is invalid.", gameObject);
        }
    }
    

    public void SpawnHotspotsForTile(Tile tile)
    {
        // A null tile or a null hotspot list spawns nothing. Invalid entries are logged and
        // skipped inside SpawnNewHotspot.
        if(tile != null && tile.Hotspots != null)
            foreach (var hotspotData in tile.Hotspots)
            {
                SpawnNewHotspot(hotspotData);
            }
    }
    
    /// <summary>
    /// Build a Hotspot object placed in the sphere and returns it.
    /// 
    /// Inner workings:
    /// 1. Hotspot object is spawned in, turned to the preferred rotation, and pushed back by depth.
    /// 2. Collider is adjusted by depth (further back = smaller, further front = larger)
    /// 3. Content canvas is fixed face forward
    /// 4. Rotation uses y for azimuth and horizon, x for tilt (depending on player preference)
    /// </summary>
    public GameObject SpawnNewHotspot(TileDocumentManager.HotspotData hotspotData)
    {
        bool valid = hotspotData.Validate();

        // Invalid data returns null and adds nothing to activeGameObjects, so callers must
        // null-check the result.
        if (!valid)
        {
            Debug.LogWarning(string.Format("<color=red>HotspotData was invalidated for id {0}. Won't be added to scene.</color>\nReason: {1}", hotspotData.ID, hotspotData.ValidateStatus));
            return null;
        }
            

		GameObject newHotspot = Instantiate (hotspotPrefab);

        // Convenience and UI Layer
	    newHotspot.layer = LayerMask.NameToLayer(targetLayerMask);
        // worldPositionStays is false here, and the world position and rotation are copied next.
        // Every hotspot starts exactly at the parent's origin and orientation before it is placed.
        newHotspot.transform.SetParent(parentGameObject.transform, false);

        // Copy the transform from parent gameobject
        newHotspot.transform.position = parentGameObject.transform.position;
        newHotspot.transform.rotation = parentGameObject.transform.rotation;

        // Collect hotspot data to match its dimensions to the sphere container
        var hotspot = newHotspot.GetComponent<Hotspot>();
        // Assigned before the placement steps, which read PositionX, RotationalPositionY and Depth
        // from this component.
        hotspot.Data = hotspotData;

        // Rotate a no-offset version to match position
	    newHotspot.transform.Rotate (Vector3.up, 180 + hotspot.PositionX, Space.World); // Azimuth
		// Order matters: the azimuth turns around world up, then the horizon turns around the
		// already turned local right axis, and Translate moves along the resulting local forward.
		// The extra 180 degrees means that for an upright parent, PositionX 0 lands opposite the
		// parent's facing.
		newHotspot.transform.Rotate (Vector3.right, hotspot.RotationalPositionY); // Horizon

        // Distance from origin
	    newHotspot.transform.Translate (Vector3.forward * hotspot.Depth);

        // Cache this position
        hotspot.OriginalPosition = newHotspot.transform.position;

        // Collider resizing
        hotspot.CalculateColliderRadius();
             
	    // Canvas should face the target camera
	    hotspot.ContentCanvasGroup.transform.LookAt(targetCameraPivot.transform);


        // At or above horizonValue, rotating by the current euler x doubles the tilt, so 10
        // becomes 20. Below it, rotating by 90 minus x brings the total to 90 so the hotspot lies
        // flat. eulerAngles.x is read back in 0..360, so a tilt of -10 reads as 350.
        if (!hotspot.Data.IgnoreHorizon)
        {
            // If positioned above 0 or above the horizon value (default -5, because the earth is round) stick to the sphere
            // Otherwise lay down
            newHotspot.transform.Rotate(Vector3.right, hotspot.PositionY >= horizonValue
                ? newHotspot.transform.eulerAngles.x
                : 90 - newHotspot.transform.eulerAngles.x);
        }

        // Cache the rotated value for usage in the hotspot component later
        hotspot.OriginalRotation = newHotspot.transform.eulerAngles;

        // Only hotspots tracked here are destroyed by RemoveActiveHotspots.
        activeGameObjects.Add(newHotspot);

        return newHotspot;
	}

    public void RemoveAndRegenerate()
    {
        RemoveActiveHotspots();
        SpawnHotspotsForTile(Manager<PanoramaManager>.Instance.CurrentTile);
    }

    /// <summary>
    /// Destroys all currently spawned hotspots
    /// </summary>
    public void RemoveActiveHotspots()
    {
        // Object.Destroy is deferred to the end of the frame, so after RemoveAndRegenerate the old
        // and new hotspots coexist until then.
        activeGameObjects.ForEach(Object.Destroy);
        activeGameObjects.Clear();
    }

    #region Accessors
    public Transform TargetCameraTransform
    {
        // Throws if Start found no camera.
        get { return targetCameraPivot.transform; }
    }

    public int UpscaleDepth
    {
        get { return upscaleDepth; }
    }
    #endregion

}
