/*
 * Applies the saved language at startup: an empty code becomes "en", "ar" selects right-to-left
 * layout and any other code left-to-right, then the app opens on a splash page.
 */
using DebtCollectionApp.Resources;
using DebtCollectionApp.Services;
using DebtCollectionApp.Utility;
using Xamarin.Forms;






using System.Threading;
using System.Globalization;

namespace DebtCollectionApp
{
    public partial class App : Application
    {

        public App()
        {
            InitializeComponent();

            // Runs after InitializeComponent so resources defined in XAML exist before the main
            // page is assigned.
            LaodLanguage();
        }
        protected override void OnStart()
        {
        }
        protected override void OnSleep()
        {
        }
        protected override void OnResume()
        {
        }
        public void LaodLanguage()
        {
            if (string.IsNullOrEmpty(Settings.Language))
            {
             
                Settings.Language = "en";

            }

            if (Settings.Language == "ar")
            {
              

                Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Language);
                Device.SetFlowDirection(FlowDirection.RightToLeft);
                DependencyService.Get<ILanguages>().SetUI_RTL();
            }
            else
            {
              
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Language);
                Device.SetFlowDirection(FlowDirection.LeftToRight);
                DependencyService.Get<ILanguages>().SetUI_LTR();

            }

            // Set before the splash page is built, so resource strings it reads use the chosen
            // culture.
            AppResources.Culture = Thread.CurrentThread.CurrentUICulture;
            // Replaces any existing page, so calling this again rebuilds navigation from the
            // splash page.
            Current.MainPage = new NavigationPage(new SplashScreen());





        }
    }
}
