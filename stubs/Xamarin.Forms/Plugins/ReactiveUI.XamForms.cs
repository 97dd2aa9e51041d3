// Stand-in of ReactiveUI.XamForms (ReactiveContentPage): only the members Alrerel calls.
using ReactiveUI;
using Xamarin.Forms;

namespace ReactiveUI.XamForms;

// Setting ViewModel sets BindingContext and the other way round, as ReactiveUI.XamForms does.
public class ReactiveContentPage<TViewModel> : ContentPage, IViewFor<TViewModel> where TViewModel : class
{
    public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(nameof(ViewModel), typeof(TViewModel),
        typeof(ReactiveContentPage<TViewModel>), null, BindingMode.OneWay, propertyChanged: (b, o, n) => b.BindingContext = n);

    public TViewModel ViewModel { get => (TViewModel)GetValue(ViewModelProperty); set => SetValue(ViewModelProperty, value); }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (TViewModel)value;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        ViewModel = BindingContext as TViewModel;
    }
}
