namespace DataAcquisition.Services.Navigation
{
    /// <summary>
    /// How a navigation target is presented.
    /// </summary>
    public enum NavigationMode
    {
        /// <summary>Replaces the current page</summary>
        Replace = 0,

        /// <summary>Keeps the current page in the background</summary>
        Background = 1,

        /// <summary>Shows the target as a modal dialog</summary>
        Modal = 2
    }
}
