/*
 * Loads tile thumbnails only while tiles overlap a 2D trigger area sized from the canvas, and
 * unloads them when they leave. The area is resized at start and on every UIScaler rescale event.
 * The enter, stay and exit callbacks all do nothing while menus animate, and the stay callback
 * catches tiles whose load was skipped or has not started.
 */
using UnityEngine;

public class TileThumbnailHandler : MonoBehaviour {
    #region Variables

    #region SerializeField - private

    [SerializeField]
    private BoxCollider2D holderCollider;
    [SerializeField]
    private RectTransform holderTransform;    

    #endregion

    #endregion

    public void Start() {
        ScaleHolderWithCanvas();
        // Subscribed after the first resize and removed in OnDestroy, so the static event does not
        // keep calling a destroyed handler.
        UIScaler.OnUIRescaling += ScaleHolderWithCanvas;
    }

    public void OnDestroy() {
        UIScaler.OnUIRescaling -= ScaleHolderWithCanvas;
    }

    public void ScaleHolderWithCanvas() {
        if (holderCollider == null || holderTransform == null || Manager<MainUI>.Instance == null || Manager<MainUI>.Instance.UICanvas == null)
            return;

        // Width matches the canvas and height is 1.75 times the canvas height; e.g. a 1080×1920
        // canvas gives a 1080×3360 area.
        holderCollider.size = new Vector2(Manager<MainUI>.Instance.CanvasSize.x, Manager<MainUI>.Instance.CanvasSize.y * 1.75f);
    }

    public void OnTriggerEnter2D(Collider2D other) {
        if (Manager<MainUI>.Instance == null || Manager<MenuStates>.Instance.IsAnimating)
            return;

        if (other.transform.CompareTag("ObjectTile") || other.transform.CompareTag("VRImageTile")) {
            Tile tile = other.gameObject.GetComponent<Tile>();
            
            tile.InitializeThumbnail();
            tile.SetActiveTile(true);
        }
    }

    public void OnTriggerExit2D(Collider2D other) {
        if (Manager<MainUI>.Instance == null || Manager<MenuStates>.Instance.IsAnimating)
            return;

        if (other.transform.CompareTag("ObjectTile") || other.transform.CompareTag("VRImageTile")) {
            Tile tile = other.gameObject.GetComponent<Tile>();

            tile.UnloadThumbnail();
            tile.SetActiveTile(false);
        }
    }

    public void OnTriggerStay2D(Collider2D other) {
        if (Master.Instance == null || Manager<MainUI>.Instance == null || Manager<MenuStates>.Instance.IsAnimating)
            return;

        if (other.transform.CompareTag("ObjectTile") || other.transform.CompareTag("VRImageTile")) {
            Tile tile = other.gameObject.GetComponent<Tile>();

            // Retries only when no texture is set and no load is done or in progress. Tiles that
            // entered during an animation still get loaded, and no second load starts.
            if (tile != null && tile.Thumbnail.texture == null && !tile.InitializedThumbnail && !tile.IsInitializingThumbnail) {
                tile.InitializeThumbnail();
                tile.SetActiveTile(true);
            }
        }
    }
}
