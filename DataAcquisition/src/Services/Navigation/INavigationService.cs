using System;

namespace DataAcquisition.Services.Navigation
{
    /// <summary>
    /// Service for coordinating navigation between pages.
    /// Follows the centralized navigation pattern (Hub-and-Spoke).
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// Raised when a page navigation is requested.
        /// </summary>
        event EventHandler<NavigationEventArgs> NavigationRequested;

        /// <summary>
        /// Gets the current page being displayed.
        /// </summary>
        NavigationPage CurrentPage { get; }

        /// <summary>
        /// Gets whether navigation back is available.
        /// </summary>
        bool CanGoBack { get; }

        /// <summary>
        /// Navigates to a specific page.
        /// </summary>
        /// <param name="page">Target page</param>
        /// <param name="mode">Navigation mode</param>
        /// <param name="parameters">Optional navigation parameters</param>
        void NavigateTo(NavigationPage page, NavigationMode mode = NavigationMode.Replace, object parameters = null);

        /// <summary>
        /// Goes back to the previous page.
        /// </summary>
        void GoBack();

        /// <summary>
        /// Navigates to the login page (main entry point).
        /// </summary>
        /// <param name="hideBackground">Whether to hide the background window (true for fresh login)</param>
        void ShowLogin(bool hideBackground = true);

        /// <summary>
        /// Navigates to the registration page.
        /// </summary>
        void ShowRegister();

        /// <summary>
        /// Navigates to app selection (Setup or Ana).
        /// </summary>
        void ShowAppSelection();

        /// <summary>
        /// Navigates to the main application window.
        /// </summary>
        void GoToMain();
    }
}
