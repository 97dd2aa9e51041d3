/*
 * Shows a modal popup page for errors, messages and confirmations, with optional ways to contact
 * support. The constructor fills in defaults for a blank title, message and button text, and
 * decides which panels are visible from the exception and the showSupport, canCancel and
 * showQuestionaire flags. The static IsShowing flag is set when the page appears and cleared on
 * the button, back, background and disappearing paths. Choosing issue, feedback or question in the
 * questionnaire sets the subject that the support email uses later.
 */
using Plugin.DeviceInfo;
using Plugin.Messaging;
using Plugin.Permissions;
using Rg.Plugins.Popup.Animations;
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Enums;
using Alrerel.Resources;

namespace Alrerel.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopupControl : Rg.Plugins.Popup.Pages.PopupPage
	{
		/// <summary>
		/// Static, so it is shared by every PopupControl instance rather than tracking one page.
		/// </summary>
		public static Boolean IsShowing = false;
		/// <summary>
		/// Counts taps on the error-code label and goes back to zero after each toggle.
		/// </summary>
		int tapCount;
		/// <summary>
		/// Order matters here: a null exception clears showSupport, a blank message can turn it
		/// back on, and showQuestionaire overrides both. With no arguments, the title becomes
		/// Strings.error, the message becomes an_error_has_occured and the support controls show.
		/// </summary>
		public PopupControl(string message = "", string title = "", string okText = "", Exception exception = null, Boolean showSupport = false, Boolean canCancel = false, Boolean showQuestionaire = false, Boolean isTitleOptional = false)
		{
			InitializeComponent();
			// When isTitleOptional is true the label is hidden and a blank title is left blank
			// instead of defaulting.
			popupTitle.IsVisible = !isTitleOptional;
			if (string.IsNullOrWhiteSpace(title) && !isTitleOptional)
			{
				title = Strings.error;
			}
			if (exception == null)
				showSupport = false;
			// These two support titles may have an empty message, so they neither get the generic
			// error text nor force support on.
			if (string.IsNullOrWhiteSpace(message) && title != Strings.contact_support && title != Strings.how_can_we_help)
			{
				message = Strings.an_error_has_occured;
				showSupport = true;
			}
			if (string.IsNullOrWhiteSpace(okText))
			{
				okText = Strings.ok;
			}

			// The questionnaire hides the support controls until Issue, Feedback or Question
			// reveals them.
			if(showQuestionaire)
			{
				showSupport = false;
				SupportQuestionaire.IsVisible = true;
			}

			popupAdditionalDetails.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() => AdditionalDetailsClicked())
			});
			this.popupTitle.Text = title;
			this.popupMessage.Text = message;
			this.btnOk.Text = okText;
			// Both buttons share okText; canCancel swaps btnClose for the hasCancel group, which
			// holds btnCancel.
			this.btnClose.Text = okText;
			this.btnCancel.Text = Strings.cancel;
			if (showSupport) SupportControls.IsVisible = true;
			if (canCancel)
			{
				hasCancel.IsVisible = true;
				btnClose.IsVisible = false;
			}
			if (exception != null)
			{
				// Falls back to the innermost exception's message when the outer one is blank. The
				// text stays hidden until the five-tap toggle.
				popupHiddenMessage.Text = string.IsNullOrWhiteSpace(exception.Message) ? exception.GetBaseException().Message : exception.Message;
				popupAdditionalDetails.IsVisible = true;
				// HResult is an int, so it is shown as a signed decimal number.
				popupAdditionalDetails.Text = "(error: " + exception.HResult + ")";
			}
		}

		/// <summary>
		/// <para>
		/// Event handler for when ok is clicked.
		/// </para>
		/// </summary>
		public Action OnOkClicked { get; set; }

		protected override void OnDisappearing()
		{
			IsShowing = false;
			   
			base.OnDisappearing();
		}

		protected override void OnAppearing()
		{
			IsShowing = true;
			base.OnAppearing();
		}

		/// <summary>
		/// Every fifth tap swaps between the support controls and the raw exception message. The
		/// counter resets, so each later swap needs five more taps.
		/// </summary>
		private void AdditionalDetailsClicked()
		{
			IsShowing = false;
			tapCount++;
			if (tapCount >= 5)
			{
				if (SupportControls.IsVisible)
				{
					SupportControls.IsVisible = false;
					popupHiddenMessage.IsVisible = true;
					tapCount = 0;
				}
				else
				{
					SupportControls.IsVisible = true;
					popupHiddenMessage.IsVisible = false;
					tapCount = 0;
				}
			}
		}

		private void Ok_Clicked(object sender, EventArgs e)
		{
			IsShowing = false;
			PopupNavigation.Instance.PopAsync();
			// Runs after the pop has been started. It is skipped when no callback was assigned.
			OnOkClicked?.Invoke();
		}

		/// <summary>
		/// Closes without calling OnOkClicked.
		/// </summary>
		private void Cancel_Clicked(object sender, EventArgs e)
		{
			IsShowing = false;
			PopupNavigation.Instance.PopAsync();
		}

		private void Issue_Clicked(object sender, EventArgs e)
		{
			supportType = "I have an Issue";
			SupportQuestionaire.IsVisible = false;
			SupportControls.IsVisible = true;
		}
		private void Feedback_Clicked(object sender, EventArgs e)
		{
			supportType = "I have Feedback";
			SupportQuestionaire.IsVisible = false;
			SupportControls.IsVisible = true;
		}
		private void Question_Clicked(object sender, EventArgs e)
		{
			supportType = Strings.support_have_question;
			SupportQuestionaire.IsVisible = false;
			SupportControls.IsVisible = true;
		}

		/// <summary>
		/// Used as the email subject suffix when no questionnaire choice was made.
		/// </summary>
		private string supportType = "Feedback";
		private void Support_Email_Clicked(object sender, EventArgs e)
		{
			// Check if you can send emails.
			var email = CrossMessaging.Current.EmailMessenger;
			// Does nothing when the device cannot send email.
			if (email.CanSendEmail)
			{
				// A placeholder for the user's text comes first, above a dashed line. Below it go
				// the app version and build, the OS, the device, the idiom, a simulator marker
				// (only when not on a real device) and the local time.
				var bodyString = Environment.NewLine + Environment.NewLine + Strings.your_message_here + Environment.NewLine +
								"-----------------------------------" + Environment.NewLine;
				var appVersion = "App Version: " + CrossDeviceInfo.Current.AppVersion + " (" + CrossDeviceInfo.Current.AppBuild + ")" + Environment.NewLine;
				var os = "OS: " + CrossDeviceInfo.Current.Platform.ToString() + " (" + CrossDeviceInfo.Current.VersionNumber?.ToString() + ")" + Environment.NewLine;
				var device = "Device: " + CrossDeviceInfo.Current.Manufacturer + " " + CrossDeviceInfo.Current.Model + " (" + CrossDeviceInfo.Current.DeviceName + ")" + Environment.NewLine;
				var type = "Device Type: " + CrossDeviceInfo.Current.Idiom.ToString() + Environment.NewLine;
				var sim = CrossDeviceInfo.Current.IsDevice ? "" : Strings.simulator + Environment.NewLine;
				var date = DateTime.Now.ToString();
				var body = bodyString + appVersion + os + device + type + sim + date;

				// The subject is the app name followed by the chosen supportType.
				email.SendEmail("support@helpdesk.example", Strings.app_name + ": " + supportType, body);
			}
		}

		private void Support_Phone_US_Clicked(object sender, EventArgs e)
		{
			// Opens the dialer through a tel: URI. The launch is not awaited.
			Launcher.OpenAsync(new Uri(string.Format("tel:{0}", "+15555550100")));
		}
		private void Support_Phone_UK_Clicked(object sender, EventArgs e)
		{
			Launcher.OpenAsync(new Uri(string.Format("tel:{0}", "+445555550100")));
		}
		private void Support_Phone_Other_Clicked(object sender, EventArgs e)
		{
			Launcher.OpenAsync(new Uri(string.Format("tel:{0}", "+15555550101")));
		}

		// Invoked right after the popup page is appeared

		protected override void OnAppearingAnimationBegin()
		{
			base.OnAppearingAnimationBegin();
		}

		protected override void OnAppearingAnimationEnd()
		{
			base.OnAppearingAnimationEnd();
		}

		// Invoked right before the popup page is disappeared

		protected override void OnDisappearingAnimationBegin()
		{
			// IsShowing is also cleared at both ends of the disappearing animation, not only in
			// OnDisappearing.
			IsShowing = false;
			base.OnDisappearingAnimationBegin();
		}

		protected override void OnDisappearingAnimationEnd()
		{
			base.OnDisappearingAnimationEnd();
			IsShowing = false;
		}

		// Invoked right after the popup page is appeared

		protected override Task OnAppearingAnimationBeginAsync()
		{
			return base.OnAppearingAnimationBeginAsync();
		}

		protected override Task OnAppearingAnimationEndAsync()
		{
			return base.OnAppearingAnimationEndAsync();
		}

		// Invoked right before the popup page is disappeared

		protected override Task OnDisappearingAnimationBeginAsync()
		{
			IsShowing = false;

			return base.OnDisappearingAnimationBeginAsync();
		}

		protected override Task OnDisappearingAnimationEndAsync()
		{
			IsShowing = false;

			return base.OnDisappearingAnimationEndAsync();
		}

		protected override bool OnBackButtonPressed()
		{
			// Clears the flag, then lets the base class decide whether the back press is handled.
			IsShowing = false;
			return base.OnBackButtonPressed();
		}

		protected override bool OnBackgroundClicked()
		{
			IsShowing = false;
			// Returns false directly instead of calling the base implementation.
			return false;
		}
	}
}
