/*
 * Builds the login page in code: three forms share one grid cell, and their buttons send "login",
 * "requestcode" or "verifycode" to ChangeFormCommand; tapping the version label runs
 * DevModeCommand.
 */
using Alrerel.Resources;
using Alrerel.UI.Controls;
using Alrerel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.UI.Pages
{
    public partial class LoginPage : BasePage<LoginViewModel>
    {
        private StackLayout requestCodeForm, verificationForm, loginForm;
        private Label selectedCountryLabel, version;
        private CustomButton selectCountryTap;
        private CustomEntry requestPhoneNumber, requestCodeEntry, textCodeEntry, username, password, environment, customEnvironment;
        private Button requestButton, verifyCodeButton, userLoginButton;
        private ActivityIndicator requestLoading, verifyCodeLoading, userLoginLoading;

        /// <summary>
        /// The "inverseBool" converter is looked up in page resources, then application resources;
        /// if neither has it, the Reauthorize bindings get no converter.
        /// </summary>
        private void InitializeComponent()
        {
            string Translate(string key)
            {
                return (string)new TranslateExtension { Text = key }.ProvideValue(null);
            }

            Label StyledLabel(string key, string style)
            {
                var label = new Label { Text = Translate(key) };
                label.SetDynamicResource(VisualElement.StyleProperty, style);
                return label;
            }

            void StyleEntry(CustomEntry entry)
            {
                entry.HeightRequest = 40;
                entry.TextColor = Color.White;
                entry.SetValue(CustomEntry.HasBottomBorderProperty, true);
                entry.SetValue(CustomEntry.BorderColorProperty, Color.Gray);
                entry.PlaceholderColor = Color.Gray;
            }

            CustomButton FormSwitchButton(string form)
            {
                var button = new CustomButton { BackgroundColor = Color.Transparent };
                button.SetValue(Button.BorderColorProperty, Color.Transparent);
                button.SetBinding(Button.CommandProperty, "ChangeFormCommand");
                button.CommandParameter = form;
                return button;
            }

            Button WhiteButton(string key, double width)
            {
                var button = new Button();
                Grid.SetColumn(button, 1);
                button.SetDynamicResource(VisualElement.StyleProperty, "WhiteButton");
                button.WidthRequest = width;
                button.Text = Translate(key);
                return button;
            }

            ActivityIndicator LoadingIndicator(Thickness margin)
            {
                var indicator = new ActivityIndicator
                {
                    Margin = margin,
                    HeightRequest = 30,
                    InputTransparent = true,
                    HorizontalOptions = LayoutOptions.End,
                    Color = Color.Gray
                };
                Grid.SetColumn(indicator, 1);
                return indicator;
            }

            object inverseBoolResource;
            if (!Resources.TryGetValue("inverseBool", out inverseBoolResource) && Application.Current != null)
                Application.Current.Resources.TryGetValue("inverseBool", out inverseBoolResource);
            var inverseBool = inverseBoolResource as IValueConverter;

            var root = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.FillAndExpand };

            var topSpacer = new BoxView
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = Device.RuntimePlatform == Device.iOS ? 20 : 0
            };
            root.Children.Add(topSpacer);

            var scroll = new ScrollView { BackgroundColor = Color.White, VerticalOptions = LayoutOptions.FillAndExpand };
            var formsGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                formsGrid.Padding = new Thickness(10, 20, 10, 10);

            // Request code form
            requestCodeForm = new StackLayout { StyleId = "requestCodeForm", Spacing = 12, IsVisible = true };
            requestCodeForm.Children.Add(StyledLabel("verification_code_request", "LargePrimary"));

            var requestPanel = new StackLayout { Padding = new Thickness(16), Spacing = 8 };
            requestPanel.SetDynamicResource(VisualElement.BackgroundColorProperty, "DarkBackgroundColor");
            requestPanel.Children.Add(StyledLabel("mobile_phone_number", "FormText"));

            var phoneGrid = new Grid { ColumnSpacing = 0 };
            phoneGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            phoneGrid.ColumnDefinitions.Add(new ColumnDefinition());

            var countryPicker = new StackLayout { Orientation = StackOrientation.Horizontal };
            selectedCountryLabel = new Label
            {
                StyleId = "selectedCountryLabel",
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White
            };
            countryPicker.Children.Add(selectedCountryLabel);
            countryPicker.Children.Add(new Image
            {
                Source = "ic_arrow_drop_down_white",
                WidthRequest = 24,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            });
            phoneGrid.Children.Add(countryPicker, 0, 0);

            selectCountryTap = new CustomButton { StyleId = "selectCountryTap", BackgroundColor = Color.Transparent };
            selectCountryTap.SetValue(Button.BorderColorProperty, Color.Transparent);
            phoneGrid.Children.Add(selectCountryTap, 0, 0);

            requestPhoneNumber = new CustomEntry { StyleId = "requestPhoneNumber", Keyboard = Keyboard.Telephone };
            StyleEntry(requestPhoneNumber);
            requestPhoneNumber.Placeholder = "phone";
            phoneGrid.Children.Add(requestPhoneNumber, 1, 0);
            requestPanel.Children.Add(phoneGrid);

            requestPanel.Children.Add(StyledLabel("or", "FormText"));
            requestPanel.Children.Add(StyledLabel("email_address", "FormText"));

            requestCodeEntry = new CustomEntry { StyleId = "requestCodeEntry" };
            StyleEntry(requestCodeEntry);
            requestCodeEntry.Placeholder = Translate("email_placeholder");
            requestPanel.Children.Add(requestCodeEntry);

            var requestActions = new Grid();
            requestButton = WhiteButton("request", 120);
            requestButton.StyleId = "requestButton";
            requestActions.Children.Add(requestButton);
            requestLoading = LoadingIndicator(new Thickness(4, 10));
            requestLoading.StyleId = "requestLoading";
            requestActions.Children.Add(requestLoading);
            requestPanel.Children.Add(requestActions);
            requestCodeForm.Children.Add(requestPanel);

            var requestFooter = new Grid();
            requestFooter.Children.Add(StyledLabel("have_a_username_and_password", "MediumText"));
            requestFooter.Children.Add(FormSwitchButton("login"));
            requestCodeForm.Children.Add(requestFooter);
            formsGrid.Children.Add(requestCodeForm);

            // Verification form
            verificationForm = new StackLayout { StyleId = "verificationForm", Spacing = 12 };
            verificationForm.Children.Add(StyledLabel("sign_in", "LargePrimary"));

            var verificationHeader = new Grid();
            var requestCodeHint = StyledLabel("would_you_like_to_request_a_code", "MediumPrimary");
            requestCodeHint.InputTransparent = false;
            verificationHeader.Children.Add(requestCodeHint);
            verificationHeader.Children.Add(FormSwitchButton("requestcode"));
            verificationForm.Children.Add(verificationHeader);

            var verificationPanel = new StackLayout { Padding = new Thickness(16), Spacing = 8 };
            verificationPanel.SetDynamicResource(VisualElement.BackgroundColorProperty, "DarkBackgroundColor");
            verificationPanel.Children.Add(StyledLabel("verification_code", "FormText"));

            textCodeEntry = new CustomEntry { StyleId = "textCodeEntry" };
            StyleEntry(textCodeEntry);
            textCodeEntry.Placeholder = Translate("please_enter_you_verification_code");
            verificationPanel.Children.Add(textCodeEntry);

            var verificationActions = new Grid();
            verifyCodeButton = WhiteButton("next", 100);
            verifyCodeButton.StyleId = "verifyCodeButton";
            verificationActions.Children.Add(verifyCodeButton);
            verifyCodeLoading = LoadingIndicator(new Thickness(10, 10));
            verifyCodeLoading.StyleId = "verifyCodeLoading";
            verificationActions.Children.Add(verifyCodeLoading);
            verificationPanel.Children.Add(verificationActions);
            verificationForm.Children.Add(verificationPanel);

            var verificationFooter = new Grid();
            verificationFooter.Children.Add(StyledLabel("have_a_username_and_password", "MediumText"));
            verificationFooter.Children.Add(FormSwitchButton("login"));
            verificationForm.Children.Add(verificationFooter);
            formsGrid.Children.Add(verificationForm);

            // Login form
            loginForm = new StackLayout { StyleId = "loginForm" };
            loginForm.SetBinding(VisualElement.IsVisibleProperty, "ShowLogin");
            loginForm.Spacing = 12;
            loginForm.Children.Add(StyledLabel("sign_in", "LargePrimary"));

            var loginHeader = new Grid();
            var loginRequestCodeHint = StyledLabel("would_you_like_to_request_a_code", "MediumPrimary");
            loginRequestCodeHint.SetBinding(VisualElement.IsVisibleProperty, new Binding("Reauthorize", converter: inverseBool));
            loginHeader.Children.Add(loginRequestCodeHint);
            var loginRequestCodeButton = FormSwitchButton("requestcode");
            loginRequestCodeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Reauthorize", converter: inverseBool));
            loginHeader.Children.Add(loginRequestCodeButton);
            loginForm.Children.Add(loginHeader);

            var loginPanel = new StackLayout { Padding = new Thickness(16), Spacing = 8 };
            loginPanel.SetDynamicResource(VisualElement.BackgroundColorProperty, "DarkBackgroundColor");
            loginPanel.Children.Add(StyledLabel("username", "FormText"));

            username = new CustomEntry { StyleId = "username" };
            StyleEntry(username);
            username.Placeholder = Translate("enter_your_username");
            loginPanel.Children.Add(username);

            loginPanel.Children.Add(StyledLabel("password", "FormText"));

            password = new CustomEntry { StyleId = "password", IsPassword = true };
            StyleEntry(password);
            password.Placeholder = Translate("enter_your_password");
            loginPanel.Children.Add(password);

            loginPanel.Children.Add(StyledLabel("environment", "FormText"));

            var environmentGrid = new Grid();
            var environmentTap = new TapGestureRecognizer();
            environmentTap.Tapped += Handle_EnvironmentTapped;
            environmentGrid.GestureRecognizers.Add(environmentTap);
            environment = new CustomEntry { StyleId = "environment" };
            StyleEntry(environment);
            environment.Placeholder = Translate("tap_to_set_your_environment");
            environmentGrid.Children.Add(environment);
            environmentGrid.Children.Add(new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            });
            loginPanel.Children.Add(environmentGrid);

            var customDomainLabel = StyledLabel("custom_domain", "FormText");
            customDomainLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCustomEnvironment", BindingMode.TwoWay));
            loginPanel.Children.Add(customDomainLabel);

            customEnvironment = new CustomEntry { StyleId = "customEnvironment" };
            customEnvironment.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCustomEnvironment", BindingMode.TwoWay));
            StyleEntry(customEnvironment);
            customEnvironment.Placeholder = Translate("enter_your_custom_domain");
            loginPanel.Children.Add(customEnvironment);

            var loginActions = new Grid();
            userLoginButton = WhiteButton("next", 100);
            userLoginButton.StyleId = "userLoginButton";
            loginActions.Children.Add(userLoginButton);
            userLoginLoading = LoadingIndicator(new Thickness(10, 10));
            userLoginLoading.StyleId = "userLoginLoading";
            userLoginLoading.IsVisible = true;
            loginActions.Children.Add(userLoginLoading);
            loginPanel.Children.Add(loginActions);
            loginForm.Children.Add(loginPanel);

            var loginFooter = new Grid();
            var verificationCodeHint = StyledLabel("have_a_verification_code", "MediumText");
            verificationCodeHint.SetBinding(VisualElement.IsVisibleProperty, new Binding("Reauthorize", converter: inverseBool));
            loginFooter.Children.Add(verificationCodeHint);
            var verificationCodeButton = FormSwitchButton("verifycode");
            verificationCodeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Reauthorize", converter: inverseBool));
            loginFooter.Children.Add(verificationCodeButton);
            loginForm.Children.Add(loginFooter);
            formsGrid.Children.Add(loginForm);

            scroll.Content = formsGrid;
            root.Children.Add(scroll);

            version = new Label
            {
                StyleId = "version",
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 20, 0, 70)
            };
            var devModeTap = new TapGestureRecognizer();
            devModeTap.SetBinding(TapGestureRecognizer.CommandProperty, "DevModeCommand");
            version.GestureRecognizers.Add(devModeTap);
            root.Children.Add(version);

            Content = root;
        }
    }
}
