/*
 * Replaces the toolbar's navigation-button action when this navigation page sits inside a
 * FlyoutPage. With more than one page on the stack the button goes back, through the page's own
 * GoBack when it implements IBasePage, or through PopAsync otherwise. On the root page it opens
 * the flyout drawer from the left. The listener is attached each time the view is attached to a
 * window.
 */
using Android.Content;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.DrawerLayout.Widget;
using Alrerel.UI.Pages;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace Alrerel.Droid.Renderers
{
    public class CustomNavigationPageRenderer : NavigationPageRenderer
    {
        public CustomNavigationPageRenderer(Context context) : base(context)
        { }

        protected override async Task<bool> OnPopViewAsync(Page page, bool animated)
        {
            return await base.OnPopViewAsync(page, animated);
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            Element parent = Element.Parent;
            FlyoutPage flyoutPage = null;
            // Walks up the element tree to the nearest FlyoutPage ancestor. Without one, the
            // toolbar keeps its default behaviour.
            while (parent != null)
            {
                if (parent is FlyoutPage)
                {
                    flyoutPage = parent as FlyoutPage;
                    break;
                }

                parent = parent.Parent;
            }
            if (flyoutPage == null)
                return;

            var MasterDetailRenderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(flyoutPage) as MasterDetailPageRenderer;
            if (MasterDetailRenderer == null)
                return;
            // The flyout renderer is used as the DrawerLayout that the listener later opens.
            var Layout = MasterDetailRenderer as DrawerLayout;
            Toolbar toolbar = null;
            // Takes the first direct child that is a Toolbar. If there is none, no listener is
            // set.
            for (int i = 0; i < ChildCount; i++)
            {
                var v = GetChildAt(i);
                toolbar = v as Toolbar;
                if (toolbar != null)
                    break;
            }
            if (toolbar != null)
            {
                toolbar.SetNavigationOnClickListener(new MenuClickListener(Element, Layout));
            }
        }
        class MenuClickListener : Java.Lang.Object, Android.Views.View.IOnClickListener
        {
            readonly NavigationPage navigationPage;
            DrawerLayout layout;

            public MenuClickListener(NavigationPage navigationPage, DrawerLayout layout)
            {
                this.navigationPage = navigationPage;
                this.layout = layout;
            }

            public async void OnClick(Android.Views.View v)
            {
                // A stack count above one means there is a page to return to. At the root the
                // button opens the drawer instead.
                if (navigationPage.Navigation.NavigationStack.Count > 1)
                {
                    if (navigationPage.CurrentPage is IBasePage currentPage)
                    {
                        // An IBasePage handles its own back navigation, and PopAsync is then
                        // skipped.
                        await currentPage.GoBack();
                        return;
                    }

                    navigationPage?.PopAsync();
                }
                else
                    layout.OpenDrawer((int)GravityFlags.Left);
            }
        }
    }
}
