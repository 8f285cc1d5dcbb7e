/*
 * Contract for user sign-in, registration, lookup by username or email, logout and password
 * checks; it also exposes the signed-in state and the last username and remember-me choice used.
 */
using System.Threading.Tasks;
using DataAcquisition.Services;

public interface IAuthenticationService
{
    Task<AuthenticationResult> AuthenticateAsync(string username, string password, bool rememberMe = true);
    Task<RegistrationResult> RegisterAsync(string email, string username, string password, string title);
    User GetUserByUsername(string username);
    User GetUserByEmail(string email);
    void Logout();
    bool IsAuthenticated { get; }
    string CurrentUser { get; }
    string LastUsedUsername { get; }
    bool LastRememberMe { get; }
    Task<bool> ValidatePassword(string password);
    void SaveRememberMePreference(bool rememberMe, string identifier);
}
