/*
 * Shows a tabbed home screen whose navigation-bar title greets the signed-in user, and handles
 * logout and language switching. Logout asks for confirmation, then clears the stored user and
 * password and makes a login page the new root. The language handler asks in the current language,
 * then stores the choice and sets the UI culture and flow direction. It then replaces the root
 * with a fresh HomePage so its texts load in that culture. The constructor reads
 * InfoData.userData, so that must be set before a HomePage is built.
 */
using System;
using System.Globalization;
using System.Threading;
using DebtCollectionApp.Resources;
using DebtCollectionApp.Services;
using DebtCollectionApp.Utility;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DebtCollectionApp.Pages.TapPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : TabbedPage
    {
      public HomePage()
        {
            InitializeComponent();

            // The label becomes the navigation bar's title view in place of a plain title text.
            Label xOffsetLabel = new Label
            {
                Text = $"Welcome :" + InfoData.userData.UserName,
                HeightRequest = 44,
                WidthRequest = 300,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                 VerticalOptions = LayoutOptions.CenterAndExpand
            };
                
            
            NavigationPage.SetTitleView(this, xOffsetLabel);
        }

        private async void LogoutHandelr(object sender, EventArgs e)
        {
            // The call returns true only when "Ok" is chosen.
            bool ConfirmSignout = await DisplayAlert("Logout", "Are you sure you want to exit",
           "Ok", "Cancel");

            if (ConfirmSignout)
            {
                InfoData.userData = null;
                Settings.Password = string.Empty;
                // Replacing MainPage drops the whole navigation stack, so Back cannot return to
                // this page.
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
        }
        private async void LanguageHandler(object sender, EventArgs e)
        {
            string action="";
            // The sheet's labels follow the stored language, so each branch below accepts both the
            // English and the Arabic label.
            if (Settings.Language == "ar")
            {
                action = await DisplayActionSheet("اختار اللغة", "اغلاق", null, "العربية", "الانجليزية");
                
               
            }
            else
            {
                action = await DisplayActionSheet("Select Language", "Cancel", null, "Arabic", "English");

            }

            if (action == "Arabic"||action== "العربية")
            {
                
                    Settings.Language = "ar";
                    System.Threading.Thread.CurrentThread.CurrentUICulture =
                    new System.Globalization.CultureInfo(Settings.Language);
                    Device.SetFlowDirection(FlowDirection.RightToLeft);
                    DependencyService.Get<ILanguages>().SetUI_RTL();



            }
            else if (action == "English" || action == "الانجليزية")
            {
               
                Settings.Language = "en";
                    System.Threading.Thread.CurrentThread.CurrentUICulture =
                    new System.Globalization.CultureInfo(Settings.Language);
                    Device.SetFlowDirection(FlowDirection.LeftToRight);
                    DependencyService.Get<ILanguages>().SetUI_LTR();




            }

            // Cancel or dismissal matches neither branch, so the page is still rebuilt, in the
            // unchanged culture.
            AppResources.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            Application.Current.MainPage = new NavigationPage(new HomePage())
            {
                BarBackgroundColor = Color.FromHex("#448CA4"),
                BarTextColor = Color.Black


            };

        }
    }
}
