/*
 * Implements a 360 video tile whose content is one MP4 file, with optional .tbe sound and .srt
 * subtitle files. The MP4 name contains a resolution suffix, which is the lower of the user's
 * quality setting and the tile's maximum. Preloading queues whichever of the three files are
 * enabled and missing. The cached state and the deletion of the MP4 follow the current resolution
 * choice.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class VRVideoTile : VRContentTile
{
    public VRVideoTile()
        : base()
    { }

    public bool Stereoscopic;
    public TargetVideoResolutionSuffix MaxResolutionSuffix;

    public bool SupportsThreeDSound;
    public bool SupportsSubtitle;
    public bool AutoProceed;

    public override void ExecuteTile()
    {
        LoadContent();
    }

    public override void LoadContent()
    {
        // Auto-proceed is set on VideoManager before the PanoramaManager load coroutine starts.
        Manager<VideoManager>.Instance.SetAutoProceed(AutoProceed);
        Manager<PanoramaManager>.Instance.StartCoroutine(Manager<PanoramaManager>.Instance.LoadVRVideoContent(this));
    }

    protected override void SetPreferredHeight()
    {
        float dpPadding = UIScaler.DPToPixel(16);
        // Uses the same half-width height rule as the image tile.
        TileLayoutElement.preferredHeight = (Manager<UIScaler>.Instance.ScreenSizePortrait.x - dpPadding) / 2f;
    }

    public override void UnRegisterTile()
    {
        Master.Instance.TileManager.VRImageTileList.Remove(this);
    }

    protected override void DeleteAssociatedFiles()
    {
        // The path uses the current TargetRes, so this deletes only the file for the present
        // quality setting. Sound and subtitle files are deleted only when they are on disk.
        Manager<Cache>.Instance.DeleteFile(VideoLocalURL);
        if (IsTBECached)
            Manager<Cache>.Instance.DeleteFile(TBELocalURL);
        if (IsSubtitleCached)
            Manager<Cache>.Instance.DeleteFile(SubtitleLocalURL);
    }

    /// <summary>
    /// Checks only the video file; the sound and subtitle files do not affect this value.
    /// </summary>
    public override bool IsContentCached
    {
        get
        {
            // Concatenating the enum appends its member name, giving ".../12/345" + name +
            // "_L.mp4".
            var cachePath = LocalURL + TargetRes + LeftEyeSuffix + "." + MP4Extension;
            return Manager<Cache>.Instance.IsAvailableFromDisk(cachePath);
        }
    }

    private TargetVideoResolutionSuffix TargetRes
    {
        get
        {
            var videoQuality = Manager<Settings>.Instance.VideoQualitySuffix;

            // Picks whichever enum value compares lower, so a setting above MaxResolutionSuffix is
            // capped at the maximum.
            return videoQuality < MaxResolutionSuffix ? videoQuality : MaxResolutionSuffix;
        }
    }

    /// <summary>
    /// The video is queued when it is missing. The .tbe and .srt files are queued when the tile
    /// supports them, the setting is on, and the file is missing. Temporary names follow
    /// VrContentID, for example "345_vid", "345_tbe" and "345_sub". The method returns null when
    /// nothing is queued.
    /// </summary>
    public override PrivaNia.Downloads.Downloader GetDownloader()
    {
        var downloaderArgs = new List<PrivaNia.Downloads.DownloaderArgs>();
        if (!IsContentCached)
        {
            downloaderArgs.Add(new PrivaNia.Downloads.DownloaderArgs(VideoLocalURL, VideoWebURL,
                Path.Combine(Application.temporaryCachePath, VrContentID + "_vid")));
        }
        if (SupportsThreeDSound && Settings.UseThreeDSound && !IsTBECached)
        {
            downloaderArgs.Add(new PrivaNia.Downloads.DownloaderArgs(TBELocalURL, TBEWebURL,
                Path.Combine(Application.temporaryCachePath, VrContentID + "_tbe")));
        }
        if (SupportsSubtitle && Settings.UseSubtitles && !IsSubtitleCached)
        {
            downloaderArgs.Add(new PrivaNia.Downloads.DownloaderArgs(SubtitleLocalURL, SubtitleWebURL,
                Path.Combine(Application.temporaryCachePath, VrContentID + "_sub")));
        }
        if (downloaderArgs.Count == 0)
        {
            return null;
        }
        return PrivaNia.Downloads.Downloader.New(null, null, true, downloaderArgs.ToArray());
    }

    public string VideoLocalURL
    {
        get { return LocalURL + TargetRes + LeftEyeSuffix + "." + MP4Extension; }
    }

    public string VideoWebURL
    {
        get { return WebURL + TargetRes + LeftEyeSuffix + "." + MP4Extension; }
    }

    public string TBEWebURL
    {
        get
        {
            // Uses the same layout as WebURL plus ".tbe", for example B + "A/12/345.tbe".
            return string.Format("{0}{1}/{2}/{3}.tbe", Manager<Settings>.Instance.BaseURL,
                string.IsNullOrEmpty(OverrideID) ? Manager<Settings>.Instance.AccountGUID : OverrideID, ObjectID ,
                VrContentID);
        }
    }

    public string TBELocalURL
    {
        get { return string.Format("{0}/{1}/{2}.tbe", Application.persistentDataPath, ObjectID, VrContentID); }
    }

    public bool IsTBECached
    {
        get
        {
                return Manager<Cache>.Instance.IsAvailableFromDisk(TBELocalURL);         
        }
    }

    public bool IsSubtitleCached
    {
        get
        {
                return Manager<Cache>.Instance.IsAvailableFromDisk(SubtitleLocalURL);            
        }
    }

    public string SubtitleWebURL
    {
        get
        {
            // Uses the same layout as TBEWebURL with an ".srt" extension.
            return string.Format("{0}{1}/{2}/{3}.srt", Manager<Settings>.Instance.BaseURL,
                string.IsNullOrEmpty(OverrideID) ? Manager<Settings>.Instance.AccountGUID : OverrideID, ObjectID ,
                VrContentID);
        }
    }

    public string SubtitleLocalURL
    {
        get { return string.Format("{0}/{1}/{2}.srt", Application.persistentDataPath, ObjectID, VrContentID); }
    }
}
