using System.Threading.Tasks;

namespace PresenterAvatar.Helpers
{
    /// <summary>
    /// A type whose construction starts an asynchronous initialization.
    /// </summary>
    public interface IAsyncInitialization
    {
        Task Initialization { get; }
    }
}
