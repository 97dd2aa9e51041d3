/*
 * A page contract with a synchronous refresh and an asynchronous GoBack that reports a bool.
 */
using System.Threading.Tasks;

namespace Alrerel.UI.Pages
{
    public interface IBasePage
    {
        void OnRefresh();

        Task<bool> GoBack();
    }
}
