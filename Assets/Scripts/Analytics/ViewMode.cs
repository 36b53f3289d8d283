namespace ZenvoDex.Analytics
{
    /// <summary>
    /// What the user is looking at, for the viewChanged event. The app starts in the menus (UI).
    /// </summary>
    public enum ViewMode
    {
        /// <summary>
        /// First member, so default and zero-initialized values read as UI.
        /// </summary>
        UI,
        Image
    }
}
