/// <summary>
/// Video resolutions the content is encoded in; the name is the suffix of the video file ({id}{suffix}_L.mp4),
/// the tile document's maxresolution is the name without the underscore.
/// Ascending and without gaps: the value is the index of the matching toggle in the video quality toggle group of the settings.
/// </summary>
public enum TargetVideoResolutionSuffix
{
    /// <summary>
    /// Values are stored by number and match toggle positions, so members must not be reordered or
    /// inserted in between.
    /// </summary>
    _960p,
    _1080p,
    _1440p
}
