using UnityEngine;

/// <summary>
/// Gaze activator of a tile in the object browser. Looking at the tile brings its row to the front and enlarges it,
/// looking long enough (or a Cardboard tap) loads the first VR content of the tile's object.
/// </summary>
public class BrowserTileActivator : HoverableObject {
	/// <summary>
	/// Scale applied to the tile while it is looked at; HoverEnd and Reset set it back to 1.
	/// </summary>
	const float HOVER_SCALE = 1.2f;

	ObjectBrowserTile browserTile;
	int rowID;

	public int RowID{
		set{ rowID = value; }
	}

	public bool IsDisabled{
		set{ disabled = value; }
	}

	/// <summary>
	/// The search result is kept in browserTile, so the parent walk runs only until a tile is
	/// found. If none exists, every access walks the whole chain again.
	/// </summary>
	ObjectBrowserTile BrowserTile{
		get{
			// The tile is on this object or on one of its parents
			Transform t = transform;
			while(browserTile == null && t != null){
				browserTile = t.GetComponent<ObjectBrowserTile>();
				t = t.parent;
			}
			return browserTile;
		}
	}

	public override void HoverStart(){
		base.HoverStart();

		// When disabled, base.HoverStart still runs but the row order and scale stay unchanged.
		if(disabled){
			return;
		}

		// Draw the row of this tile over the others, the enlarged tile overlaps them
		ObjectRow row = Manager<ObjectBrowser>.Instance.GetRowByID(rowID);
		if(row != null){
			Manager<ObjectBrowser>.Instance.RowOnTop(row);
		}

		if(BrowserTile != null){
			BrowserTile.transform.localScale = Vector3.one * HOVER_SCALE;
		}
	}

	public override void HoverEnd(){
		base.HoverEnd();

		if(BrowserTile != null){
			BrowserTile.transform.localScale = Vector3.one;
		}
	}

	public override void Activate(bool onTap){
		base.Activate(onTap);

		if(disabled){
			return;
		}

		ActivateTile();
	}

	/// <summary>
	/// Load the content of this tile's object; the other tiles stop reacting until the browser is activated again.
	/// </summary>
	public void ActivateTile(){
		ObjectBrowser objectBrowser = Manager<ObjectBrowser>.Instance;
		// The browser is marked activated and all activators disabled before the null check, so
		// they stay disabled even when no tile is found and nothing loads.
		objectBrowser.IsTileActivated = true;
		objectBrowser.DisableActivators();

		if(BrowserTile == null){
			Debug.LogError("No ObjectBrowserTile found for activator " + gameObject.name);
			return;
		}

		BrowserTile.LoadContent();
	}

	/// <summary>
	/// Back to the not looked at state, used when the browser is activated again.
	/// </summary>
	public void Reset(){
		HoverEnd();

		if(progressBar != null){
			progressBar.fillAmount = 0;
		}
	}
}
