/*
 * Holds one browser row: its tile GameObjects, the RectTransform parent RowGO and a RowID that
 * tile activators refer to. ObjectBrowser creates rows, places their tiles on a circle and sets
 * each row to one of three heights. LoadThumbnails must run before SlowLoadThumbnails is started,
 * since the first fills the list the second works through.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ObjectRow{
	public List<GameObject> RowTileList = new List<GameObject>();

	public int RowID;
	public GameObject RowGO;
			
	public enum Row{
		Top,
		Middle,
		Bottom
	}
	/// <summary>
	/// Filled by LoadThumbnails with tiles that lack a texture; SlowLoadThumbnails copies it when
	/// it starts.
	/// </summary>
	List<Tile> thumbnailLoadList = new List<Tile>();

	public ObjectRow(){}

	public void InitializeRowGO(GameObject parent){
		// RowGO is created only once; later calls keep the existing object and its parent.
		if(RowGO == null){
			RowGO = new GameObject("ObjectRow");
			RowGO.transform.SetParent(parent.transform);
			RowGO.AddComponent<RectTransform>();
		}
	}

	public void PositionAllTilesInCircle(){		
	    // The step is fixed at a tenth of a circle (36°) whatever the count, so ten tiles close
	    // the ring and an eleventh would land on the first. Example: tile 3 sits at 108°, x =
	    // 530·sin 108° ≈ 504, z = 530·cos 108° ≈ −164; tile 0 is at (0, y, 530). Each tile keeps
	    // its y.
	    float angle = 2 * Mathf.PI / 10;
	    float radius = 530f;
	    for(int i = 0; i < RowTileList.Count; i++)
	        {
	            float currentAngle = angle * i;
	            float x = radius * Mathf.Sin(currentAngle);
	            float z = radius * Mathf.Cos(currentAngle);
	            Transform tileTransform = RowTileList[i].transform;
				tileTransform.position = new Vector3(x, tileTransform.position.y, z);
	        }		
	}

	public void SetYPosition(Row row){
		// The first non-null tile's height is used for the whole row, and First throws when there
		// is none. Example with height 300: Top puts the row at y 200 with tiles pivoted on their
		// bottom edge so they extend upward, Bottom at −200 pivoted on the top edge so they extend
		// downward.
		GameObject tile = RowTileList.First(x => x != null);
		RectTransform rt = tile.GetComponent<RectTransform>();

		float newY = 0;
		float offset = 50;

		switch (row)
		{
			case Row.Top:
				newY = (rt.sizeDelta.y * 0.5f) + offset;
				ChangePivotOfTiles(new Vector2(0.5f, 0));
				break;
			case Row.Middle:
				newY = 0;
				ChangePivotOfTiles(new Vector2(0.5f, 0.5f));
				break;
			case Row.Bottom:
				newY = -((rt.sizeDelta.y * 0.5f) + offset);
				ChangePivotOfTiles(new Vector2(0.5f, 1f));
				break;
			default:
				break;
		}

		RectTransform rowRT = RowGO.GetComponent<RectTransform>();
		rowRT.anchoredPosition = new Vector3(0, newY, 0);
	}

	void ChangePivotOfTiles(Vector2 newPivot)
	{
		foreach (GameObject tile in RowTileList)
		{
			if (tile != null)
			{
				RectTransform rt = tile.GetComponent<RectTransform>();
				rt.pivot = newPivot;
			}
		}
	}

	public void LoadThumbnails(){
		// Cleared even when the row is hidden, so SlowLoadThumbnails then loads nothing.
		thumbnailLoadList.Clear();

		if(ActiveSelf){
			List<GameObject> removeList = new List<GameObject>();

			foreach(GameObject tile in RowTileList){
				// Null or switched-off tiles are removed from RowTileList for good, not just
				// skipped.
				if(tile != null && tile.activeSelf){
					Tile t = tile.GetComponent<Tile>();
					if(t != null && t.Thumbnail.texture == null){
						thumbnailLoadList.Add(t);
					}
					else if(t == null){
						Debug.LogError("null tile");
					}
				}
				else{
					removeList.Add(tile);
				}
			}
			// Work around because you can't remove from an enumerable and that enumerable is used in LoadThumbnails
			foreach(GameObject go in removeList){
				RowTileList.Remove(go);
			}
		}
	}

	public IEnumerator SlowLoadThumbnails(){
		// false sorts before true, so tiles with a cached thumbnail load first; ToList takes a
		// copy, so a later LoadThumbnails does not change a loop already running.
		List<Tile> orderedList = thumbnailLoadList.OrderBy(x => !x.IsThumbnailCached).ToList();

		// Show all loading icons -->not cached it will help to show the user that something is loading
		foreach(Tile tile in orderedList){
			if(tile != null && tile.gameObject.activeSelf && tile.Thumbnail.texture == null){
				tile.ShowLoadingIcon(true);
			}
		}

		foreach(Tile tile in orderedList){
			if(tile == null || !tile.gameObject.activeSelf) continue;

			tile.InitializeThumbnail(); 

			// Polls every 0.2 s until the thumbnail is ready or the tile is destroyed or switched
			// off, then waits 0.15 s before the next tile.
			while(tile != null && !tile.InitializedThumbnail && tile.gameObject.activeSelf){
				yield return new WaitForSeconds(0.2f);
			}

			yield return new WaitForSeconds(0.15f);
		}
	}
	void RemoveTile(GameObject tile){
		RowTileList.Remove(tile);
	}
	
	public void UnloadThumbnails(){		
		if(RowTileList.Count == 0){
			return;
		}

		foreach(GameObject go in RowTileList.Where(go => go != null)){
			Tile tile = go.GetComponent<Tile>();

			if(tile != null){
				tile.UnloadThumbnail();

				// Also unload the one in the Master ObjectTileList!
				Tile t = Master.Instance.TileManager.ObjectTileList.Where(x => x.ObjectID == tile.ObjectID).FirstOrDefault();
				// Only the first master tile with the same ObjectID is unloaded.
				if(t != null){
					t.UnloadThumbnail();
				}			
			}
			else{
				Debug.LogError("Tile was null");
			}
		}		
	}
	
	public void ClearRow(){
		RowTileList.Clear();
		// Tiles are parented under RowGO, so destroying it removes them as well.
		Object.Destroy(RowGO);
	}

	public void DisableActivators(){
		foreach(GameObject tile in RowTileList){
			if(tile != null){
				BrowserTileActivator activator = tile.GetComponentInChildren<BrowserTileActivator>();
				if(activator != null){
					activator.IsDisabled = true;
				}
			}
		}
	}

	public void EnableActivators(){
		foreach(GameObject tile in RowTileList){
			if(tile != null){
				BrowserTileActivator activator = tile.GetComponentInChildren<BrowserTileActivator>();
				if(activator != null){
					activator.IsDisabled = false;
					activator.Reset();
				}
			}
		}
	}
	
	public void SetActive(bool value){		
		// Only RowGO follows value; every tile is switched on regardless, which undoes the
		// first-tile hiding done in ObjectBrowser.SetCurrentRows.
		RowGO.SetActive(value);			
		
		foreach(GameObject tile in RowTileList){
			if(tile != null){
				tile.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Reads RowGO's own flag, not whether its parents leave it visible.
	/// </summary>
	public bool ActiveSelf{
		get{
			return RowGO.activeSelf;
		}
	}

	public void ResetScale(){
		foreach(GameObject go in RowTileList){
			if(go != null && go.activeSelf){
				go.transform.localScale = Vector3.one;
			}
		}
	}
}
