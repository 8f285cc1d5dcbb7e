namespace DataAcquisition.Services.Navigation
{
    /// <summary>
    /// Pages that can be navigated to.
    /// </summary>
    public enum NavigationPage
    {
        /// <summary>Login page</summary>
        Login = 0,

        /// <summary>Registration page</summary>
        Register = 1,

        /// <summary>Application selection page</summary>
        AppSelection = 2,

        /// <summary>Main application window</summary>
        Main = 3,

        /// <summary>Configuration page</summary>
        Configuration = 4,

        /// <summary>Lock screen</summary>
        LockScreen = 5
    }
}
