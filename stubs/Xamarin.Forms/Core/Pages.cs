// Stand-in of Xamarin.Forms (pages, navigation, toolbar items, Application): only the members Alrerel calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms;

/// <summary>
/// Imitates Xamarin.Forms page navigation: a NavigationProxy looks up the nearest NavigationPage
/// among an element's parents for stack calls and sends modal calls to Application.Current, which
/// keeps its own modal list. Pages track whether they are shown. Pushes, pops, flyout swaps and
/// main-page changes call SendAppearing and SendDisappearing, so Application raises PageAppearing
/// and PageDisappearing. Navigation tasks are already complete on return, except an animated modal
/// pop, which finishes in a callback queued with Device.BeginInvokeOnMainThread.
/// </summary>
public interface INavigation
{
    IReadOnlyList<Page> NavigationStack { get; }

    IReadOnlyList<Page> ModalStack { get; }

    void InsertPageBefore(Page page, Page before);

    Task<Page> PopAsync();

    Task<Page> PopAsync(bool animated);

    Task<Page> PopModalAsync();

    Task<Page> PopModalAsync(bool animated);

    Task PopToRootAsync();

    Task PopToRootAsync(bool animated);

    Task PushAsync(Page page);

    Task PushAsync(Page page, bool animated);

    Task PushModalAsync(Page page);

    Task PushModalAsync(Page page, bool animated);

    void RemovePage(Page page);
}

// An element's navigation: the nearest NavigationPage for the stack, the application for modal pages.
internal sealed class NavigationProxy : INavigation
{
    private readonly Element _owner;

    public NavigationProxy(Element owner)
    {
        _owner = owner;
    }

    public IReadOnlyList<Page> NavigationStack => NavigationPage?.Stack.ToList() ?? new List<Page>();

    public IReadOnlyList<Page> ModalStack => Application.Current?.ModalPages.ToList() ?? new List<Page>();

    private NavigationPage NavigationPage
    {
        get
        {
            for (var e = _owner; e != null; e = e.Parent)
            {
                if (e is NavigationPage navigationPage)
                {
                    return navigationPage;
                }
            }
            return null;
        }
    }

    public void InsertPageBefore(Page page, Page before) => Required.InsertPageBefore(page, before);

    public Task<Page> PopAsync() => PopAsync(true);

    public Task<Page> PopAsync(bool animated) => Required.PopAsync(animated);

    public Task<Page> PopModalAsync() => PopModalAsync(true);

    public Task<Page> PopModalAsync(bool animated) => App.PopModal(animated);

    public Task PopToRootAsync() => PopToRootAsync(true);

    public Task PopToRootAsync(bool animated) => Required.PopToRootAsync(animated);

    public Task PushAsync(Page page) => PushAsync(page, true);

    public Task PushAsync(Page page, bool animated) => Required.PushAsync(page, animated);

    public Task PushModalAsync(Page page) => PushModalAsync(page, true);

    /// <summary>
    /// The animated flag is dropped here, so a modal push never animates in this stub, unlike
    /// Xamarin.Forms, which passes the flag on to the platform.
    /// </summary>
    public Task PushModalAsync(Page page, bool animated) => App.PushModal(page);

    public void RemovePage(Page page) => Required.RemovePage(page);

    private NavigationPage Required => NavigationPage
        ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

    private static Application App => Application.Current ?? throw new InvalidOperationException("No Application is running");
}

public class NavigationEventArgs : EventArgs
{
    public NavigationEventArgs(Page page)
    {
        Page = page;
    }

    public Page Page { get; }
}

public class ModalEventArgs : EventArgs
{
    public ModalEventArgs(Page modal)
    {
        Modal = modal;
    }

    public Page Modal { get; }
}

public class ModalPushedEventArgs : ModalEventArgs
{
    public ModalPushedEventArgs(Page modal)
        : base(modal)
    {
    }
}

public class ModalPoppedEventArgs : ModalEventArgs
{
    public ModalPoppedEventArgs(Page modal)
        : base(modal)
    {
    }
}

public class Page : VisualElement, IElementConfiguration<Page>
{
    public static readonly BindableProperty TitleProperty = Prop.Make<Page>(nameof(Title), typeof(string));
    public static readonly BindableProperty IconImageSourceProperty = Prop.Make<Page>(nameof(IconImageSource), typeof(ImageSource));
    public static readonly BindableProperty IconProperty = IconImageSourceProperty;
    public static readonly BindableProperty BackgroundImageSourceProperty = Prop.Make<Page>(nameof(BackgroundImageSource), typeof(ImageSource));
    public static readonly BindableProperty IsBusyProperty = Prop.Make<Page>(nameof(IsBusy), typeof(bool), false);
    public static readonly BindableProperty PaddingProperty = Prop.Make<Page>(nameof(Padding), typeof(Thickness));

