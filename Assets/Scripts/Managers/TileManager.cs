/*
 * Owns the live tile lists: the object tiles from the loader and the VR content tiles of the
 * currently opened object. Initializing either list destroys the tiles already in it before asking
 * TileLoader for new ones. Opening an object also records its object tile as the current
 * selection. Next and previous lookups step through the VR list with wraparound, and object
 * lookups go through a copy of the object list with destroyed tiles filtered out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

public class TileManager : MonoBehaviour {
    #region Variables

    #region SerializeField - private

    [SerializeField]
    private GameObject objectTileParent;
    [SerializeField]
    private RectTransform objectWindow;
    [SerializeField]
    private GameObject vrImageParent;
    [SerializeField]
    private Text vrImageWindowTitle;
    [SerializeField]
    private RectTransform vrImageWindow;
    [SerializeField]
    private TileLoader tileLoader;

    #endregion

    private List<Tile> objectTileList = new List<Tile>();
    private List<Tile> vrContentTileList = new List<Tile>();

    private Tile currentSelectedTile;

    #endregion

    #region Get Methods

    public GameObject ObjectTileParent {
        get { return objectTileParent; }
    }

    public GameObject VRImageParent {
        get { return vrImageParent; }
    }

    public List<Tile> ObjectTileList {
        get {
            // Returns a new list on each call. Unity's == treats destroyed tiles as null, so they
            // are left out, and changes to the result do not touch the stored list.
            return objectTileList.Where(x => x != null).ToList();
        }
    }

    public List<Tile> VRImageTileList {
        get {
            // Unlike ObjectTileList, this returns the stored list itself, which is null if the
            // loader returned null.
            return vrContentTileList;
        }
    }

    public RectTransform ObjectWindow {
        get { return objectWindow; }
    }

    public RectTransform VRImageWindow {
        get { return vrImageWindow; }
    }

    public TileLoader TileLoader {
        get { return tileLoader; }
    }

    public Tile CurrentSelectedTile {
        get { return currentSelectedTile; }
    }

    #endregion

    public void InitializeObjectTiles() {
        CleanTileList(objectTileList);

        // The old tiles are destroyed before loading. A null from the loader leaves the field
        // null, which TileListFilled reports as not filled.
        objectTileList = tileLoader.LoadObjectTiles();
    }

    public bool TileListFilled {
        get {
            if (objectTileList == null || ObjectTileList.Count == 0)
                return false;
            else
                return true;
        }
    }

    public void InitializeVRImageTiles(Tile tile) {
        if (Debug.isDebugBuild)
            Debug.Log(string.Format("Initialize VRImage Tiles for ID: {0}", tile.ObjectID));

        CleanTileList(vrContentTileList);
        
        if (vrImageWindowTitle != null)
            vrImageWindowTitle.text = tile.Description;

        vrContentTileList = tileLoader.LoadVRImageTiles(tile);
        currentSelectedTile = GetOriginalObjectTile(tile);

        if (currentSelectedTile == null)
            Debug.LogError("Current tile is null!");
    }

    public Tile GetFirstVRContentTile(Tile objectTile) {
        // Rebuilds the VR list first and destroys any VR tiles from an earlier call, so references
        // to those tiles then point at destroyed objects.
        InitializeVRImageTiles(objectTile);

        if (VRImageTileList.Count == 0)
            return null;

        return VRImageTileList.FirstOrDefault();
    }

    public Tile GetFirstVRContentTile() {
        Tile tile = VRImageTileList.FirstOrDefault();

        if (tile == null)
            Debug.LogError("Error can't get first tile");

        return tile;
    }

    public Tile GetVRTileByID(int ID) {
        return vrContentTileList.Find(t => t.VrContentID == ID);
    }

    public Tile GetOriginalObjectTile(Tile objectTile) {
        // Returns null when no object tile has that ID, while the int overload below throws
        // InvalidOperationException through First.
        return ObjectTileList.Where(x => x.ObjectID == objectTile.ObjectID).FirstOrDefault();
    }

    public Tile GetOriginalObjectTile(int objectID) {
        return ObjectTileList.Where(x => x.ObjectID == objectID).First();
    }

    public List<Tile> GetActiveTileList() {
        List<Tile> tempList = new List<Tile>();

        foreach (Tile tile in ObjectTileList) {
            if (tile != null && tile.gameObject.activeSelf)
                tempList.Add(tile);
        }

        return tempList;
    }

    public void CleanTileList(List<Tile> tileList) {
        if (tileList == null)
            return;

        if (tileList.Count == 0)
            return;

        foreach (Tile tile in tileList)
        {
            if (tile)
                tile.DestroyTile();
        }

        tileList.Clear();
        // A full garbage collection is forced after every non-empty clean.
        System.GC.Collect();
    }

    public Tile GetNextTile(Tile current) {
        Tile tile = null;

        if (current && vrContentTileList.Count > 0) {
            int currentIndex = -1;

            // IndexOf gives -1 for a tile not in the list, so the index becomes 0 and the first
            // tile is returned. The last tile wraps to 0 too; e.g. with 3 tiles, index 2 + 1 = 3
            // resets to 0.
            currentIndex = vrContentTileList.IndexOf(current) + 1;

            if (currentIndex >= vrContentTileList.Count || currentIndex == -1)
                currentIndex = 0;

            tile = vrContentTileList[currentIndex];
        } else
            Debug.LogError("Current is null");

        return tile;
    }

    public Tile GetPreviousTile(Tile current) {
        Tile tile = null;

        if (current && vrContentTileList.Count > 0) {
            int currentIndex = int.MaxValue;

            // Stepping back from index 0, or from a tile not in the list (-1 - 1 = -2), wraps to
            // the last tile at Count - 1.
            currentIndex = vrContentTileList.IndexOf(current) - 1;

            if (currentIndex <= -1)
                currentIndex = vrContentTileList.Count - 1;

            tile = vrContentTileList[currentIndex];
        } else
            Debug.LogError("Current is null");

        return tile;
    }
}
