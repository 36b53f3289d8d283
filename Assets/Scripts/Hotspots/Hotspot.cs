using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;
using ZenvoDex.Analytics;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SphereCollider))]
public class Hotspot : HoverableObject
{
    #region Unity Inspector
    [Header("Hotspot Content")]
    [SerializeField]
    private int hotspotID;
    [SerializeField]
    [TooltipAttribute("(PositionX, PositionY, Depth)")]
    private Vector3 position;
    [SerializeField]
    private bool ignoreHorizon;
    [SerializeField]
    private int targetImageID;
    [SerializeField]
    [Multiline]
    private string textContent = string.Empty;
    [SerializeField]
    private string urlContent = string.Empty;
    [Header("Generated values")]
    [SerializeField]
    private TileDocumentManager.HotspotData.HotspotContentType contentType;
    [SerializeField]
    private Tile targetVRImage;
    [SerializeField]
    private string content = string.Empty;
    [Header("Components")]
    [SerializeField]
    private Text contentUIText;
    [SerializeField]
    private Image closeIcon;                // only visible when activated from tap
    [SerializeField]
    private CanvasGroup pointerCanvasGroup;
    [SerializeField]
    private CanvasGroup contentCanvasGroup;
    [SerializeField]
    private Button urlButton;
    [Header("Hotspot Type")]
    [SerializeField]
    private Image graphicOverlay;
    [SerializeField]
    private Sprite informationalSprite;
    #endregion

    #region Properties
    /// <summary>
    /// For serialization
    /// </summary>
    public int HotspotID
    {
        get { return hotspotID; }
        set { hotspotID = value; }
    }

    public Tile TargetVRImage
    {
        get { return targetVRImage; }
        set { targetVRImage = value; }
    }

    /// <summary>
    /// Rounded X position
    /// </summary>
    public int PositionX
    {
        get { return Mathf.RoundToInt(position.x); }
        // Clamped, not wrapped: 360 is stored as 359 and -10 as 0.
        set { position.x = Mathf.Clamp(value, 0, 359); }
    }

    /// <summary>
    /// Rounded Y position
    /// </summary>
    public int PositionY
    {
        get { return Mathf.RoundToInt(position.y); }
        // Clamped, e.g. 120 is stored as 90.
        set { position.y = Mathf.Clamp(value, -90, 90); }
    }

    /// <summary>
    /// Used for initial rotation, +90 <-> -90 degree range gets translated to -90 <-> 90 where 90 = forward, -90 = backward
    /// </summary>
    public int RotationalPositionY
    {
        // Sign flip: a stored 30 returns -30.
        get { return Mathf.RoundToInt(-position.y); }
    }

    /// <summary>
    /// Distance between edge of sphere and position
    /// </summary>
    public int Depth
    {
        get { return Mathf.RoundToInt(position.z); }
        set { position.z = value; }
    }

    public CanvasGroup ContentCanvasGroup
    {
        get { return contentCanvasGroup; }
    }