    private readonly ElementCollection<ToolbarItem> _toolbarItems;
    private bool _hasAppeared;

    public Page()
    {
        _toolbarItems = ElementCollection<ToolbarItem>.Logical(this);
    }

    public event EventHandler Appearing;

    public event EventHandler Disappearing;

    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

    public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }

    public FileImageSource Icon { get => IconImageSource as FileImageSource; set => IconImageSource = value; }

    public ImageSource BackgroundImageSource { get => (ImageSource)GetValue(BackgroundImageSourceProperty); set => SetValue(BackgroundImageSourceProperty, value); }

    public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }

    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

    public IList<ToolbarItem> ToolbarItems => _toolbarItems;

    // True while the page is shown (between SendAppearing and SendDisappearing).
    public bool HasAppeared => _hasAppeared;

    internal virtual IEnumerable<Page> ShownChildren => Enumerable.Empty<Page>();

    public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform
    {
        return new PlatformElementConfiguration<T, Page>(this);
    }

    public void SendAppearing()
    {
        if (_hasAppeared)
        {
            return;
        }
        _hasAppeared = true;
        OnAppearing();
        Appearing?.Invoke(this, EventArgs.Empty);
        Application.Current?.OnPageAppearing(this);
        foreach (var child in ShownChildren.ToList())
        {
            child?.SendAppearing();
        }
    }

    public void SendDisappearing()
    {
        if (!_hasAppeared)
        {
            return;
        }
        foreach (var child in ShownChildren.ToList())
        {
            child?.SendDisappearing();
        }
        _hasAppeared = false;
        OnDisappearing();
        Disappearing?.Invoke(this, EventArgs.Empty);
        Application.Current?.OnPageDisappearing(this);
    }

    // What the platform does when the user presses the back key; false lets the activity close.
    public bool SendBackButtonPressed()
    {
        return OnBackButtonPressed();
    }

    protected virtual void OnAppearing()
    {
    }

    protected virtual void OnDisappearing()
    {
    }

    protected virtual bool OnBackButtonPressed()
    {
        var application = Parent as Application;
        if (application == null || application.MainPage == this || !application.ModalPages.Contains(this))
        {
            return false;
        }
        application.PopModal();
        return true;
    }

    // A child page replaces another (navigation, flyout): the shown one disappears, the new one appears.
    internal void SwapShownChild(Page oldChild, Page newChild)
    {
        if (_hasAppeared)
        {
            oldChild?.SendDisappearing();
        }
        ReplaceLogicalChild(oldChild, newChild);
        if (_hasAppeared)
        {
            newChild?.SendAppearing();
        }
    }
}

public class TemplatedPage : Page
{
    public static readonly BindableProperty ControlTemplateProperty = Prop.Make<TemplatedPage>(nameof(ControlTemplate), typeof(ControlTemplate),
        null, changed: (b, o, n) => ((TemplatedPage)b).OnControlTemplateChanged((ControlTemplate)n));

    public ControlTemplate ControlTemplate { get => (ControlTemplate)GetValue(ControlTemplateProperty); set => SetValue(ControlTemplateProperty, value); }

    // The element the control template made (shown around the page's content), if any.
    public Element TemplateRoot { get; private set; }

    private void OnControlTemplateChanged(ControlTemplate template)
    {
        var root = template?.CreateContent() as Element;
        ReplaceLogicalChild(TemplateRoot, root);
        TemplateRoot = root;
    }
}

[ContentProperty("Content")]
public class ContentPage : TemplatedPage
{
    public static readonly BindableProperty ContentProperty = Layout.CreateContentProperty(typeof(ContentPage));

    public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
}

public class NavigationPage : Page
{
    public static readonly BindableProperty BarBackgroundColorProperty = Prop.Make<NavigationPage>(nameof(BarBackgroundColor), typeof(Color), Color.Default);
    public static readonly BindableProperty BarTextColorProperty = Prop.Make<NavigationPage>(nameof(BarTextColor), typeof(Color), Color.Default);
    public static readonly BindableProperty HasNavigationBarProperty = Attached("HasNavigationBar", typeof(bool), true);
    public static readonly BindableProperty HasBackButtonProperty = Attached("HasBackButton", typeof(bool), true);
    public static readonly BindableProperty BackButtonTitleProperty = Attached("BackButtonTitle", typeof(string), null);
    public static readonly BindableProperty TitleViewProperty = Attached("TitleView", typeof(View), null);

