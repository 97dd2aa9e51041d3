// Stand-in of Rg.Plugins.Popup (PopupNavigation): only the members Alrerel calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services;

public static class PopupNavigation
{
    public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();

    // A real stack of popups: each one is put under the Application (so resources reach it) and appears.
    private sealed class PopupNavigationImpl : IPopupNavigation
    {
        private readonly List<PopupPage> _stack = new List<PopupPage>();

        public event EventHandler<PopupNavigationEventArgs> Pushing;

        public event EventHandler<PopupNavigationEventArgs> Pushed;

        public event EventHandler<PopupNavigationEventArgs> Popping;

        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack => _stack.ToList();

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            if (_stack.Contains(page))
            {
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
            }
            Pushing?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            _stack.Add(page);
            Application.Current?.AddPopup(page);
            page.SendAppearing();
            // The hooks run even when animate is false, and animate only reaches the event
            // arguments; Rg.Plugins.Popup skips the appearing animation in that case.
            await page.AppearingAnimation();
            Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
        }

        public Task PopAsync(bool animate = true)
        {
            var page = _stack.LastOrDefault();
            return page == null
                ? Task.FromException(new IndexOutOfRangeException("No Page in PopupStack"))
                : RemovePageAsync(page, animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            if (_stack.Count == 0)
            {
                throw new IndexOutOfRangeException("No Page in PopupStack");
            }
            foreach (var page in _stack.ToList())
            {
                await RemovePageAsync(page, animate);
            }
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            if (!_stack.Contains(page))
            {
                throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            }
            Popping?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            // The disappearing hooks likewise run whatever animate says.
            await page.DisappearingAnimation();
            _stack.Remove(page);
            page.SendDisappearing();
            Application.Current?.RemovePopup(page);
            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
        }
    }
}
