/*
 * Builds tile GameObjects from the tile document held by Master's TileDocumentManager.
 * LoadObjectTiles turns each object collection into an ObjectTile under the object tile parent.
 * LoadVRImageTiles looks up one object's collection by ID and turns its jpg entries into
 * VRImageTiles and its mp4 entries into VRVideoTiles under the VR parent. Each tile gets its
 * fields before InitializeTile is called. TileManager keeps the returned lists, the loader holds
 * no list itself, and a null return means the data could not be used.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TileLoader : MonoBehaviour {
    /// <summary>
    /// Prefabs cloned by the Create methods; each must carry the matching tile component, or
    /// GetComponent returns null.
    /// </summary>
    [SerializeField]
    private GameObject objectTilePrefab;
    [SerializeField]
    private GameObject vrImageTilePrefab;
    [SerializeField]
    private GameObject vrVideoTilePrefab;

    /// <summary>
    /// Returns one ObjectTile per object collection in document order, or null when the document
    /// reports an error or lacks customer or object data. A collection whose ID is not an integer
    /// makes int.Parse throw, which leaves the tiles already created in the scene but returns no
    /// list.
    /// </summary>
    public List<Tile> LoadObjectTiles() {
        if (Debug.isDebugBuild)
            Debug.Log("<color=yellow>Loading Object Tiles</color>");

        List<Tile> tempList = new List<Tile>();

        TileDocumentManager.Data tileData = Master.Instance.TileDocumentManager.TileDocumentData;

        // A non-empty Error takes precedence over any data present. The error window appears only
        // in debug builds, but null is returned in every build.
        if (tileData != null && string.IsNullOrEmpty(tileData.Error) == false) {
            if (Debug.isDebugBuild)
                ErrorWindow.CreateErrorWindow("Data Error (Debug Build Only)", "Error in data:\n" + tileData.Error, WindowCode.CantDownloadContent, 100);
            return null;                
        }

        if (tileData == null || tileData.Customer == null || tileData.Customer.Objects == null) {
            Debug.LogError("Null refs in either customer or objects");
            return null;
        }

        List<TileDocumentManager.ObjectCollection> objCol = tileData.Customer.Objects;

        if (objCol == null) {
            Debug.LogError("Object Collection is null");
            return null;
        }

        // An empty collection is not an error: the loop is skipped and an empty list is returned.
        if (objCol.Count == 0) {
            if (Debug.isDebugBuild)
                Debug.Log("<color=red>Zero objects in the collection, nothing uploaded?</color>");
        }

        // Counts only the password-free collections seen so far; tiles stay active while this
        // count is at most 5.
        int activeTileCount = 0;
        foreach (TileDocumentManager.ObjectCollection collection in objCol) {
            ObjectTile objectTile = CreateObjectTile();
            objectTile.Description = collection.GetDescription();
            objectTile.ObjectID = int.Parse(collection.ID);
            objectTile.SetMoreInfoLink(collection.InfoURL);
            objectTile.SetYoutubeLink(collection.YoutubeURL);
            objectTile.EncryptedPassword = collection.Password;
            objectTile.OverrideID = collection.DirectoryName;
            objectTile.InitializeTile();

            tempList.Add(objectTile);

            // The check runs before this tile's own increment. Example: with collections A to H
            // all password-free, A to F see counts 0 to 5 and are active, while G and H see 6 and
            // 7 and are not. A password-protected tile never advances the count, so it is active
            // whenever it comes before the sixth open one.
            objectTile.SetActiveTile(activeTileCount <= 5 ? true : false);
            if (string.IsNullOrEmpty(collection.Password))
                activeTileCount++;
        }

        if (Debug.isDebugBuild)
            Debug.Log("<color=green>Created all Object tiles, returning the list</color>");
        
        return tempList;            
    }

    /// <summary>
    /// True only when the document holds a collection whose ID string equals objectID's decimal
    /// text and that collection has at least one VR entry. IDs are compared as strings, so a stored
    /// ID of "007" does not match 7.
    /// </summary>
    public bool VRImageAvailable(int objectID) {
        TileDocumentManager.Data tileData = Master.Instance.TileDocumentManager.TileDocumentData;

        if (tileData == null || tileData.Customer == null || tileData.Customer.Objects == null || tileData.Customer.Objects.Count == 0)
            return false;

        TileDocumentManager.ObjectCollection collection = tileData.Customer.Objects.FirstOrDefault(x => x.ID == objectID.ToString());

        if (collection == null)
            return false;

        if (collection.VRContent.Count == 0)
            return false;

        return true;
    }
    
    /// <summary>
    /// Builds the VR tiles for tile's object in document order. Entries whose Extension is not
    /// exactly "jpg" or "mp4" are skipped, and the comparison is case-sensitive. Returns null when
    /// the document or customer is missing or the object is no longer listed; an object with no
    /// usable entries yields an empty list.
    /// </summary>
    public List<Tile> LoadVRImageTiles(Tile tile) {
        if (Debug.isDebugBuild)
            Debug.Log("Loading vrimage tiles for objID: " + tile.ObjectID);

        TileDocumentManager.Data tileData = Master.Instance.TileDocumentManager.TileDocumentData;

        List<Tile> tempList = new List<Tile>();

        if (tileData == null || tileData.Customer == null) {
            Debug.LogError("Tile data is null!");
            return null;
        }

        List<TileDocumentManager.ObjectCollection> objCol = tileData.Customer.Objects;
        // The object is found by string comparison, so its ID must be the same decimal text as
        // tile.ObjectID.
        TileDocumentManager.ObjectCollection collection = objCol.FirstOrDefault(x => x.ID == tile.ObjectID.ToString());

        if (Debug.isDebugBuild)
            Debug.Log(string.Format("Object Collection Found: {0}", collection != null ? true : false));

        if (collection != null) {
            List<TileDocumentManager.VRImage> content = collection.VRContent;

            if (Debug.isDebugBuild)
                Debug.Log("VR Content Amount: " + collection.VRContent.Count);

            foreach (TileDocumentManager.VRImage vrImg in content) {
                if (vrImg.Extension == "jpg") {
                    VRImageTile vrImageTile = CreateVRImageTile();
                    vrImageTile.Description = vrImg.Description;
                    vrImageTile.ObjectID = tile.ObjectID;
                    vrImageTile.VrContentID = int.Parse(vrImg.ID);
                    // Stereo image display is kept only when the entry asks for it, the device is
                    // not a tablet and enough memory is available; video tiles below take the
                    // entry flag unchanged.
                    vrImageTile.Stereoscopic = vrImg.Stereoscopic && !Settings.IsTablet && Settings.HasEnoughMemoryAvailable;
                    vrImageTile.Hotspots = vrImg.Hotspots;
                    vrImageTile.FocusAngle = vrImg.FocusAngle;

                    // Picks the most specific sound present: the entry's own sound if it has a
                    // timestamp, else the object's sound, else none. Example: an empty entry
                    // timestamp with a set collection timestamp gives Object, so the tile's sound
                    // URL points at the object's track.
                    if (string.IsNullOrEmpty(vrImg.SoundTimestamp) == false)
                        vrImageTile.SoundLayer = SoundEngine.SoundLayer.VrContent;
                    else if (string.IsNullOrEmpty(collection.SoundTimestamp) == false)
                        vrImageTile.SoundLayer = SoundEngine.SoundLayer.Object;
                    else
                        vrImageTile.SoundLayer = SoundEngine.SoundLayer.None;

                    vrImageTile.OverrideID = collection.DirectoryName;
                    vrImageTile.InitializeTile();

                    if (vrImageTile != null)
                        tempList.Add(vrImageTile);
                } else if (vrImg.Extension == "mp4") {
                    VRVideoTile vrVideoTile = CreateVRVideoTile();
                    vrVideoTile.Description = vrImg.Description;
                    vrVideoTile.ObjectID = tile.ObjectID;
                    vrVideoTile.VrContentID = int.Parse(vrImg.ID);
                    vrVideoTile.Stereoscopic = vrImg.Stereoscopic;
                    vrVideoTile.Hotspots = vrImg.Hotspots;
                    vrVideoTile.FocusAngle = vrImg.FocusAngle;
                    vrVideoTile.MaxResolutionSuffix = vrImg.MaxResolutionSuffix;
                    // Video tiles always use the VrVideo layer. Whether 3D sound and subtitles
                    // exist depends only on whether their timestamps are non-empty.
                    vrVideoTile.SoundLayer = SoundEngine.SoundLayer.VrVideo;
                    vrVideoTile.SupportsThreeDSound = string.IsNullOrEmpty(vrImg.TbeSoundTimestamp) == false;
                    vrVideoTile.SupportsSubtitle = string.IsNullOrEmpty(vrImg.SubtitleTimestamp) == false;
                    vrVideoTile.AutoProceed = vrImg.AutoProceed;
                    vrVideoTile.OverrideID = collection.DirectoryName;
                    vrVideoTile.InitializeTile();

                    if (vrVideoTile != null)
                        tempList.Add(vrVideoTile);
                }
            }

            if (Debug.isDebugBuild)
                Debug.Log("VR Content Tiles in Temp List: " + tempList.Count);
        } else {
            // If we're inside the vr image window and the object has been taken down we want to jump back and tell the user that it's unavailable
            if (Manager<MenuStates>.Instance.CurrentState.State == MenuStates.State.VRImageView)
                Manager<MenuStates>.Instance.CloseSideWindow(Manager<MenuStates>.Instance.CurrentState);
            return null;
        }

        return tempList;
    }

    /// <summary>
    /// Each Create method clones its prefab, names the clone after the tile type and parents it
    /// without keeping world position, so the clone follows the parent's layout. Object tiles go
    /// under the object parent, and both VR kinds share the VR parent.
    /// </summary>
    private ObjectTile CreateObjectTile() {
        GameObject prefab = Instantiate(objectTilePrefab);
        prefab.name = "ObjectTile";
        Transform tileParent = Master.Instance.TileManager.ObjectTileParent.transform;
        prefab.transform.SetParent(tileParent, false);
        return prefab.GetComponent<ObjectTile>();
    }

    private VRImageTile CreateVRImageTile() {
        GameObject prefab = Instantiate(vrImageTilePrefab);
        prefab.name = "VRImageTile";
        Transform tileParent = Master.Instance.TileManager.VRImageParent.transform;
        prefab.transform.SetParent(tileParent, false);
        return prefab.GetComponent<VRImageTile>();
    }

    private VRVideoTile CreateVRVideoTile() {
        GameObject prefab = Instantiate(vrVideoTilePrefab);
        prefab.name = "VRVideoTile";
        Transform tileParent = Master.Instance.TileManager.VRImageParent.transform;
        prefab.transform.SetParent(tileParent, false);
        return prefab.GetComponent<VRVideoTile>();
    }
}
