/*
 * Shows a notification's recipients as two stacks of rows, individuals and groups, each row with a
 * remove icon and, for users only, an info icon. Once the view model and its EditNotification are
 * both set, the binding runs LoadItemsCommand and rebuilds the rows on the main thread. When the
 * page appears and the view model reports Initialized, the rows are rebuilt as well. Removing a
 * row detaches its view at once, replaces the matching view model set with a new HashSet lacking
 * that recipient, and refreshes the header count text.
 */
namespace Alrerel.Notifications
{
    using Alrerel.Models;
    using Alrerel.UI;
    using Alrerel.UI.Controls;
    using Alrerel.UI.Pages;
    using ReactiveUI;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationEditRecipientsPage : BasePage<NotificationEditRecipientsViewModel>
    {
        public NotificationEditRecipientsPage() => InitializeComponent();

        protected override void SetupBindings(System.Reactive.Disposables.CompositeDisposable compositeDisposable)
        {
            // Emits whenever ViewModel or its EditNotification changes; the Where drops emissions
            // until both are non-null, so LoadItemsCommand is only executed on a view model that
            // has a notification.
            this.WhenAnyValue(x =>
                    x.ViewModel,
                    x => x.ViewModel.EditNotification
                )
                .Where(x =>
                    x.Item1 != null &&
                    x.Item2 != null
                )
                .SelectMany(x =>
                    x.Item1.LoadItemsCommand.Execute()
                )
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    InitializeLayouts();
                })
                .DisposeWith(compositeDisposable);
        }

        protected override void OnAppearing()
        {
            // Rebuilds rows each time the page shows again, but only after the view model reports
            // Initialized.
            if (ViewModel.Initialized)
                InitializeLayouts();
        }

        private void InitializeLayouts()
        {
            // Clearing first keeps repeated calls, from the binding and from OnAppearing, from
            // stacking duplicate rows.
            individualsLayout.Children.Clear();
            foreach (var individual in ViewModel.IndividualsSet)
            {
                var recipientLayout = CreateRecipientLayout(individual);
                individualsLayout.Children.Add(recipientLayout);
            }

            groupsLayout.Children.Clear();
            foreach (var group in ViewModel.GroupsSet)
            {
                var recipientLayout = CreateRecipientLayout(group);
                groupsLayout.Children.Add(recipientLayout);
            }
        }

        public void RemoveListItem(Recipient recipient)
        {
            // Which set to edit is chosen by membership in IndividualsSet, not by recipient.Type;
            // anything not found there is filtered out of GroupsSet, which leaves that set's
            // contents unchanged if it is absent there too.
            if (ViewModel.IndividualsSet.Any(x => x == recipient))
            {
                // A new set is assigned rather than removing in place, so the IndividualsSet
                // property setter runs with the filtered contents.
                ViewModel.IndividualsSet = new HashSet<Recipient>(ViewModel.IndividualsSet.Where(x => x != recipient));
                ViewModel.UpdateGroupHeaderCountText();
            }
            else
            {
                ViewModel.GroupsSet = new HashSet<Recipient>(ViewModel.GroupsSet.Where(x => x != recipient));
                ViewModel.UpdateGroupHeaderCountText();
            }
        }

        private StackLayout CreateRecipientLayout(Recipient recipient)
        {
            var container = new StackLayout()
            {
                Spacing = 5
            };

            var rowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var cancelImage = new CustomImage()
            {
                Source = ImageSource.FromFile("ic_cancel"),
                HeightRequest = 25,
                Margin = new Thickness(0, 0, 15, 0)
            };

            var cancelClicked = new TapGestureRecognizer();
            // The row's own container is captured here, so a tap removes exactly this row; Type
            // picks which stack holds it.
            cancelClicked.Tapped += (sender, e) =>
            {
                if (recipient.Type == RecipientType.User)
                {
                    individualsLayout.Children.Remove(container);
                    RemoveListItem(recipient);
                }
                else
                {
                    groupsLayout.Children.Remove(container);
                    RemoveListItem(recipient);
                }
                ViewModel.UpdateGroupHeaderCountText();
            };

            cancelImage.GestureRecognizers.Add(cancelClicked);

            var namLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = 2
            };

            var name = new Label()
            {
                Text = recipient.Name,
            };

            // The second label shows the recipient type as text from the view model's helper.
            var type = new Label()
            {
                Text = ViewModel.recipientHelper.HumanizeRecipientType(recipient.Type),
            };

            namLayout.Children.Add(name);
            namLayout.Children.Add(type);

            var infoButton = new CustomImage()
            {
                HeightRequest = 25,
                Source = ImageSource.FromFile("ic_info_outline_white"),
                TintColor = (Color)Application.Current.Resources["InfoButtonGray"],
                Margin = new Thickness(0, 0, 15, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = recipient.Type == RecipientType.User
            };

            var infoClicked = new TapGestureRecognizer();
            infoClicked.Tapped += (sender, e) =>
            {
                // The tapped recipient is passed as the command parameter.
                ViewModel.RecipientInfo.Execute(recipient);
            };

            infoButton.GestureRecognizers.Add(infoClicked);

            rowLayout.Children.Add(cancelImage);
            rowLayout.Children.Add(namLayout);
            rowLayout.Children.Add(infoButton);

            // A 1-unit-high full-width line under each row acts as the list separator.
            var boxView = new BoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["ListSeperatorGrey"],
                HeightRequest = 1
            };

            container.Children.Add(rowLayout);
            container.Children.Add(boxView);

            return container;
        }
    }
}
