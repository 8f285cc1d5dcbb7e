/*
 * Contract for two asynchronous operations, one loading post-authentication data and one showing
 * deferred errors.
 */
using System.Threading.Tasks;

namespace DataAcquisition.Services.App
{
    public interface IPostAuthService
    {
        Task LoadPostAuthDataAsync();
        Task ShowDeferredErrorsAsync();
    }
}