    public TileDocumentManager.HotspotData Data
    {
        get { return data; }
        set
        {           
            data = value;
            // int.Parse throws on a non-numeric ID. A content type other than Warp or Text throws
            // ArgumentOutOfRangeException below.
            HotspotID = int.Parse(data.ID);
            PositionX = data.PositionX;
            PositionY = data.PositionY;
            Depth = data.Depth;
            ignoreHorizon = data.IgnoreHorizon;
            // A hotspot at exactly UpscaleDepth is not scalable; any other depth is.
            scalableObject = Depth != Manager<HotspotManager>.Instance.UpscaleDepth;
            contentType = data.ContentType;
            targetImageID = data.TargetID;
            textContent = data.Text;
            urlContent = data.URL;
            
            if (string.IsNullOrEmpty(urlContent))
            {
                // With no URL the URL button is hidden. Otherwise the URLLoader child becomes
                // warpLoader and opens the URL when activated. First throws if no child has that
                // name.
                urlButton.gameObject.SetActive(false);
            }
            else
            {
                // Force loader specific to URL type
                warpLoader = GetComponentsInChildren<WarpLoader>().First(w => w.gameObject.name == "URLLoader");
                warpLoader.onActivate.AddListener(OpenURL);
            }

            switch (contentType)
            {
                case TileDocumentManager.HotspotData.HotspotContentType.Warp:
                    // Double reference
                    var parenObject = Master.Instance.TileDocumentManager.GetVRContent(targetImageID).GetParentObject();

                    // Force loader specific to teleporter type
                    warpLoader = GetComponentsInChildren<WarpLoader>().First(w => w.gameObject.name == "TeleportLoader");
                    warpLoader.onActivate.AddListener(() =>
                    {
                        // The parent object's tile is initialized and executed before the target
                        // VR tile is looked up and warped to.
                        var tile = Master.Instance.TileManager.GetOriginalObjectTile(int.Parse(parenObject.ID));
                        tile.InitializeTile();
                        tile.ExecuteTile();
                        targetVRImage = Master.Instance.TileManager.GetVRTileByID(targetImageID);
                        Manager<PanoramaManager>.Instance.WarpToPanorama(targetVRImage, ImageExitMode.Hotspot);
                    });

                    var vrContent = Master.Instance.TileDocumentManager.GetVRContent(targetImageID);
                    content = "<b>Go to: </b>" + vrContent.Description;
                    
                    // Never show the overlay on this type
                    graphicOverlay.enabled = false;
                    
                    break;
                case TileDocumentManager.HotspotData.HotspotContentType.Text:
                    content = textContent;
                    
                    graphicOverlay.sprite = informationalSprite;

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            contentUIText.text = content;
        }
    }

    public Vector3 OriginalPosition
    {
        get { return originalPosition; }
        set { originalPosition = value; }
    }

    public Vector3 OriginalRotation
    {
        get { return originalRotation; }
        set { originalRotation = value; }
    }

    public float OriginalColliderRadius
    {
        get { return originalColliderRadius; }
    }

    public WarpLoader WarpLoader
    {
        get { return warpLoader; }
    }
    #endregion

    // Fade content duration in seconds
    private float fadeTime = 0.5f;

    // Only visible for this long if player moves VR phone
    private float holdTime = 0.5f;

    // Spawning in the hotspots from behind into their position
    private float depthMoveTime = 1;

    private float timer;
    private bool activatedByTap;
    private float originalColliderRadius;
    
    /// <summary>
    /// Refers to the loader on Urlbutton, Teleporter, or any other warp-type
    /// </summary>
    private WarpLoader warpLoader;

    /// <summary>
    /// Data for a single hotspot coming from the panorama XML
    /// </summary>
    private TileDocumentManager.HotspotData data;

    /// <summary>
    /// Preference by check in HotspotManager
    /// </summary>
    protected bool scalableObject;

    #region Coroutine references
    private Coroutine showCoroutine;
    private Coroutine hideCoroutine;
    private ShowOption lastShowOption;
    #endregion


    /// <summary>
    /// TeleportLoader serves as the default until Data is set, and First throws if the prefab has
    /// no child of that name.
    /// </summary>
    private void Awake()
    {
        // Initial check
        warpLoader = GetComponentsInChildren<WarpLoader>().First(w => w.gameObject.name == "TeleportLoader");

        if (pointerCanvasGroup == null || contentCanvasGroup == null)
        {
            Debug.LogError("Hotspot lacking groups! Fumbled with the prefab?", gameObject);
        }
        // The missing-group error above only logs, so a null contentCanvasGroup still throws here.
        contentCanvasGroup.SetActive(false);
        // Removed in OnDestroy.
        CameraSwitcher.OnSwitch += OnSwitch;
    }

    void OnSwitch(CameraSwitcher.CameraMode mode)
    {
        // Single-screen mode behaves like tap mode: the close icon is shown and there is no hover
        // timeout.
        activatedByTap = mode == CameraSwitcher.CameraMode.SingleScreen;
        closeIcon.gameObject.SetActive(activatedByTap);
    }
    void OnDestroy()
    {
        CameraSwitcher.OnSwitch -= OnSwitch;
    }
    protected override void Update()
    {
        base.Update();

        // The hold timer only counts while the content is interactable.
        if (!contentCanvasGroup.interactable)
        {
            timer = 0;
            return;
        }

        if (!activatedByTap)
        {
            if (!hovering)
            {
                timer += Time.deltaTime;

                // Move back and fade out if the player stops focusing (happens after holdTime)
                if (timer >= holdTime)
                {
                    lastShowOption = ShowOption.Both;
                    // After holdTime (0.5 s) without hover, Hide starts. The ?? keeps a single
                    // Hide running at a time.
                    hideCoroutine = hideCoroutine ?? StartCoroutine(Hide());
                }
            }
            else
            {
                timer = 0;

                // Otherwise show both content and move due to player focus
                contentCanvasGroup.SetActive(true);
                pointerCanvasGroup.SetActive(false);
                lastShowOption = ShowOption.Both;

                // Keep the loader active while hovering a warp or URL hotspot
                warpLoader.active = contentType == TileDocumentManager.HotspotData.HotspotContentType.Warp 
                    || (!string.IsNullOrEmpty(urlContent));
            }
        }
        else
        {
            timer = 0;
        }
    }

    /// <summary>
    /// Activate on tap (android) or on fuse (cardboard)
    /// </summary>
    public override void Activate(bool onTap)
    {
        base.Activate(onTap);

        // Disable VR side hotspots while zoomed in
        activatedByTap = onTap;
        closeIcon.gameObject.SetActive(onTap);
        // MoveInDepth clears this again when it moves back to origin.
        disabled = true;

        // Always show content, move depth if tapped
        showCoroutine = showCoroutine ?? StartCoroutine(Show(onTap ? ShowOption.Both : ShowOption.JustContent));
    }

    public override void HoverStart()
    {
        base.HoverStart();
        
        // Do not fade out anymore
        if (hideCoroutine != null)
        {
            // StopAllCoroutines stops every coroutine on this component, including any Show or
            // MoveInDepth in progress.
            StopAllCoroutines();
            hideCoroutine = null;
        }

        if (!contentCanvasGroup.IsActive())
        {
            // Fade in and move closer to the player if content isn't visible
            showCoroutine = showCoroutine ?? StartCoroutine(Show(ShowOption.Both));
        }
        else if (contentType == TileDocumentManager.HotspotData.HotspotContentType.Warp)
        {
            // Re-load when interacting with loader again
            warpLoader.active = true;
        }
    }

    public override void HoverEnd()
    {
        base.HoverEnd();
        
        // Fade back out if let go
        if (lastShowOption == ShowOption.JustMove)
        {
            StopAllCoroutines();
            showCoroutine = null;
            hideCoroutine = hideCoroutine ?? StartCoroutine(Hide());
        }
    }

    /// <summary>
    /// First declares what transformations to go through (fade content, move depth or both)
    /// </summary>
    private IEnumerator Show(ShowOption option)
    {
        // Stored so that Hide reverses the same steps.
        lastShowOption = option;
        switch (option)
        {
            case ShowOption.JustMove:
                yield return StartCoroutine(MoveInDepth());
                break;
            case ShowOption.JustContent:
                yield return StartCoroutine(FadeContent());
                break;
            case ShowOption.Both:
                // The move is started without waiting for it. Show ends when the 0.5 s fade ends,
                // while the 1 s move keeps running.
                StartCoroutine(MoveInDepth());
                yield return StartCoroutine(FadeContent());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        showCoroutine = null;
    }

    /// <summary>
    /// First declares what transformations to go through (fade content, move depth or both)
    /// </summary>
    private IEnumerator Hide()
    {
        switch (lastShowOption)
        {
            case ShowOption.JustMove:
                yield return StartCoroutine(MoveInDepth(true));
                break;
            case ShowOption.JustContent:
                yield return StartCoroutine(FadeContent(true));
                break;
            case ShowOption.Both:
                // Fades first, then moves back. MoveInDepth(true) first waits 1 s, so hiding Both
                // takes about 0.5 + 1 + 1 = 2.5 s.
                yield return StartCoroutine(FadeContent(true));
                yield return StartCoroutine(MoveInDepth(true));
                break;
        }
        // Hide with Null skips all steps and only resets this state.
        lastShowOption = ShowOption.Null;
        timer = 0;
        hideCoroutine = null;
    }

    /// <summary>
    /// Fade the content in or out
    /// </summary>
    private IEnumerator FadeContent(bool fadeOut = false)
    {
        // Always reset when entering instead of hiding before
        if (!fadeOut) warpLoader.ResetProgress();
        else
        {
            warpLoader.active = false;

            // Drain instantly when leaving
            warpLoader.Drain(1);
        }

        float t = 0;
        while (t <= fadeTime)
        {
            t += Time.deltaTime;
            // t/fadeTime runs from 0 to just past 1. For example, at t = 0.25 a fade-in shows
            // content alpha 0.5 and pointer alpha 0.5.
            contentCanvasGroup.alpha = fadeOut ? 1 - t/fadeTime : t/fadeTime;
            pointerCanvasGroup.alpha = fadeOut ? t/fadeTime : 1 - t/fadeTime;

            yield return null;
        }

        contentCanvasGroup.SetActive(!fadeOut);
        pointerCanvasGroup.SetActive(fadeOut);

        // Disable loader upon leaving, enable when required / stays hovered
        warpLoader.active = !fadeOut && ((contentType == TileDocumentManager.HotspotData.HotspotContentType.Warp)
                                         || (!string.IsNullOrEmpty(urlContent) && !activatedByTap));
    }

    /// <summary>
    /// Move the position in-depth (towards you), or back to origin.
    /// 
    /// This only happens when interacting with the hotspot, otherwise it stays
    /// unobtrusively stuck to the sphere
    /// </summary>
    private IEnumerator MoveInDepth(bool moveBackToOrigin = false)
    {
        if (moveBackToOrigin)
        {
            disabled = false;

            // Give it some time to fully fade out
            yield return new WaitForSeconds(1);
        }

        float t = 0;

        // Position from and to
        Vector3 vectorFrom = transform.position;
        Vector3 targetPivotPos = Manager<HotspotManager>.Instance.TargetCameraTransform.position;
        // The target is UpscaleDepth units from the camera pivot along the ray to the hotspot. For
        // example, a hotspot 10 units out with UpscaleDepth 4 ends 4 units out on the same ray.
        Vector3 vectorTo = moveBackToOrigin ? originalPosition : targetPivotPos + (transform.position - targetPivotPos).normalized * Manager<HotspotManager>.Instance.UpscaleDepth;

        // Rotation from and to (straight ahead or where it should be)
        Vector3 rotationFrom = transform.eulerAngles;
        // Keeps only the yaw, so the content faces level.
        Vector3 rotationTo = moveBackToOrigin ? originalRotation : new Vector3(0, transform.eulerAngles.y, 0);

        // Cache sphere collider
        var sphereCollider = GetComponent<SphereCollider>();

        // Collider scaling from and to
        float sphereColliderRadiusFrom = sphereCollider.radius;
        // Radius 0.5 while close; originalColliderRadius restores it on the way back.
        float sphereColliderRadiusTo = moveBackToOrigin ? originalColliderRadius : 0.5f;

        while (t <= depthMoveTime)
        {
            t += Time.deltaTime;

            // Lerp takes the raw t, which matches the duration only while depthMoveTime is 1.
            transform.position = Vector3.Lerp(vectorFrom, vectorTo, t);
            
            if(!ignoreHorizon)
                transform.rotation = Quaternion.Lerp(Quaternion.Euler(rotationFrom), Quaternion.Euler(rotationTo), t);

            sphereCollider.radius = Mathf.Lerp(sphereColliderRadiusFrom, sphereColliderRadiusTo, t);

            yield return null;
        }
    }

    /// <summary>
    /// Called when disposing hotspots, but we need to force the movemnet out
    /// </summary>
    public void HideContentManually()
    {
        // Stops everything and hides with Both, whatever option it was shown with.
        StopAllCoroutines();
        lastShowOption = ShowOption.Both;
        StartCoroutine(Hide());
    }

    /// <summary>
    /// Used when cleaning up and saving back to the tile
    /// </summary>
    public string Serialize()
    {
        // Writes a fragment with no XML declaration and tab indentation. Text and URL are also
        // URL-escaped, so readers must unescape them.
        var settings = new XmlWriterSettings
        {
            OmitXmlDeclaration = true,
            ConformanceLevel = ConformanceLevel.Fragment,
            Indent = true,
            IndentChars = "\t",
            NewLineHandling = NewLineHandling.Entitize
        };

        using (var stream = new StringWriter())
        {
            // Create the XmlWriter object and write some content.
            using (var xw = XmlWriter.Create(stream, settings))
            {
                xw.WriteStartElement("hotspot");

                xw.WriteAttributeString("id", HotspotID.ToString());

                xw.WriteElementString("positionx", PositionX.ToString());
                xw.WriteElementString("positiony", PositionY.ToString());

                xw.WriteStartElement("ignorehorizon");
                xw.WriteValue(ignoreHorizon); // bool text conversion handled by Write(Value) vs Write(String)
                xw.WriteEndElement();

                xw.WriteElementString("depth", Depth.ToString());

                xw.WriteElementString("targetid", targetImageID.ToString());
                xw.WriteElementString("text", WWW.EscapeURL(textContent));
                xw.WriteElementString("url", WWW.EscapeURL(urlContent));

                xw.WriteEndElement();
                xw.Flush();
                
                return stream.ToString();
            }
        }
    }

    /// <summary>
    /// Scales the current radius, so a second call compounds. With UpscaleDepth 10: depth 15 gives
    /// x1.5, depth 5 gives x0.5, depth 2 gives x0.8, and depth 10 leaves the radius unchanged.
    /// </summary>
    public void CalculateColliderRadius()
    {
        var depth = Depth;
        var pivoteDepth = Manager<HotspotManager>.Instance.UpscaleDepth;

        // Downscale collider when behind spherical origin
        if (depth > pivoteDepth)
        {
            GetComponent<SphereCollider>().radius *= depth / (float)pivoteDepth;
        }
        // Upscale collider when towards the player
        else if (depth < pivoteDepth)
        {
            GetComponent<SphereCollider>().radius *= 1 - (depth / (float)pivoteDepth);
        }
        
        // MoveInDepth returns to this radius.
        originalColliderRadius = GetComponent<SphereCollider>().radius;
    }

    public void OpenURL()
    {
        Application.OpenURL(urlContent);
    }

    private enum ShowOption
    {
        Null,
        JustMove,
        JustContent,
        Both
    }
}
