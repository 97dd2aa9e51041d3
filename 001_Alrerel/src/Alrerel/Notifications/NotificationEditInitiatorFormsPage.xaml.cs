/*
 * Builds a read-only summary of a notification's initiator form fields after its view model has
 * loaded. When the page gets a view model whose Initialized flag is false, that view model's load
 * command runs. Each value the command emits appends one block per eligible placeholder of the
 * edit notification to initiatorFormsLayout. Each block has a title row, an optional required
 * marker, and a description showing the default value or the options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.UI.Controls;
using Alrerel.UI.Pages;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Strings = Alrerel.Resources.Strings;

namespace Alrerel.Notifications
{
    public partial class NotificationEditInitiatorFormsPage : BasePage<NotificationEditInitiatorFormsViewModel>
    {
        public NotificationEditInitiatorFormsPage()
        {
            InitializeComponent();
        }

        protected override void SetupBindings(System.Reactive.Disposables.CompositeDisposable compositeDisposable)
        {
            // The subscription is disposed with compositeDisposable, so it ends when the bindings
            // are torn down.
            this.WhenAnyValue(x => x.ViewModel).Where(x => x != null && !x.Initialized)
                .SelectMany(x => x.LoadItemsCommand.Execute()).Subscribe(x =>
                {
                    // Layout changes are posted to the main thread because the command's result
                    // may arrive on another thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // This reads ViewModel again instead of the emitted value, so it uses
                        // whichever view model the page holds when the posted action runs.
                        CreateInitiatorFormsLayout(ViewModel.EditNotification.PlaceHolders);
                    });

                })
                .DisposeWith(compositeDisposable);
        }

        private void CreateInitiatorFormsLayout(List<NotificationPlaceHolder> placeHolders)
        {
            foreach (var placeHolder in placeHolders)
            {
                // Instructions and recipients placeholders get no block.
                if (placeHolder.Type != PlaceHolderType.INSTRUCTIONS &&
                    placeHolder.Type != PlaceHolderType.RECIPIENTS)
                {
                    var stackLayout = new StackLayout
                    {
                        Spacing = 5
                    };

                    var layout = new StackLayout{Orientation = StackOrientation.Horizontal};
                    var titleLabel = new Label {Style = (Style) Application.Current.Resources["FormsPrimary"]};
                    layout.Children.Add(titleLabel);
                    // Required placeholders get a "*" label, which EndAndExpand pushes to the
                    // right end of the title row.
                    if (!placeHolder.Optional)
                    {
                        var mandatoryLabel = new Label();
                        mandatoryLabel.Text = "*";
                        mandatoryLabel.Style =
                            (Style) Application.Current.Resources["ErrorLabel"];
                        mandatoryLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                        layout.Children.Add(mandatoryLabel);
                    }
                    var descriptionLabel = new Label();
                    descriptionLabel.HorizontalOptions = LayoutOptions.Start;
                    stackLayout.Children.Add(layout);
                    stackLayout.Children.Add(descriptionLabel);
                    // Types other than the three handled cases still get a block, with an empty
                    // title and description.
                    switch (placeHolder.Type)
                    {
                        case PlaceHolderType.CHECKBOX:
                            titleLabel.Text = placeHolder.Name;
                            // Only the exact string "True" shows yes; any other value, including
                            // null or "true", shows no.
                            descriptionLabel.Text = placeHolder.DefaultValue == "True" ? Strings.yes : Strings.no;

                            break;
                        case PlaceHolderType.TEXT:
                        case PlaceHolderType.LONG_TEXT:
                            titleLabel.Text = placeHolder.Name;
                            descriptionLabel.Text = string.IsNullOrEmpty(placeHolder.DefaultValue) ? Strings.this_field_has_no_default_value : placeHolder.DefaultValue;
                            break;
                        case PlaceHolderType.OPTIONS:
                            titleLabel.Text = placeHolder.Name;
                            string description = "";
                            // Each option label goes on its own line, and the default gets a
                            // trailing "*". For example, options A, B and C with default B give
                            // "A\nB*\nC".
                            foreach (var option in placeHolder.Options)
                            {
                                description += option.Label;
                                if (placeHolder.DefaultValue == option.Label)
                                {
                                    description += "*";
                                }

                                // The newline is skipped for the list's last element, so the
                                // description ends without a line break.
                                if (placeHolder.Options.Last() != option)
                                {
                                    description += "\n";
                                }
                                
                            }

                            descriptionLabel.Text = description;
                            break;
                    }
                    // Blocks are appended in placeholder order.
                    initiatorFormsLayout.Children.Add(stackLayout);
                }
            }
        }
    }
}
