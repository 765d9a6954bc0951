/*
 * Loads the summary for the date in DateSummary by passing it to CollectionVM.SummaryLoadData,
 * each time the page appears and whenever ShowDataHandler is raised.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DebtCollectionApp.Pages.TapPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SummaryPage :ContentPage
    {
        public SummaryPage()
        {
            InitializeComponent();
              
        }

        void ShowDataHandler(object sender, EventArgs e)
        {
            var selectedDate = DateSummary.Date;
            CollectionVM.SummaryLoadData(DateSummary.Date);
        }

        protected override void OnAppearing()
        {
            // The base call runs first, so the page's standard appearing behaviour precedes the
            // reload.
            base.OnAppearing();
            var selectedDate = DateSummary.Date;
            CollectionVM.SummaryLoadData(DateSummary.Date);
        }
    }
}
