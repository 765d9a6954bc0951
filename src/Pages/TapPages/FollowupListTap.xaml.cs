/*
 * Sets up a transaction date picker that defaults to today and is limited to thirty years either
 * side, and opens a FollowupPage on the navigation stack when its handler fires.
 */
using DebtCollectionApp.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace DebtCollectionApp.Pages.TapPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FollowupListTap : ContentPage
    {
        public FollowupListTap()
        {
            // Must run first, because it creates txtDateTransaction from the XAML.
            InitializeComponent();
            txtDateTransaction.Date = DateTime.Now;
            txtDateTransaction.Format = "yyyy/MM/dd";
            txtDateTransaction.MinimumDate = DateTime.Now.AddYears(-30);
            txtDateTransaction.MaximumDate = DateTime.Now.AddYears(30);
        }

        private async void AddnewFollowup(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new FollowupPage());
        }
    }
}
