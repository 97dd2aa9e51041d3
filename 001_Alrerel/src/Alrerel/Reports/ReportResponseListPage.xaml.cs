/*
 * Hosts the response list for one report response and forwards each recipient tap to the view
 * model's RecipientInfoCommand. When the page disappears, it removes the " (n)" count suffix that
 * ReportDetailViewModel appended to the shared response text.
 */
using System;

using Xamarin.Forms;
using Alrerel.UI.Pages;
using Alrerel.ViewModels;

namespace Alrerel.Reports
{
    public partial class ReportResponseListPage : BasePage<ReportResponseListViewModel>
    {
        public ReportResponseListPage()
        {
            InitializeComponent();
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.ReportResponse.Text = ViewModel.ReportResponse.Text.Replace(" (" + ViewModel.ReportResponse.ResponseCount + ")", "");


        }


        public void RecipientInfoTapped(object sender, EventArgs e)
        {
            var id = (string)((TappedEventArgs)e).Parameter;
            // Execute returns an observable that only runs the command once subscribed. The id is
            // read from the tap gesture's parameter.
            ViewModel?.RecipientInfoCommand?.Execute(id).Subscribe();
        }
    }
}
