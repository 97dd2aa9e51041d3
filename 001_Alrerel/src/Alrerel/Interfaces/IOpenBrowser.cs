/*
 * Opens a URL in a browser.
 */
using System.Threading.Tasks;

namespace Alrerel.Interfaces
{
    public interface IOpenBrowser
    {
        Task Open(string url);
    }
}
