/*
 * Signs the user in automatically with stored credentials when the page appears and then swaps the
 * app's main page. With no stored email or password it goes straight to the login page; otherwise
 * it posts them to the login endpoint. A returned user with a nonzero id is kept in the shared
 * InfoData.userData, Bluetooth access is requested, and the menu opens inside a navigation page.
 * Any other response, or any exception, leads to the login page instead.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.Pages;
using DebtCollectionApp.Pages.Menu;
using DebtCollectionApp.Services;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Shiny;
using Shiny.BluetoothLE;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DebtCollectionApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashScreen : ContentPage
    {
        /// <summary>
        /// Resolved from Shiny's container by a field initializer, so it runs when the page object
        /// is built, before InitializeComponent.
        /// </summary>
        private IBleManager _centralManager = ShinyHost.Resolve<IBleManager>();
        public SplashScreen()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The indicator is not stopped here; it goes away when LoginSubmit replaces the main
            // page.
            LoadinIndicator.IsRunning = true;
            // LoginSubmit is async void, so OnAppearing returns at once, and each time the page
            // appears a new sign-in attempt starts.
            LoginSubmit();
        }
        /// <summary>
        /// method to check shiny permissions 
        /// </summary>
        async Task CheckBluPermissions()
        {
            //Request Bluetooth Permissions
            var result = await _centralManager.RequestAccess();
            // Only a Denied state shows the alert; other states return silently and the caller
            // still opens the menu.
            if (result == AccessState.Denied)
            {
                await Application.Current.MainPage.DisplayAlert("Permissions", "You need to have your bluetooth ON to use this app", "Ok");
                // Runs after the alert is dismissed; the menu still opens once this method
                // returns.
                AppInfo.ShowSettingsUI();
            }
        }
        /// <summary>
        /// method to take the user on the home page if he never leave the app
        /// </summary>
        private async void LoginSubmit()
        {
            try
            {
                // A missing email or a missing password skips the network call entirely.
                if (string.IsNullOrEmpty(Settings.Email) || string.IsNullOrEmpty(Settings.Password))
                {
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                }
                else
                {
                    ServicessClient servicess = new ServicessClient();
                        var result = await servicess.PostAsync<UserData>(AppContent.Post_Login,
                            new
                            {
                                email = Settings.Email,
                                password = Settings.Password
                            });


                        // A null result or a UserId of 0 counts as a failed sign-in.
                        if (result != null && result.UserId !=0)
                        {
                            // Stored before navigation so the menu's pages can read the signed-in
                            // user.
                            InfoData.userData = result;
                            // Awaited so the permission prompt finishes before the menu replaces
                            // this page.
                            await CheckBluPermissions();
                            Application.Current.MainPage = new NavigationPage(new MenuPage())
                            {
                                BarBackgroundColor = (Color)Application.Current.Resources["PrimeryColor"],
                                BarTextColor = Color.White
                            };
                        }
                        else
                        {
                            Application.Current.MainPage =
                                new NavigationPage(new LoginPage())
                                {
                                    BarBackgroundColor = (Color)Application.Current.Resources["BarTextColor"],
                                    BarTextColor = Color.White
                                };
                        }
                }
            }
            catch (Exception)
            {
                // Network or deserialization errors also land here; the stored credentials are
                // left in place.
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
        }
    }
}