    private readonly List<Page> _stack = new List<Page>();

    public NavigationPage()
    {
    }

    public NavigationPage(Page root)
    {
        PushPage(root);
    }

    public event EventHandler<NavigationEventArgs> Pushed;

    public event EventHandler<NavigationEventArgs> Popped;

    public event EventHandler<NavigationEventArgs> PoppedToRoot;

    public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }

    public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }

    public Page CurrentPage => _stack.LastOrDefault();

    public Page RootPage => _stack.FirstOrDefault();

    internal IReadOnlyList<Page> Stack => _stack;

    internal override IEnumerable<Page> ShownChildren => new[] { CurrentPage };

    public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);

    public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

    public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);

    public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);

    public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);

    public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);

    public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);

    public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);

    public Task PushAsync(Page page) => PushAsync(page, true);

    /// <summary>
    /// Here animated is ignored and the task is already complete on return, whereas Xamarin.Forms
    /// animates the transition and completes the task when it ends; PopAsync and PopToRootAsync
    /// below behave the same way in this stub.
    /// </summary>
    public Task PushAsync(Page page, bool animated)
    {
        var previous = CurrentPage;
        PushPage(page);
        if (HasAppeared)
        {
            previous?.SendDisappearing();
            page.SendAppearing();
        }
        Pushed?.Invoke(this, new NavigationEventArgs(page));
        return Task.CompletedTask;
    }

    public Task<Page> PopAsync() => PopAsync(true);

    public Task<Page> PopAsync(bool animated)
    {
        if (_stack.Count <= 1)
        {
            return Task.FromResult<Page>(null);
        }
        var page = CurrentPage;
        RemoveShown(page);
        Popped?.Invoke(this, new NavigationEventArgs(page));
        return Task.FromResult(page);
    }

    public Task PopToRootAsync() => PopToRootAsync(true);

    public Task PopToRootAsync(bool animated)
    {
        if (_stack.Count <= 1)
        {
            return Task.CompletedTask;
        }
        var top = CurrentPage;
        if (HasAppeared)
        {
            top.SendDisappearing();
        }
        while (_stack.Count > 1)
        {
            var page = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            RemoveLogicalChild(page);
        }
        OnPropertyChanged(nameof(CurrentPage));
        if (HasAppeared)
        {
            CurrentPage.SendAppearing();
        }
        PoppedToRoot?.Invoke(this, new NavigationEventArgs(top));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Unlike Xamarin.Forms, which throws an ArgumentException when page is already in the stack,
    /// this stub inserts it a second time without a check.
    /// </summary>
    internal void InsertPageBefore(Page page, Page before)
    {
        var index = _stack.IndexOf(before);
        if (index < 0)
        {
            throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
        }
        _stack.Insert(index, page);
        AddLogicalChild(page);
        if (index == 0)
        {
            OnPropertyChanged(nameof(RootPage));
        }
    }

    /// <summary>
    /// A page that is not in the stack is silently ignored. Removing a root page that is also the
    /// current page does nothing, because PopAsync declines to pop the last page. Xamarin.Forms
    /// throws in both cases.
    /// </summary>
    internal void RemovePage(Page page)
    {
        if (page == CurrentPage)
        {
            PopAsync(false);
            return;
        }
        if (_stack.Remove(page))
        {
            RemoveLogicalChild(page);
            OnPropertyChanged(nameof(RootPage));
        }
    }

    protected override bool OnBackButtonPressed()
    {
        if (CurrentPage?.SendBackButtonPressed() == true)
        {
            return true;
        }
        if (_stack.Count > 1)
        {
            PopAsync();
            return true;
        }
        return base.OnBackButtonPressed();
    }

    private void PushPage(Page page)
    {
        if (page == null)
        {
            throw new ArgumentNullException(nameof(page));
        }
        if (_stack.Contains(page))
        {
            throw new InvalidOperationException("Page must not already be in the navigation stack");
        }
        _stack.Add(page);
        AddLogicalChild(page);
        OnPropertyChanged(nameof(CurrentPage));
        if (_stack.Count == 1)
        {
            OnPropertyChanged(nameof(RootPage));
        }
    }

    private void RemoveShown(Page page)
    {
        if (HasAppeared)
        {
            page.SendDisappearing();
        }
        _stack.Remove(page);
        RemoveLogicalChild(page);
        OnPropertyChanged(nameof(CurrentPage));
        if (HasAppeared)
        {
            CurrentPage?.SendAppearing();
        }
    }

    private static BindableProperty Attached(string name, Type type, object defaultValue)
    {
        return BindableProperty.CreateAttached(name, type, typeof(NavigationPage), defaultValue);
    }
}

