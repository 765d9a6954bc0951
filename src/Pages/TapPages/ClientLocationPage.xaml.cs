/*
 * Lets the user pick a client account from a filterable popup and then post the device's current
 * GPS position as a followup record for that account. The chosen account lives in the static
 * InfoData.ClientAccountSelected, which the send button checks before asking for confirmation.
 * GetCurrentLocation builds the request as a query string carrying the coordinates and the user
 * id, posts it through ServicessClient and reports the outcome with alerts. At the end of that
 * method the selection and entry text are reset, so each send needs a fresh pick.
 */
namespace DebtCollectionApp.Pages.TapPages {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using DebtCollectionApp.Models;
    using DebtCollectionApp.Resources;
    using DebtCollectionApp.Services;
    using DebtCollectionApp.View;
    using DebtCollectionApp.ViewModel;
    using Rg.Plugins.Popup.Extensions;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ClientLocationPage : global::Xamarin.Forms.ContentPage {
        
        private Xamarin.Essentials.Location oldLocation;
        
        private ServicessClient services;
        
        /// <summary>
        /// Holds the cancellation source created for the most recent location request; its token is
        /// passed to GetLocationAsync.
        /// </summary>
        private CancellationTokenSource cts;
        
        /// <summary>
        /// Created once in the constructor; its ArpAccountList supplies the accounts shown in the
        /// picker popup.
        /// </summary>
        private MainViewModel MainVM;
        
        public ClientLocationPage() {
            InitializeComponent();
            MainVM = new MainViewModel();
        }
        
        /// <summary>
        /// No request is made unless an account has been picked and the user confirms the dialog.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e) {
            if (InfoData.ClientAccountSelected != null) {
                if (await DisplayAlert("Send Location", "Are you sure you want send the location?", "Yes", "No")) {
                    await GetCurrentLocation();
                }
            }
            else {
                await Application.Current.MainPage.DisplayAlert("Client Name", "Please Select client name", "Ok");
            }
        }
        
        private async Task GetCurrentLocation() {
            // The spinner stays visible for the whole send, including a GPS wait of up to 60
            // seconds.
            loading.IsRunning = true;
            loading.IsVisible = true;
            try {
                // A new client is created for every send rather than reused.
                services = new ServicessClient();
                var request = new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(60));
                cts = new CancellationTokenSource();
                var location = await Geolocation.GetLocationAsync(request, cts.Token);
                // A null location is reported with the same alert as a permission problem.
                if (location != null) {
                    // Values are written with the invariant culture, and the three timestamps come
                    // from separate DateTime.Now calls, so they can differ by a second.
                    string query = "?model.Id=0&model.GroupId=1&model.BranchId=1&model.OfficeId=1&model.ArpAccountId=" + InfoData.ClientAccountSelected.id.ToString()
                        + "&model.FollowupDate=" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                        + "&model.FollowupType=509708&model.ReminderDate=" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                        + "&model.Notes=" + location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(CultureInfo.InvariantCulture)
                        + "&model.CreatedBy=" + InfoData.userData.UserId.ToString()
                        + "&model.CreationDate=" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    // The back office reads coordinates from Notes as "lat,lon" with a dot decimal
                    // separator, e.g. "12.5,45.3".
                    ReseltFromCollection result = await services.PostFileAsyncWithFile<ReseltFromCollection>(AppContent.Post_CreateFollowup + query, null, null);
                    // A null result means no usable response came back, which gets the generic
                    // save error.
                    if (result != null) {
                        if (result.status) {
                            await Application.Current.MainPage.DisplayAlert("Successfully", "Saved Successfully ", "Ok");
                            // On success the current page is popped, though the reset steps below
                            // still run afterwards.
                            await Application.Current.MainPage.Navigation.PopAsync();
                        }
                        else {
                            await Application.Current.MainPage.DisplayAlert("Erorr", "Saved Erorr " + result.ErorrMessage, "Ok");
                        }
                    }
                    else
                        await Application.Current.MainPage.DisplayAlert("Erorr", "Saved Erorr ", "Ok");
                }
                else
                    await Application.Current.MainPage.DisplayAlert("Location Alert", "GPS Location Premission Required", "Ok");
            }
            catch (FeatureNotSupportedException) {
                // All three location exceptions show the same permission alert.
                await Application.Current.MainPage.DisplayAlert("Location Alert", "GPS Location Premission Required", "Ok");
            }
            catch (FeatureNotEnabledException) {
                await Application.Current.MainPage.DisplayAlert("Location Alert", "GPS Location Premission Required", "Ok");
            }
            catch (PermissionException) {
                await Application.Current.MainPage.DisplayAlert("Location Alert", "GPS Location Premission Required", "Ok");
            }
            catch (Exception) {
                // Any other failure, including one thrown while posting, ends up here as a generic
                // save error.
                await Application.Current.MainPage.DisplayAlert("Erorr", "Saved Erorr ", "Ok");
            }
            // These steps run after success, a failed save and every caught exception, so the
            // spinner is always hidden and the stale selection cleared.
            CustomerFilterEntry.Text = "Select Client Name";
            InfoData.ClientAccountSelected = null;
            loading.IsRunning = false;
            loading.IsVisible = false;
        }
        
        private async void OnClickFilterCustomer(object sender, EventArgs e) {
            // Stops a second popup from being opened while one is still being pushed.
            if (IsBusy) {
                return;
            }
            IsBusy = true;
            // Copies the view model's accounts into a list for the popup.
            List<ArpAccountData> accounts = MainVM.ArpAccountList.ToList();
            var Popup = new PopupWithFilter("Pick Customer", accounts);
            // Runs on each selection: a non-null item is copied into a new ArpAccountData stored
            // in InfoData, while a null item only restores the placeholder text.
            Popup.PopUpVM.ItemSelected += () => {
                if (Popup.PopUpVM.SelectedItems != null) {
                    CustomerFilterEntry.Text = Popup.PopUpVM.SelectedItems.Title;
                    InfoData.ClientAccountSelected = new ArpAccountData {
                        id = Popup.PopUpVM.SelectedItems.Id,
                        text = Popup.PopUpVM.SelectedItems.Title,
                        Taxable = Popup.PopUpVM.SelectedItems.Tax
                    };
                    return;
                }
                CustomerFilterEntry.Text = AppResources.CustomerFilter;
            };
            await Navigation.PushPopupAsync(Popup, true);
            // IsBusy is cleared once PushPopupAsync returns, letting the filter be opened again.
            IsBusy = false;
        }
    }
}
