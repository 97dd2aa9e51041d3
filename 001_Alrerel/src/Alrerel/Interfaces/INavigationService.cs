/*
 * Routes between pages by path, either from separate arguments or a NavigateAction. It also pops
 * pages and creates views for a path without showing them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrerel.Actions;
using ReactiveUI;

namespace Alrerel.Interfaces
{
    public interface INavigationService
    {
        /// <summary>
        /// Defaults: animated, pushed onto the current stack, no resets, not modal.
        /// </summary>
        Task Navigate(string path, Dictionary<string, object> parameters = null, bool animate = true, bool resetRoot = false, bool resetDetail = false, bool setNavigation = false, bool modal = false, bool darkNav = false);

        Task Navigate(NavigateAction action);

        Task NavigatePop(bool modal, bool animate, bool refresh = false);

        IViewFor CreateView(string path);

        IViewFor CreateView(NavigateAction action);
    }
}
