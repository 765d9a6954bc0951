/*
 * Handles sign-in: the view binds Email, Password and the remember option, and LoginCommand posts
 * the credentials to the server. Each credential setter re-runs CanSendCode, so the command is
 * enabled only while both fields hold text. A reply with a non-zero UserId becomes the shared
 * signed-in user, optionally saves the credentials to Settings, and replaces the app's main page
 * with the menu inside a navigation page.
 */
using System.Windows.Input;
using DebtCollectionApp.Pages;
using DebtCollectionApp.Pages.Menu;
using DebtCollectionApp.Services;
using Xamarin.Forms;

namespace DebtCollectionApp.ViewModel
{
    internal class LoginViewModel : BaseViewModel
    {
        private bool _CheckRemember;
        private string _Email;
        public bool CheckRemember { get => _CheckRemember; set => SetProperty(ref _CheckRemember, value); }

        public string Email 
        {
            get => _Email;
            set 
            {
                SetProperty(ref _Email, value);
                CanSendCode();
            }
        }
      

         string _Password;
        public string Password
        {
            get => _Password;
            set 
            {
                SetProperty(ref _Password, value);
                CanSendCode();
            }
        }

  
        /// <summary>
        /// Backs LoginCommand's can-execute. A change only reaches the button after
        /// ChangeCanExecute is raised, which both CanSendCode and OnCommandSubmit do.
        /// </summary>
        private bool CanClick { get; set; }
        public ICommand LoginCommand { get; protected set; }

        public LoginViewModel()
        {
            LoginCommand = new Command(OnCommandSubmit, () => CanClick);
        }

        /// <summary>
        /// Disables the command before the request so repeated taps cannot start a second login.
        /// CanSendCode re-enables it at the end from the current field values, whatever the
        /// outcome.
        /// </summary>
        async void OnCommandSubmit()
        {
            IsLoading = true;
            CanClick = false;
            ((Command)LoginCommand).ChangeCanExecute();
            if (string.IsNullOrEmpty(Email))
            {
                await Application.Current.MainPage.DisplayAlert("", "your email corect", "Ok");
            }
            else if (string.IsNullOrEmpty(Password))
            {
                await App.Current.MainPage.DisplayAlert("", "your password not corect", "Ok");
            }
            else if (!string.IsNullOrEmpty(Email))
            {
                if (!string.IsNullOrEmpty(Password))
                {
                    ServicessClient servicessClient = new ServicessClient();
                    var user = await servicessClient.PostAsync<Models.UserData>(AppContent.Post_Login, new { Email, Password });
                    if (user != null)
                    {
                        // A reply with UserId 0 is treated as rejected credentials, the same as no
                        // reply at all.
                        if (user.UserId != 0)
                        {
                            InfoData.userData = user;
                            // Credentials are stored only when the remember option is checked. An
                            // unchecked login leaves any earlier saved values unchanged.
                            if (CheckRemember)
                            {
                                Settings.Email = Email;
                                Settings.Password = Password;
                            }
                        
                            // Replacing MainPage rather than pushing means Back cannot return to
                            // the login screen. The bar color comes from the PrimeryColor
                            // application resource.
                            Application.Current.MainPage = new NavigationPage(new MenuPage()) { BarBackgroundColor = (Color)Application.Current.Resources["PrimeryColor"], BarTextColor = Color.White };
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("", "your email or password not corect", "Ok");

                        }

                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("", "your email or password not corect", "Ok");
                    }
                }
            }

          

            IsLoading = false;
            CanSendCode();
        }

        private void CanSendCode()
        {
            if (!string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(Password))
            {
                CanClick = true;
            }
            else
            {
                CanClick = false;
            }

            ((Command)LoginCommand).ChangeCanExecute();
        }
    }
}
