using System;

namespace DataAcquisition.Services.Navigation
{
    /// <summary>
    /// Arguments of <see cref="INavigationService.NavigationRequested"/>: the target page, how it is shown
    /// and its optional parameters.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
        public NavigationPage Page { get; set; }
        public NavigationMode Mode { get; set; }
        public object? Parameters { get; set; }
    }
}
