/*
 * Builds and drives a ring-shaped browser of object tiles, grouped in rows of at most
 * maxHorizontalTiles. StartObjectBrowser clears old rows, copies each active tile from the tile
 * manager into a new browser tile and hands it to AddToRow, which fills currentRow first and then
 * appends rows. Only three rows are shown at once: currentRow in the middle, the next row above
 * and the previous row below, with navigation wrapping around the ends of the list. Thumbnails are
 * loaded for shown rows and unloaded for rows that leave view, and DeactivateBrowser(false) keeps
 * the rows built so ActivateBrowser can reshow them without rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ObjectBrowser : Manager<ObjectBrowser>{
	

[SerializeField]
private GameObject objectBrowserParent;

[SerializeField]
private GameObject objectBrowserCanvas;

[SerializeField]
private GameObject duoCamera;

[SerializeField]
private Camera leftCamera;
[SerializeField]
private Camera rightCamera;

[SerializeField]
private GameObject browserTilePrefab;

/// <summary>
/// Start and CleanUp put this row into rows, and GoToRow only sets it to a row taken from rows, so
/// the IndexOf lookups in GetNextRow and GetPreviousRow find it.
/// </summary>
[SerializeField]
private ObjectRow currentRow = new ObjectRow(); 
[SerializeField]
private List<ObjectRow> rows = new List<ObjectRow>();

/// <summary>
/// Upper bound used by AddToRow; ObjectRow spaces tiles a tenth of a circle apart, which matches
/// the default of 10.
/// </summary>
[SerializeField]
private int maxHorizontalTiles = 10;

[SerializeField]
private GameObject nextRowButton;
[SerializeField]
private Text nextRowText;

[SerializeField]
private GameObject previousRowButton;
[SerializeField]
private Text previousRowText;

private bool isBrowserActive;
private bool isTileActivated;

public bool IsBrowserActive{
	get{ return isBrowserActive; }
	set{ isBrowserActive = value; }
}

	public Camera RightCamera{
		get{
			return rightCamera;
		}
		set{
			rightCamera = value;
		}
	}

	public Camera LeftCamera{
		get{
			return leftCamera;
		}
		set{
			leftCamera = value;
		}
	}

public bool IsTileActivated{
	get{
		return isTileActivated;
	}
	set{
		isTileActivated = value;
	}
}

	public override void InitializeOnAwake(){

	}

	public void Start(){
		rows.Add(currentRow);
		objectBrowserParent.SetActive(false);
	}

	[ContextMenu("Start Browser")]
	public void StartObjectBrowser(){
		// Runs before the empty checks, so an early return still leaves rows holding only the
		// emptied currentRow.
		CleanUp();

		List<Tile> allObjects = Master.Instance.TileManager.ObjectTileList;

		if(allObjects.Count == 0){
			return;
		}

		// Only this list becomes browser tiles; the check on ObjectTileList above just ends the
		// call sooner when the tile manager holds nothing.
		var tileList = Master.Instance.TileManager.GetActiveTileList() ;

		if(tileList.Count == 0){
			return;
		}

		Manager<MainUI>.Instance.ObjectBrowserMode();

		Screen.orientation = ScreenOrientation.Landscape;

		IsTileActivated = false;

		objectBrowserParent.SetActive(true);

		InitializeTiles(tileList);

		IsBrowserActive = true;
	}
	
	[ContextMenu("Stop Browser")]
	public void StopObjectBrowser(){
		Screen.orientation = ScreenOrientation.Portrait;
		Manager<MainUI>.Instance.UICanvas.gameObject.SetActive(true);
		DeactivateBrowser(true); // clean up when this is triggered from UI button
	}

	/// <summary>
	/// With cleanUp the rows and their tiles are destroyed; without it they stay built and only
	/// their thumbnails are dropped, so a later ActivateBrowser can reshow them as they were.
	/// </summary>
	public void DeactivateBrowser(bool cleanUp){

		if(cleanUp){
			CleanUp();
		}
		else{
			UnloadAllImages();
		}

		duoCamera.transform.rotation = Quaternion.identity;
		objectBrowserParent.SetActive(false);

		IsBrowserActive = false;
	}

	public void ActivateBrowser(){
		objectBrowserParent.SetActive(true);

		// An empty currentRow means nothing was built, or the single-tile path of InitializeTiles
		// ran, which adds no tile to a row, so a full rebuild is done instead.
		if(currentRow.RowTileList.Count == 0){
			StartObjectBrowser();
			return;
		}

		// Reshowing through SetCurrentRows reloads thumbnails dropped by DeactivateBrowser(false).
		ResetScales();
		SetCurrentRows();
		EnableActivators();

		Manager<MainUI>.Instance.ObjectBrowserMode();

		IsBrowserActive = true;
		isTileActivated = false;
	}


	void ResetScales(){
		foreach(ObjectRow row in rows){
			if(row != null && row.ActiveSelf){
				row.ResetScale();
			}
		}
	}

	public void DisableActivators(){
		foreach(ObjectRow row in rows){
			if(row != null){
				row.DisableActivators();
			}
		}
	}

	void EnableActivators(){
		foreach(ObjectRow row in rows){
			if(row != null){
				row.EnableActivators();
			}
			else{
				Debug.LogError("Row is null");
			}
		}
	}

	/// <summary>
	/// Destroys every row's GameObject and thumbnails, then leaves rows with currentRow as its only
	/// entry, the state AddToRow starts from.
	/// </summary>
	void CleanUp(){
		foreach(ObjectRow row in rows){
			if(row != null){
				row.UnloadThumbnails();
				row.ClearRow();
			}
			else{
				Debug.LogError("Row is null?");
			}
		}
		rows.Clear();
		rows.Add(currentRow);
	}

	void InitializeTiles(List<Tile> tileList){
		currentRow.InitializeRowGO(objectBrowserCanvas);

		if(tileList.Count == 1){
			// Just one tile, instantiate that one and click on it immediatly
			GameObject browserTile = Instantiate(this.browserTilePrefab);
			
			ObjectBrowserTile oBTile = browserTile.GetComponent<ObjectBrowserTile>();
			
			// Copy info from Tile!
			Tile orginalTile = tileList.First();
			CopyTileInfo(orginalTile, oBTile);

			BrowserTileActivator activator = oBTile.GetComponentInChildren<BrowserTileActivator>();

			activator.ActivateTile();
			// The copy is never added to a row, so currentRow stays empty and a later
			// ActivateBrowser call rebuilds through StartObjectBrowser.
			Destroy(browserTile);

			return;
		}

		foreach(Tile tile in tileList){
			if(tile.gameObject.activeSelf){
				GameObject browserTile = Instantiate(this.browserTilePrefab);
				browserTile.name = "BrowserTile";
				
				ObjectBrowserTile oBTile = browserTile.GetComponent<ObjectBrowserTile>();
				
				// Copy info from Tile!
				CopyTileInfo(tile, oBTile);
				
				if(browserTile != null){							
					AddToRow(browserTile);
				}		
			}		
		}

		// Called with currentRow itself, GoToRow hides every row and reshows only currentRow and
		// its two neighbours; PositionRowTiles then places and turns the tiles of all rows, hidden
		// ones included.
		GoToRow(currentRow);

		PositionRowTiles();
	}

	void UnloadAllImages(){
		foreach(ObjectRow row in rows){
			row.UnloadThumbnails();
		}
	}

	void LoadRowImages(){
		foreach(ObjectRow row in rows){
			if(row != null){
				if(row.ActiveSelf){
					row.LoadThumbnails();
					StartCoroutine(row.SlowLoadThumbnails());
				}
			}
			else{
				Debug.LogError("row is null or inac");
			}
		}
	}

	void PositionRowTiles(){
		// Meh -->brute force, just do this for now to get the rotations right
		foreach(ObjectRow r in rows){
			r.PositionAllTilesInCircle();
			RowLookAtCamera(r);
		}
	}

	/// <summary>
	/// Example with maxHorizontalTiles 10 and 23 tiles: tiles 1 to 10 go to currentRow, 11 to 20
	/// into a new row and 21 to 23 into a third, each new RowID one above the last row's. Each tile
	/// takes its row's RowID on its activator and is parented under RowGO, so ClearRow's destroy
	/// removes it too.
	/// </summary>
	void AddToRow(GameObject browserTileObject){
		// Current row is as long as horizontal tile count
		if(currentRow.RowTileList.Count < maxHorizontalTiles){
			currentRow.RowTileList.Add(browserTileObject);
			browserTileObject.GetComponentInChildren<BrowserTileActivator>().RowID = currentRow.RowID;
			browserTileObject.transform.SetParent(currentRow.RowGO.transform);
		}
		else{ // otherwise add to last row or create new one
			ObjectRow lastRow = rows.Last();
			
			if(lastRow != currentRow && lastRow.RowTileList.Count < maxHorizontalTiles){ // last row also has room
				lastRow.RowTileList.Add(browserTileObject);
				browserTileObject.GetComponentInChildren<BrowserTileActivator>().RowID = lastRow.RowID;
				browserTileObject.transform.SetParent(lastRow.RowGO.transform);
			}
			else{ // last row has no room, make new row
				ObjectRow newRow = new ObjectRow();
				newRow.InitializeRowGO(objectBrowserCanvas);
				newRow.RowID = lastRow.RowID + 1;
				newRow.RowGO.name = "ObjectRow " + newRow.RowID;
				rows.Add(newRow);

				newRow.RowTileList.Add(browserTileObject);
				browserTileObject.GetComponentInChildren<BrowserTileActivator>().RowID = newRow.RowID;
				browserTileObject.transform.SetParent(newRow.RowGO.transform);

			}					
		}
	}

	void SetCurrentRows(){
		StopAllCoroutines(); // the thumbnail loaders of the rows shown before
		// Midden
		if(currentRow != null){
			currentRow.SetActive(true);

			currentRow.LoadThumbnails();
			StartCoroutine(currentRow.SlowLoadThumbnails());

			currentRow.SetYPosition(ObjectRow.Row.Middle);
			RowLookAtCamera(currentRow);
		}
		else{
			Debug.LogError("Currentrow is null");
			return;
		}
		
		// Boven
		ObjectRow topRow = GetNextRow(currentRow);
		if(topRow != null && topRow != currentRow){			
				topRow.SetActive(true);
				topRow.SetYPosition(ObjectRow.Row.Top);
				topRow.LoadThumbnails();
				StartCoroutine(topRow.SlowLoadThumbnails());
				RowLookAtCamera(topRow);
				// Buttons only show with more than three rows; with three or fewer every row is
				// already on screen. The neighbour's first tile is switched off here, and
				// ObjectRow.SetActive switches it back on when that row is shown again.
				if(rows.Count > 3){
					nextRowButton.SetActive(true);
					GameObject replacementTile = topRow.RowTileList.FirstOrDefault() ;
					if(replacementTile != null){
						replacementTile.SetActive(false);
					}
					else{
						Debug.LogError("ReplacementTile is null");
					}
				}
				else{
					nextRowButton.SetActive(false);
				}
		}
		else{
			nextRowButton.SetActive(false);	
			previousRowButton.SetActive(false);	
		}
		
		// Onder
		ObjectRow bottomRow = GetPreviousRow(currentRow);
		if(bottomRow != null && bottomRow != currentRow){			
				bottomRow.SetActive(true);
				bottomRow.SetYPosition(ObjectRow.Row.Bottom);
				bottomRow.LoadThumbnails();
				StartCoroutine(bottomRow.SlowLoadThumbnails());
				RowLookAtCamera(bottomRow);
				if(rows.Count > 3){
					previousRowButton.SetActive(true);	
					GameObject replacementTile = bottomRow.RowTileList.FirstOrDefault() ;
					if(replacementTile != null){
						replacementTile.SetActive(false);
					}
				}
				else{
					previousRowButton.SetActive(false);
				}
		}
		else{
			nextRowButton.SetActive(false);	
			previousRowButton.SetActive(false);
		}
	}

	/// <summary>
	/// Neighbours are collected before currentRow changes. Example with five rows and currentRow at
	/// index 0: the old set is rows 0, 4 and 1; moving to index 1 shows rows 1, 0 and 2, so only
	/// row 4 stays hidden and has its thumbnails unloaded.
	/// </summary>
	void GoToRow(ObjectRow middleRow){
		List<ObjectRow> changedRows = new List<ObjectRow>();
		changedRows.Add(currentRow);
		changedRows.Add(GetPreviousRow(currentRow));
		changedRows.Add(GetNextRow(currentRow));

		foreach(ObjectRow row in rows){
			row.RowGO.SetActive(false);
		}

		currentRow = middleRow;
		int index = rows.IndexOf(currentRow);

		// IndexOf is zero-based, so the labels show one-based row numbers.
		index++;
		nextRowText.text = "Current Row: " + index.ToString();
		previousRowText.text = "Current Row: " + index.ToString();
		
		SetCurrentRows();

		// unload the removed rows...
		foreach(ObjectRow r in changedRows){
			if(!r.ActiveSelf){
				r.UnloadThumbnails();
			}
		}
	}

	public void GoToNextRow(){
		ObjectRow nextRow = GetNextRow(currentRow);
		if(nextRow != null && nextRow != currentRow){
			GoToRow(nextRow);
		}
	}

	public void GoToPreviousRow(){
		ObjectRow prevRow = GetPreviousRow(currentRow);
		if(prevRow != null && prevRow != currentRow){
			GoToRow(prevRow);
		}	
	}

	/// <summary>
	/// From the last row this wraps to rows[0], and a row not in the list (IndexOf gives -1) also
	/// yields rows[0]; with a single row it returns fromRow itself, which callers test for.
	/// </summary>
	ObjectRow GetNextRow(ObjectRow fromRow){
		int index = rows.IndexOf(fromRow);
		index = index + 1;
		ObjectRow or = null;

		if(index >= rows.Count){
			or = rows.First();
		}
		else{
			or = rows[index];
		}

		return or;
	}

	/// <summary>
	/// From index 0, or from a row not in the list, this wraps to the last row.
	/// </summary>
	ObjectRow GetPreviousRow(ObjectRow fromRow){
		int index = rows.IndexOf(fromRow);
		index  = index - 1;
		ObjectRow or = null;

		if(index <= -1){
			or = rows.Last();
		}
		else{
			or = rows[index];
		}

		return or;
	}

	public ObjectRow GetRowByID(int id){
		return rows.Where(x => x.RowID == id).FirstOrDefault();
	}

	/// <summary>
	/// Searches the tiles of every row, hidden ones included, and returns the Tile of the first
	/// whose ObjectID matches, or null.
	/// </summary>
	public Tile GetBrowserTile(int objectID){ 
		var list = rows.SelectMany(x => x.RowTileList).ToList();;

		foreach(GameObject tile in list){
			Tile bTile = tile.GetComponent<Tile>();

			if(bTile.ObjectID == objectID){
				return bTile;
			}
		}

		return null;
	}

	public void RowOnTop(ObjectRow row){
		if(row == null){
			Debug.LogError("Can't put a null referenced row on top");
			return;
		}

		RectTransform rt = row.RowGO.GetComponent<RectTransform>();
		// Later siblings in a UI canvas are drawn over earlier ones, so this brings the row to the
		// front.
		rt.SetAsLastSibling();
	}

	void RowLookAtCamera(ObjectRow row){
		foreach(GameObject tileGO in row.RowTileList){
			Tile tile = tileGO.GetComponent<Tile>();
			Vector3 diff = (tile.transform.position - duoCamera.transform.position);
				 			
			// A zero vector has no direction for LookRotation, so a tile placed exactly at the
			// camera keeps its rotation; every other tile turns its forward axis along the line
			// from the camera to itself.
			if(diff != Vector3.zero){
				tile.transform.rotation = Quaternion.LookRotation(diff);
			}
		}
	}

	public void Home(){
		// Clean panorama
		Manager<PanoramaManager>.Instance.ClearPanorama();
		ActivateBrowser();
	}

	/// <summary>
	/// Only these four fields are copied onto the new browser tile.
	/// </summary>
	void CopyTileInfo(Tile from, ObjectBrowserTile to){
		to.ObjectID = from.ObjectID;
		to.Description = from.Description;
		to.SoundLayer = from.SoundLayer;
		to.OverrideID = from.OverrideID;
	}

}
