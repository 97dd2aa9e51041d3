/*
 * Base content page that links a view model's lifecycle to whether the page has a platform
 * renderer. When the binding context changes, it asks the new view model to register its
 * observables. When a property named Renderer changes, it asks an IRendererResolver from Splat
 * whether this page has a renderer, then calls OnAttached or OnDetached. OnAttached collects
 * subclass bindings and the alert and confirm dialog handlers in one shared CompositeDisposable,
 * and OnDetached clears that collection and destroys the view model. Back navigation goes to the
 * view model's OnBack.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alrerel.Interfaces;
using Alrerel.ViewModels;
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace Alrerel.UI.Pages
{
    public class BasePage<TViewModel> : ReactiveContentPage<TViewModel>, IBasePage
        where TViewModel : BaseViewModel
    {
        /// <summary>
        /// Lazy creates the CompositeDisposable on first Value access. Detach clears it rather than
        /// disposing it, so the same instance can take the bindings of a later attach.
        /// </summary>
        protected Lazy<CompositeDisposable> ControlBindings;

        public BasePage()
        {
            ControlBindings = new Lazy<CompositeDisposable>(() => new CompositeDisposable());

            // Gives the back button an empty title on pages navigated to from this one.
            NavigationPage.SetBackButtonTitle(this, "");

            // Every derived page's content is hosted inside the InternetConnectionStatus template.
            ControlTemplate = new ControlTemplate(typeof(InternetConnectionStatus));
            On<iOS>().SetUseSafeArea(true);
        }

        protected override void OnBindingContextChanged()
        {
            using (new PerfLogger("RegisterObservables", GetType().Name))
            {
                base.OnBindingContextChanged();

                // Any non-null binding context must be a BaseViewModel, otherwise the cast throws
                // InvalidCastException.
                if (BindingContext != null)
                    ((BaseViewModel)BindingContext).RegisterObservables();
            }
        }

        private const string RendererPropertyName = "Renderer";

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // The comparison ignores case, so "renderer" also matches. A page with a renderer
            // counts as attached, and one without counts as detached.
            if (string.Equals(propertyName, RendererPropertyName, StringComparison.OrdinalIgnoreCase))
            {
                IRendererResolver rendererResolver;

                using (new PerfLogger("GetRenderer", GetType().Name))
                    rendererResolver = Locator.Current.GetService<IRendererResolver>();

                // A missing Splat registration fails here on the first renderer change instead of
                // silently skipping attach and detach.
                if (rendererResolver is null)
                    throw new NullReferenceException("The renderer resolver was not initialized properly");

                if (rendererResolver.HasRenderer(this))
                {
                    OnAttached();
                }
                else
                {
                    OnDetached();
                }
            }
        }

        protected virtual void OnAttached()
        {
            using (new PerfLogger("OnAttached - Setup", GetType().Name))
            {
                // Subclass bindings and the two interaction handlers below all go into the same
                // composite, so one Clear in OnDetached removes them together.
                SetupBindings(ControlBindings.Value);

                ViewModel.DisplayAlertAction.RegisterHandler(async interaction =>
                {
                    await UserDialogs.Instance.AlertAsync(interaction.Input).ConfigureAwait(false);
                    // An alert has no answer, but the interaction still needs an output to count
                    // as handled, so the default value is set.
                    interaction.SetOutput(default);
                }).DisposeWith(ControlBindings.Value);

                ViewModel.DisplayConfirmAction.RegisterHandler(async interaction =>
                {
                    var result = await UserDialogs.Instance.ConfirmAsync(interaction.Input)
                        .ConfigureAwait(false);
                    interaction.SetOutput(result);
                }).DisposeWith(ControlBindings.Value);
            }
        }

        protected virtual void OnDetached()
        {
            using (new PerfLogger("OnDetached - Clear", GetType().Name))
            {
                // Clear disposes every subscription but leaves the composite usable. If nothing
                // was attached yet, Value creates an empty one here.
                ControlBindings?.Value?.Clear();
                ViewModel?.Destroy();
            }
        }

        public virtual void OnRefresh()
        {
        }

        protected virtual void SetupBindings(CompositeDisposable compositeDisposable)
        {
        }

        public void SetStatusBarStyle(StatusBarStyle style)
        {
            DependencyService.Get<IStatusBarStyleService>()?.SetStyle(style);
        }

        protected override bool OnBackButtonPressed()
        {
            // OnBack is not awaited, and returning true always marks the press as handled, so the
            // platform never pops the page itself.
            ViewModel.OnBack();
            return true;
        }

        /// <summary>
        /// Invoke all OnBack logic of the view model
        /// </summary>
        public virtual async Task<bool> GoBack()
        {
            // Unlike OnBackButtonPressed, this waits for the view model's OnBack to finish before
            // reporting true.
            await ViewModel.OnBack();
            return true;
        }
    }
}
