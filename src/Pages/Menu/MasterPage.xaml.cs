/*
 * Menu page whose sign-out handler asks for confirmation, then clears the cached user data and
 * saved password and makes a fresh login page the app's root.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.Pages.TapPages;
using DebtCollectionApp.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DebtCollectionApp.Utility;

namespace DebtCollectionApp.Pages.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : ContentPage
    {
        public MasterPage()
        {
            InitializeComponent();
        }
        
        
        async void SignOut_Handler(System.Object sender, System.EventArgs e)
        {
            // DisplayAlert returns true only for "Ok"; Cancel leaves the session untouched.
            bool answer = await DisplayAlert("Logout", "Are you sure you want to exit", "Ok", "Cancel");
            
            if(answer)
            {
                InfoData.userData = null;
                Settings.Password = string.Empty;
                // Replacing MainPage drops the current page stack, so Back cannot return to the
                // menu.
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
        }
    }
}
