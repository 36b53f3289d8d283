/*
 * Runs search mode over TileManager's ObjectTileList. OpenSearch swaps two groups of objects,
 * plays the open animation and then focuses the input. OnCharacterInput filters tiles by a
 * case-insensitive description match and shows password tiles whose EncryptedPassword equals the
 * encrypted lowercase input. CloseSearch reactivates every tile, clears the query and then plays
 * the close animation, which swaps the groups back.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class Search : Manager<Search> 
{		
	// Animation that is played 
	[SerializeField]
	private Animation anim;

	// Input field where user can search
	[SerializeField]
	private InputField inputSearchBar; 

    [SerializeField]
    private GameObject inputCancelQueryButton;
    [SerializeField]
    private GameObject inputSearchIcon;

	[SerializeField]
	private List<GameObject> toBeDisabled;

	[SerializeField]
	private List<GameObject> toBeEnabled;

	public override void InitializeOnAwake() {}

	public void OpenSearch()
	{
		// In and out
		SetGameObjectsVisible(toBeDisabled, false);
		SetGameObjectsVisible(toBeEnabled, true);

		StartCoroutine(OpenAnimation());
	}

	IEnumerator OpenAnimation()
	{
		anim.Play("OpenAnimation");

		// Focus is set only after the animation has stopped.
		while(anim.isPlaying)
			yield return null;

		// Set focus
		EventSystem.current.SetSelectedGameObject(inputSearchBar.gameObject);
	}

	IEnumerator CloseAnimation()
	{
		anim.Play("CloseAnimation");

		while(anim.isPlaying)
			yield return null;

		// Out and in
		SetGameObjectsVisible(toBeDisabled, true);
		SetGameObjectsVisible(toBeEnabled, false);

		EventSystem.current.SetSelectedGameObject(null);
	}
		
	public void CloseSearch()
	{
		// Reset search Tiles
		TileManager tileManager = Master.Instance.TileManager;
		List<Tile> tileList = tileManager.ObjectTileList;

		foreach(Tile tile in tileList) 
		{
			// Every tile is turned back on, including password tiles; CancelQuery then hides those
			// again, so this order matters.
			if(tile != null)
				tile.gameObject.SetActive (true);
		}

		// Reset the query test
        CancelQuery();

        // Close closeable exceptions, switch between in and out text
        StartCoroutine(CloseAnimation());
	}


	private void SetGameObjectsVisible(List<GameObject> list, bool visible)
	{
		foreach(GameObject toDisable in list)
		{
			if(toDisable != null)
				toDisable.SetActive(visible);
		}
	}

	public string CurrentSeachString { get { return inputSearchBar.text; } }


    public void CancelQuery()
    {
        inputSearchBar.text = string.Empty;
	// Hide all password protected tiles
		HideAllEncryptedTiles();
    }
		
    public void OnCharacterInput(string input)
    {
		TileManager tileManager = Master.Instance.TileManager;
		List<Tile> tileList = tileManager.ObjectTileList;

        // The encrypted input is compared with each tile's EncryptedPassword below.
        string encrypted = Lanneza.Encryption.Encrypt(input.ToLower());

        if (input.Length > 0)
        {
            inputCancelQueryButton.SetActive(true);
            inputSearchIcon.SetActive(false);
        }
        else
        {
            inputCancelQueryButton.SetActive(false);
            inputSearchIcon.SetActive(true);
        }

		foreach(Tile tile in tileList) 
		{
			// Example for the input "car": an active "Red Car" tile stays on, an inactive "Blue
			// car" tile comes back and "Boat" is hidden. An empty input turns every tile on.
			if(tile.gameObject.activeSelf && input.Length > 0 && !tile.Description.ToLower().Contains(input.ToLower()))
			{
				tile.gameObject.SetActive(false);
			}
			else if(!tile.gameObject.activeSelf && input.Length > 0 && tile.Description.ToLower().Contains(input.ToLower()))
			{
				tile.gameObject.SetActive(true);
			}
			else if(input.Length == 0)
			{
				tile.gameObject.SetActive(true);
			}

			// password tiles
			if(!string.IsNullOrEmpty(tile.EncryptedPassword) && tile.EncryptedPassword.Equals(encrypted))
			{
				tile.gameObject.SetActive(true);
			}
			else if(!string.IsNullOrEmpty(tile.EncryptedPassword) && !tile.EncryptedPassword.Equals(encrypted))
			{
				tile.gameObject.SetActive(false);
			}
		}
    }


	private void HideAllEncryptedTiles()
	{
		TileManager tileManager = Master.Instance.TileManager;
		List<Tile> tileList = tileManager.ObjectTileList;

		foreach(Tile tile in tileList)
		{
			if(!string.IsNullOrEmpty(tile.EncryptedPassword))
			{
				tile.gameObject.SetActive(false);
			}
		}
	}
}