public class FlyoutPage : Page
{
    public static readonly BindableProperty IsPresentedProperty = Prop.Make<FlyoutPage>(nameof(IsPresented), typeof(bool), false, BindingMode.TwoWay,
        (b, o, n) => ((FlyoutPage)b).IsPresentedChanged?.Invoke(b, EventArgs.Empty));
    public static readonly BindableProperty IsGestureEnabledProperty = Prop.Make<FlyoutPage>(nameof(IsGestureEnabled), typeof(bool), true);
    public static readonly BindableProperty FlyoutLayoutBehaviorProperty =
        Prop.Make<FlyoutPage>(nameof(FlyoutLayoutBehavior), typeof(FlyoutLayoutBehavior), FlyoutLayoutBehavior.Default);

    private Page _flyout;
    private Page _detail;

    public event EventHandler IsPresentedChanged;

    public Page Flyout
    {
        get => _flyout;
        set
        {
            var old = _flyout;
            _flyout = value;
            SwapShownChild(old, value);
            OnPropertyChanged(nameof(Flyout));
        }
    }

    public Page Detail
    {
        get => _detail;
        set
        {
            var old = _detail;
            _detail = value;
            SwapShownChild(old, value);
            OnPropertyChanged(nameof(Detail));
        }
    }

    public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }

    public bool IsGestureEnabled { get => (bool)GetValue(IsGestureEnabledProperty); set => SetValue(IsGestureEnabledProperty, value); }

    public FlyoutLayoutBehavior FlyoutLayoutBehavior
    {
        get => (FlyoutLayoutBehavior)GetValue(FlyoutLayoutBehaviorProperty);
        set => SetValue(FlyoutLayoutBehaviorProperty, value);
    }

    internal override IEnumerable<Page> ShownChildren => new[] { _flyout, _detail };

    protected override bool OnBackButtonPressed()
    {
        if (IsPresented)
        {
            if (_flyout?.SendBackButtonPressed() == true)
            {
                return true;
            }
            IsPresented = false;
            return true;
        }
        if (_detail?.SendBackButtonPressed() == true)
        {
            return true;
        }
        return base.OnBackButtonPressed();
    }
}

public class MenuItem : Element
{
    public static readonly BindableProperty TextProperty = Prop.Make<MenuItem>(nameof(Text), typeof(string));
    public static readonly BindableProperty CommandProperty = Prop.Make<MenuItem>(nameof(Command), typeof(ICommand));
    public static readonly BindableProperty CommandParameterProperty = Prop.Make<MenuItem>(nameof(CommandParameter), typeof(object));
    public static readonly BindableProperty IconImageSourceProperty = Prop.Make<MenuItem>(nameof(IconImageSource), typeof(ImageSource));
    public static readonly BindableProperty IconProperty = IconImageSourceProperty;
    public static readonly BindableProperty IsEnabledProperty = Prop.Make<MenuItem>(nameof(IsEnabled), typeof(bool), true);
    public static readonly BindableProperty IsDestructiveProperty = Prop.Make<MenuItem>(nameof(IsDestructive), typeof(bool), false);

    public event EventHandler Clicked;

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

    public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

    public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

    public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }

    public FileImageSource Icon { get => IconImageSource as FileImageSource; set => IconImageSource = value; }

    public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

    public bool IsDestructive { get => (bool)GetValue(IsDestructiveProperty); set => SetValue(IsDestructiveProperty, value); }

    // What the platform does when the user taps the item.
    public void Activate()
    {
        if (!IsEnabled)
        {
            return;
        }
        var command = Command;
        if (command != null && command.CanExecute(CommandParameter))
        {
            command.Execute(CommandParameter);
        }
        OnClicked();
    }

    protected virtual void OnClicked()
    {
        Clicked?.Invoke(this, EventArgs.Empty);
    }
}

public class ToolbarItem : MenuItem
{
    public static readonly BindableProperty OrderProperty = Prop.Make<ToolbarItem>(nameof(Order), typeof(ToolbarItemOrder), ToolbarItemOrder.Default);
    public static readonly BindableProperty PriorityProperty = Prop.Make<ToolbarItem>(nameof(Priority), typeof(int), 0);

    public event EventHandler Activated;

    public ToolbarItemOrder Order { get => (ToolbarItemOrder)GetValue(OrderProperty); set => SetValue(OrderProperty, value); }

    public int Priority { get => (int)GetValue(PriorityProperty); set => SetValue(PriorityProperty, value); }

