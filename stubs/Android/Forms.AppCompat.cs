// Stand-in of Xamarin.Forms.Platform.Android.AppCompat and Xamarin.Forms.Maps.Android (page and map renderers): only the members the Alrerel renderers call.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.DrawerLayout.Widget;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    // A toolbar (child 0) over the pages of the stack (child 1). The toolbar's navigation button pops the stack,
    // or at its root opens the flyout the navigation page is in; a page pushed while that flyout is open closes it, so the
    // pushed page is in view.
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>, AView.IOnClickListener
    {
        private readonly Toolbar _toolbar;
        private readonly FrameLayout _pages;

        public NavigationPageRenderer(Context context)
            : base(context)
        {
            _toolbar = new Toolbar(context);
            _toolbar.SetNavigationOnClickListener(this);
            AddView(_toolbar);
            _pages = new FrameLayout(context);
            AddView(_pages);
        }

        internal override ViewGroup ChildContainer => _pages;

        void AView.IOnClickListener.OnClick(AView v)
        {
            if (Element.Navigation.NavigationStack.Count > 1)
            {
                Element.PopAsync();
                return;
            }
            if (FindFlyout() is FlyoutPage flyoutPage)
            {
                flyoutPage.IsPresented = true;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                e.OldElement.Popped -= OnPopped;
                e.OldElement.Pushed -= OnPushed;
            }
            if (e.NewElement != null)
            {
                e.NewElement.Popped += OnPopped;
                e.NewElement.Pushed += OnPushed;
                UpdateTitle();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == nameof(NavigationPage.CurrentPage))
            {
                UpdateTitle();
            }
        }

        // Called once the page has left the stack (its renderer is gone already).
        protected virtual Task<bool> OnPopViewAsync(Page page, bool animated)
        {
            return Task.FromResult(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.Popped -= OnPopped;
                Element.Pushed -= OnPushed;
            }
            base.Dispose(disposing);
        }

        private void OnPushed(object sender, NavigationEventArgs e)
        {
            if (FindFlyout() is FlyoutPage flyoutPage && flyoutPage.IsPresented)
            {
                flyoutPage.IsPresented = false;
            }
        }

        private FlyoutPage FindFlyout()
        {
            for (var parent = Element.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is FlyoutPage flyoutPage)
                {
                    return flyoutPage;
                }
            }
            return null;
        }

        private async void OnPopped(object sender, NavigationEventArgs e)
        {
            await OnPopViewAsync(e.Page, true);
        }

        private void UpdateTitle()
        {
            _toolbar.Title = Element.CurrentPage?.Title;
        }
    }

    // The drawer is open while the FlyoutPage is presented, both ways.
    public class MasterDetailPageRenderer : DrawerLayout, IVisualElementRenderer, IChildHost
    {
        public MasterDetailPageRenderer(Context context)
            : base(context)
        {
            DrawerOpened += (s, e) => SetPresented(true);
            DrawerClosed += (s, e) => SetPresented(false);
        }

        public FlyoutPage Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        ViewGroup IChildHost.ChildContainer => this;

        public void SetElement(VisualElement element)
        {
            if (Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = (FlyoutPage)element;
            if (Element != null)
            {
                Element.PropertyChanged += OnElementPropertyChanged;
                UpdateDrawer();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
            }
            base.Dispose(disposing);
        }

        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == FlyoutPage.IsPresentedProperty.PropertyName)
            {
                UpdateDrawer();
            }
        }

        private void UpdateDrawer()
        {
            if (Element.IsPresented)
            {
                OpenDrawer((int)GravityFlags.Left);
            }
            else
            {
                CloseDrawer((int)GravityFlags.Left);
            }
        }

        private void SetPresented(bool presented)
        {
            if (Element != null)
            {
                ((IElementController)Element).SetValueFromRenderer(FlyoutPage.IsPresentedProperty, presented);
            }
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    // The map is ready as soon as its view is made; its camera follows the Forms map's region.
    public class MapRenderer : ViewRenderer<Map, MapView>
    {
        public MapRenderer(Context context)
            : base(context)
        {
        }

        public GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            var created = false;
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new MapView(Context));
                created = true;
            }
            base.OnElementChanged(e);
            if (created)
            {
                // The map is handed over at once and in the same call here, while the
                // Xamarin.Forms.Maps renderer gets it only later through MapView.GetMapAsync.
                OnMapReady(Control.Map);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == nameof(Map.VisibleRegion))
            {
                MoveCamera(Element.VisibleRegion);
            }
        }

        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            MoveCamera(Element?.VisibleRegion);
        }

        private void MoveCamera(MapSpan span)
        {
            if (NativeMap == null || span == null)
            {
                return;
            }
            var southwest = new LatLng(span.Center.Latitude - span.LatitudeDegrees / 2, span.Center.Longitude - span.LongitudeDegrees / 2);
            var northeast = new LatLng(span.Center.Latitude + span.LatitudeDegrees / 2, span.Center.Longitude + span.LongitudeDegrees / 2);
            NativeMap.MoveCamera(CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(southwest, northeast), 0));
        }
    }
}
