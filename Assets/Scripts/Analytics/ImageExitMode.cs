namespace ZenvoDex.Analytics
{
    /// <summary>
    /// How the user left a VR image, sent with the vrImageEnd event by name.
    /// </summary>
    public enum ImageExitMode
    {
        /// <summary>
        /// Sent by name, so renaming a member changes the reported value.
        /// </summary>
        Unknown,
        BackHardwareButton,
        BackUIButton,
        MainMenuHotspot,
        NextHotspot,
        PrevHotspot,
        Hotspot
    }
}