    protected override void OnClicked()
    {
        base.OnClicked();
        Activated?.Invoke(this, EventArgs.Empty);
    }
}

// The running app: main page, modal pages, popups, resources; tells the platform which pages appear and disappear.
public class Application : Element
{
    private static Application _current;
    private readonly List<Page> _modalPages = new List<Page>();
    private ResourceDictionary _resources;
    private Page _mainPage;

    public Application()
    {
        Current = this;
    }

    public event EventHandler<ModalPushedEventArgs> ModalPushed;

    public event EventHandler<ModalPoppedEventArgs> ModalPopped;

    // Every page that becomes shown / stops being shown: main page, pushed, modal, flyout parts, popups.
    public event EventHandler<Page> PageAppearing;

    public event EventHandler<Page> PageDisappearing;

    public static Application Current { get => _current; set => _current = value; }

    public Page MainPage
    {
        get => _mainPage;
        set
        {
            if (_mainPage == value)
            {
                return;
            }
            OnPropertyChanging(nameof(MainPage));
            foreach (var modal in _modalPages.ToList())
            {
                RemoveModal(modal);
            }
            var old = _mainPage;
            old?.SendDisappearing();
            RemoveLogicalChild(old);
            _mainPage = value;
            AddLogicalChild(value);
            value?.SendAppearing();
            OnPropertyChanged(nameof(MainPage));
        }
    }

    public ResourceDictionary Resources
    {
        get => _resources ?? (Resources = new ResourceDictionary());
        set
        {
            if (_resources != null)
            {
                _resources.ValuesChanged -= OnResourcesChanged;
            }
            _resources = value;
            if (value != null)
            {
                value.ValuesChanged += OnResourcesChanged;
                OnResourcesChanged(null);
            }
        }
    }

    /// <summary>
    /// Starts empty on each run, while Xamarin.Forms fills it from values saved earlier.
    /// </summary>
    public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

    internal IReadOnlyList<Page> ModalPages => _modalPages;

    internal override ResourceDictionary ResourcesOrNull => _resources;

    // The page the user sees (top modal page, else the main page); popups are in Rg's PopupNavigation.
    public Page VisiblePage => _modalPages.LastOrDefault() ?? _mainPage;

    /// <summary>
    /// Nothing is written anywhere, unlike Xamarin.Forms, which serializes Properties to app
    /// storage here.
    /// </summary>
    public Task SavePropertiesAsync()
    {
        return Task.CompletedTask;
    }

    public void SendStart() => OnStart();

    public void SendSleep() => OnSleep();

    public void SendResume() => OnResume();

    protected virtual void OnStart()
    {
    }

    protected virtual void OnSleep()
    {
    }

    protected virtual void OnResume()
    {
    }

    internal void OnPageAppearing(Page page) => PageAppearing?.Invoke(this, page);

    internal void OnPageDisappearing(Page page) => PageDisappearing?.Invoke(this, page);

    internal Task PushModal(Page page)
    {
        VisiblePage?.SendDisappearing();
        _modalPages.Add(page);
        AddLogicalChild(page);
        page.SendAppearing();
        ModalPushed?.Invoke(this, new ModalPushedEventArgs(page));
        return Task.CompletedTask;
    }

    // Animated, as on Android: the modal page disappears at once, the page under it appears when the slide-out has ended.
    internal Task<Page> PopModal(bool animated = false)
    {
        var page = _modalPages.LastOrDefault();
        if (page == null)
        {
            return Task.FromResult<Page>(null);
        }
        if (!animated)
        {
            return Task.FromResult(FinishPopModal(page));
        }
        page.SendDisappearing();
        var popped = new TaskCompletionSource<Page>();
        Device.BeginInvokeOnMainThread(() => popped.SetResult(FinishPopModal(page)));
        return popped.Task;
    }

    private Page FinishPopModal(Page page)
    {
        if (!_modalPages.Contains(page))
        {
            return page;
        }
        RemoveModal(page);
        VisiblePage?.SendAppearing();
        ModalPopped?.Invoke(this, new ModalPoppedEventArgs(page));
        return page;
    }

    // Popups (Rg.Plugins.Popup) live under the application so that bindings and resources reach them.
    internal void AddPopup(Page popup) => AddLogicalChild(popup);

    internal void RemovePopup(Page popup) => RemoveLogicalChild(popup);

    private void RemoveModal(Page page)
    {
        page.SendDisappearing();
        _modalPages.Remove(page);
        RemoveLogicalChild(page);
    }

    private void OnResourcesChanged(ICollection<string> keys)
    {
        ApplyDynamicResources(keys);
    }
}
