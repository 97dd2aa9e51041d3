/*
 * Builds the page layout in code as a three-row grid: a bound tab strip, an initially hidden
 * carousel sharing its row with a large activity indicator, and a next-step button.
 * RemoveSelectedTarget removes the target named by the selected tab, then adjusts the selection.
 */
using System;
using System.Reactive.Linq;
using Alrerel.UI;
using Alrerel.UI.Controls;
using Alrerel.UI.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alrerel.Resources;

namespace Alrerel.Notifications
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationEditDetailsPage : BasePage<NotificationEditDetailsViewModel>
	{
		private NotificationEditDetailsPage notificationEditDetailsPage;
		private TabView tabView;
		private CarouselView.FormsPlugin.Abstractions.CarouselViewControl carouselView;
		private CustomActivityIndicator indicator;
		private CustomButton NextStepButton;

		void InitializeComponent()
		{
			notificationEditDetailsPage = this;
			this.SetBinding(TitleProperty, "PageTitle");

			var optionsItem = new ToolbarItem { Icon = "ic_more_horiz.png" };
			optionsItem.SetBinding(MenuItem.CommandProperty, "OptionsButtonPressed");
			ToolbarItems.Add(optionsItem);

			var grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition { Height = 48 });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = 70 });

			tabView = new TabView { LabelColor = Color.White };
			tabView.SetBinding(TabView.ItemsSourceProperty, "TabList", BindingMode.TwoWay);
			tabView.SetDynamicResource(TabView.TabBackgroundColorProperty, "PrimaryColor");
			tabView.SetValue(TabView.SelectedColorProperty, Color.White);
			tabView.PositionSelected += Handle_TabPositionSelected;
			grid.Children.Add(tabView);

			carouselView = new CarouselView.FormsPlugin.Abstractions.CarouselViewControl
			{
				IsVisible = false,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(carouselView, 1);
			carouselView.SetBinding(CarouselView.FormsPlugin.Abstractions.CarouselViewControl.ItemsSourceProperty, "CarouselViewList", BindingMode.TwoWay);
			carouselView.PositionSelected += Handle_PositionSelected;
			carouselView.Scrolled += Handle_Scrolled;
			carouselView.SetValue(CarouselView.FormsPlugin.Abstractions.CarouselViewControl.ItemTemplateProperty, new DataTemplate(CreateDetailsView));
			grid.Children.Add(carouselView);

			indicator = new CustomActivityIndicator
			{
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 60,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow(indicator, 1);
			indicator.SetValue(CustomActivityIndicator.IsLargeProperty, true);
			grid.Children.Add(indicator);

			var buttonLayout = new StackLayout();
			Grid.SetRow(buttonLayout, 2);

			NextStepButton = new CustomButton();
			NextStepButton.SetBinding(Button.CommandProperty, "NextStep");
			NextStepButton.SetBinding(VisualElement.IsEnabledProperty, "CanNextStep");
			NextStepButton.Text = (string)new TranslateExtension { Text = "next" }.ProvideValue(null);
			NextStepButton.SetDynamicResource(VisualElement.StyleProperty, "PrimaryFloatingButton");
			buttonLayout.Children.Add(NextStepButton);
			grid.Children.Add(buttonLayout);

			Content = grid;
		}

		public async void RemoveSelectedTarget()
		{
	        string forRemove = ViewModel.TabList[tabView.SelectedIndex];
	        // The default entry, compared ignoring case, is still removed, but the selection stays
	        // where it is.
	        if (!Strings._default.Equals(forRemove, StringComparison.OrdinalIgnoreCase)) {
				await ViewModel.RemoveTarget.Execute(forRemove);
				var selectedIndex = this.tabView.SelectedIndex;
				if (selectedIndex != 0) {
					// On iOS the selection steps back one tab (index 3 becomes 2); on other
					// platforms it resets to the first tab.
					selectedIndex = Device.RuntimePlatform == Device.iOS ?  selectedIndex - 1 : 0;
					tabView.SetSelectedIndex(selectedIndex);
				} 
	        } else {
		        await ViewModel.RemoveTarget.Execute(forRemove);
	        }
		}
	}
}
