/*
 * Implements a panorama image tile whose content is a left-eye JPG and, for stereoscopic images, a
 * right-eye JPG. The file paths are LocalURL or WebURL plus "_L.jpg" or "_R.jpg". Running the tile
 * hands it to PanoramaManager's LoadVRImageContent coroutine. Preloading downloads only the
 * missing eye images.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class VRImageTile : VRContentTile
{
    public bool Stereoscopic;

    public VRImageTile()
        : base()
    { }

    /// <summary>
    /// The height is half of the portrait screen width minus 16 dp. For example, if the width is
    /// 1080 and DPToPixel(16) gives 48, the height is (1080 - 48) * 0.5 = 516.
    /// </summary>
    protected override void SetPreferredHeight()
    {
        float dpPadding = UIScaler.DPToPixel(16);
        TileLayoutElement.preferredHeight = (Manager<UIScaler>.Instance.ScreenSizePortrait.x - dpPadding) * 0.5f;
    }

    public override void ExecuteTile()
    {
        LoadContent();
    }

    public override void LoadContent()
    {
        Manager<PanoramaManager>.Instance.StartCoroutine(Manager<PanoramaManager>.Instance.LoadVRImageContent(this));
    }

    public override void UnRegisterTile()
    {
        Master.Instance.TileManager.VRImageTileList.Remove(this);
    }

    /// <summary>
    /// The left image is always deleted; the right image is deleted only for stereoscopic content.
    /// </summary>
    protected override void DeleteAssociatedFiles()
    {
        Manager<Cache>.Instance.DeleteFile(LeftEyeLocalPath);
        if (Stereoscopic)
            Manager<Cache>.Instance.DeleteFile(RightEyeLocalPath);
    }

    public string LeftEyeLocalPath
    {
        get { return LocalURL + LeftEyeSuffix + "." + JPGExtension; }
    }

    public string RightEyeLocalPath
    {
        get { return LocalURL + RightEyeSuffix + "." + JPGExtension; }
    }

    public string LeftEyeWebPath
    {
        get { return WebURL + LeftEyeSuffix + "." + JPGExtension; }
    }

    public string RightEyeWebPath
    {
        get { return WebURL + RightEyeSuffix + "." + JPGExtension; }
    }

    public bool IsLeftEyeCached
    {
        get {
                return Manager<Cache>.Instance.IsAvailableFromDisk(LeftEyeLocalPath);            
        }
    }

    public bool IsRightEyeCached
    {
        get
        {
            return Manager<Cache>.Instance.IsAvailableFromDisk(RightEyeLocalPath);
        }
    }

    public override bool IsContentCached
    {
        // Stereoscopic content counts as cached only when both eye images are on disk.
        get { return Stereoscopic ? IsLeftEyeCached && IsRightEyeCached : IsLeftEyeCached; }
    }

    /// <summary>
    /// Queues only the missing images. Each one gets a temporary path in temporaryCachePath named
    /// from VrContentID and its suffix, such as "345_L". The right eye is skipped when
    /// Settings.IsTablet is set. The method returns null when nothing is queued.
    /// </summary>
    public override PrivaNia.Downloads.Downloader GetDownloader()
    {
        var downloaderArgs = new List<PrivaNia.Downloads.DownloaderArgs>();
        if (!IsLeftEyeCached)
        {
            downloaderArgs.Add(new PrivaNia.Downloads.DownloaderArgs(LeftEyeLocalPath, LeftEyeWebPath,
                Path.Combine(Application.temporaryCachePath, VrContentID + LeftEyeSuffix)));
        }
        if (Stereoscopic && !IsRightEyeCached && !Settings.IsTablet)
        {
            downloaderArgs.Add(new PrivaNia.Downloads.DownloaderArgs(RightEyeLocalPath, RightEyeWebPath,
                 Path.Combine(Application.temporaryCachePath, VrContentID + RightEyeSuffix)));
        }
        if (downloaderArgs.Count == 0)
        {
            return null;
        }
        return PrivaNia.Downloads.Downloader.New(null, null, true, downloaderArgs.ToArray());
    }
}
