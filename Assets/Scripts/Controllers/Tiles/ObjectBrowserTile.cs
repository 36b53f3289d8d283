/*
 * A tile that stands in for an object tile: executing it finds the ObjectTile with the same
 * ObjectID in TileManager, runs that tile, then loads its first VR entry. It is moved and rotated
 * through its RectTransform, which InitializeTile caches, so InitializeTile must run before
 * SetRotation or Movetile. Its URL properties build the same paths as ObjectTile's.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectBrowserTile : Tile {
    #region Variables

    #region Protected

    protected RectTransform rectTransform;

    #endregion;

    #endregion

    public override void InitializeTile() {
        rectTransform = GetComponent<RectTransform>();
    }

    public override void ExecuteTile() {
        LoadContent();
    }

    public override void LoadContent() {
        // GetOriginalObjectTile(int) uses First, so a missing object throws instead of returning
        // null. ExecuteTile on the object tile builds the VR list, and GetFirstVRContentTile
        // rebuilds it before the first entry is loaded.
        Tile originalObjectTile = Master.Instance.TileManager.GetOriginalObjectTile(ObjectID);
        originalObjectTile.ExecuteTile();

        Tile tile = Master.Instance.TileManager.GetFirstVRContentTile(originalObjectTile);
        if (tile != null)
            tile.LoadContent();
    }

    protected override void SetPreferredHeight() {
        // We just let them be normal sized in case the have custom sized photos already
    }

    public void SetRotation(Vector3 eulerRotation) {
        rectTransform.rotation = Quaternion.Euler(eulerRotation);
    }

    public void Movetile(Vector3 position) {
        rectTransform.position = position;
    }

    public override void DisableTile() {
        // Switches off the 3D BoxCollider on this object or its children and the Button. It then
        // prefixes the description with the localized unavailable text, or with a fixed English
        // fallback when the lookup returns empty.
        BoxCollider collider = gameObject.GetComponentInChildren<BoxCollider>();

        if (collider)
            collider.enabled = false;
        else
            Debug.LogWarning("Collider not found");

        Button button = gameObject.GetComponent<Button>();

        if (button)
            button.interactable = false;
        else
            Debug.LogWarning("Button not found");

        string deniedContent = Master.Instance.LanguageManager.GetText("Error_PhotoUnavailable", string.Empty);
        if (string.IsNullOrEmpty(deniedContent))
            Description = "(Photo Unavailable) " + DescriptionText.text;
        else
            Description = "(" + deniedContent + ") " + DescriptionText.text;
    }

    /// <summary>
    /// Left empty, so unregistering this tile removes nothing from TileManager's lists.
    /// </summary>
    public override void UnRegisterTile() {

    }

    #region Override Web / Local URLs
    
    // Object Related Media

    public override string WebURL {
        // Example: with OverrideID "dir" and ObjectID 42 this gives BaseURL + "dir/42/42_object";
        // an empty OverrideID uses the account GUID as the folder. Nothing is inserted between
        // BaseURL and the folder.
        get { return string.Format("{0}{1}/{2}/{2}_object", Manager<Settings>.Instance.BaseURL, string.IsNullOrEmpty(OverrideID) ? Manager<Settings>.Instance.AccountGUID : OverrideID, ObjectID); }
    }

    public override string LocalURL {
        // The local path depends only on ObjectID, e.g. <persistentDataPath>/42/42_object,
        // whichever folder the web copy came from.
        get { return string.Format("{0}/{1}/{1}_object", Application.persistentDataPath, ObjectID); }
    }

    public override string WebSoundURL {
        get {
            // Only the Object and VrContent layers have a sound file. E.g. VrContent with ObjectID
            // 42 and VrContentID 7 gives .../42/sound_vrimage_7.mp3, while VrVideo and None give
            // an empty string.
            switch (SoundLayer) {
                case SoundEngine.SoundLayer.Object:
                    return string.Format("{0}{1}/{2}/sound_object_{2}.mp3", Manager<Settings>.Instance.BaseURL, string.IsNullOrEmpty(OverrideID) ? Manager<Settings>.Instance.AccountGUID : OverrideID, ObjectID);
                case SoundEngine.SoundLayer.VrContent:
                    return string.Format("{0}{1}/{2}/sound_vrimage_{3}.mp3", Manager<Settings>.Instance.BaseURL, string.IsNullOrEmpty(OverrideID) ? Manager<Settings>.Instance.AccountGUID : OverrideID, ObjectID, VrContentID);
                case SoundEngine.SoundLayer.VrVideo:
                case SoundEngine.SoundLayer.None:
                default:
                    return string.Empty;
            }
        }
    }

    public override string LocalSoundURL {
        get {
            switch (SoundLayer) {
                case SoundEngine.SoundLayer.Object:
                    return string.Format("{0}/{1}/sound_object_{1}.mp3", Application.persistentDataPath, ObjectID);
                case SoundEngine.SoundLayer.VrContent:
                    return string.Format("{0}/{1}/sound_vrimage_{2}.mp3", Application.persistentDataPath, ObjectID, VrContentID);
                case SoundEngine.SoundLayer.VrVideo:
                case SoundEngine.SoundLayer.None:
                default:
                    return string.Empty;
            }
        }
    }

    #endregion
}
