// Stand-in of Rg.Plugins.Popup (PopupPage): only the members Alrerel calls.
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages;

public class PopupPage : ContentPage
{
    public static readonly BindableProperty AnimationProperty =
        BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null);

    public static readonly BindableProperty IsAnimationEnabledProperty =
        BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(PopupPage), true);

    public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
        BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

    public static readonly BindableProperty HasSystemPaddingProperty =
        BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

    public static readonly BindableProperty BackgroundInputTransparentProperty =
        BindableProperty.Create(nameof(BackgroundInputTransparent), typeof(bool), typeof(PopupPage), false);

    public PopupPage()
    {
        BackgroundColor = Color.FromHex("#80000000");
    }

    public event EventHandler BackgroundClicked;

    public IPopupAnimation Animation { get => (IPopupAnimation)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }

    public bool IsAnimationEnabled { get => (bool)GetValue(IsAnimationEnabledProperty); set => SetValue(IsAnimationEnabledProperty, value); }

    public bool CloseWhenBackgroundIsClicked
    {
        get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
        set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
    }

    public bool HasSystemPadding { get => (bool)GetValue(HasSystemPaddingProperty); set => SetValue(HasSystemPaddingProperty, value); }

    public bool BackgroundInputTransparent { get => (bool)GetValue(BackgroundInputTransparentProperty); set => SetValue(BackgroundInputTransparentProperty, value); }

    // What the platform does when the user taps outside the popup's content.
    public async Task SendBackgroundClick()
    {
        BackgroundClicked?.Invoke(this, EventArgs.Empty);
        if (OnBackgroundClicked() && PopupNavigation.Instance.PopupStack.Contains(this))
        {
            await PopupNavigation.Instance.RemovePageAsync(this);
        }
    }

    protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

    protected override bool OnBackButtonPressed() => false;

    protected virtual void OnAppearingAnimationBegin()
    {
    }

    protected virtual void OnAppearingAnimationEnd()
    {
    }

    protected virtual void OnDisappearingAnimationBegin()
    {
    }

    protected virtual void OnDisappearingAnimationEnd()
    {
    }

    protected virtual Task OnAppearingAnimationBeginAsync() => Task.CompletedTask;

    protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;

    protected virtual Task OnDisappearingAnimationBeginAsync() => Task.CompletedTask;

    protected virtual Task OnDisappearingAnimationEndAsync() => Task.CompletedTask;

    /// <summary>
    /// Only the four hooks run, in order. Rg.Plugins.Popup plays Animation between the begin and
    /// end hooks when IsAnimationEnabled is set; this stub plays no animation and reads neither
    /// property.
    /// </summary>
    internal async Task AppearingAnimation()
    {
        OnAppearingAnimationBegin();
        await OnAppearingAnimationBeginAsync();
        OnAppearingAnimationEnd();
        await OnAppearingAnimationEndAsync();
    }

    internal async Task DisappearingAnimation()
    {
        OnDisappearingAnimationBegin();
        await OnDisappearingAnimationBeginAsync();
        OnDisappearingAnimationEnd();
        await OnDisappearingAnimationEndAsync();
    }
}
