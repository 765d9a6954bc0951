/*
 * Lets the user pick a customer account and then gates the home menu on being near that customer.
 * Choosing a customer in the filter popup stores it in the shared static InfoData and starts a GPS
 * check against the customer's saved coordinates. That check sets InfoData.StatusPage to Order or
 * None, and MainVM.ChangeStatus is called after each change so the view model picks up the new
 * state. Menu items open their pages only while StatusPage is not None.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.Resources;
using DebtCollectionApp.Services;
using DebtCollectionApp.Utility;
using DebtCollectionApp.View;
using DebtCollectionApp.ViewModel;
using Rg.Plugins.Popup.Extensions;
using Shiny;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DebtCollectionApp.Pages
{
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Replaced on every distance check, so it only refers to the most recent location request.
        /// </summary>
        CancellationTokenSource cts;
        /// <summary>
        /// Guards the customer filter button so a second tap cannot open another popup while one is
        /// being set up.
        /// </summary>
        bool IsBusy { get; set; }

        public MainPage()
        {
            InitializeComponent();
            titleView.Text = InfoData.userData.UserName;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Refreshes the view model from the current shared status each time the page returns
            // to view.
            MainVM.ChangeStatus();
        }
        async void HomeCollectionHandler(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var homeItem = e.CurrentSelection.FirstOrDefault() as Models.MasterMenuitemsModel;

                if (homeItem != null)
                {
                    // An item opens its page only when it is enabled and a customer position check
                    // has passed. For example, with Status true but StatusPage None, the "select
                    // client" alert shows instead.
                    if (homeItem.Status && InfoData.StatusPage != StatusPage.None)

                        await Application.Current.MainPage.Navigation.PushAsync((Page)Activator.CreateInstance(homeItem.TargetType));

                    else
                        await Application.Current.MainPage.DisplayAlert("Client Name", "Please Select client name", "Ok");
                }
                ((CollectionView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                ((CollectionView)sender).SelectedItem = null;
            }
        }

        async void OnClickFilterCustomer(System.Object sender, System.EventArgs e)
        {
            PopupWithFilter Popup;
            if (!IsBusy)
            {
                IsBusy = true;
                var Items = MainVM.ArpAccountList.ToList();
                Popup = new PopupWithFilter("Pick Customer", Items);
                // Fires when the popup reports a choice. A null selection resets the entry text
                // and status, which locks the menu again.
                Popup.PopUpVM.ItemSelected += async () =>
                {
                    if (Popup.PopUpVM.SelectedItems != null)
                    {
                        CustomerFilterEntry.Text = Popup.PopUpVM.SelectedItems.Title;
                        InfoData.ClientAccountSelected = new ArpAccountData
                        {
                            id = Popup.PopUpVM.SelectedItems.Id,
                            text = Popup.PopUpVM.SelectedItems.Title,
                            Taxable = Popup.PopUpVM.SelectedItems.Tax,
                            GPSLocation = Popup.PopUpVM.SelectedItems.GPSLocation
                        };
                        await CheckDistanceAsync();
                    }
                    else
                    {
                        this.CustomerFilterEntry.Text = AppResources.CustomerFilter;
                        InfoData.StatusPage = StatusPage.None;
                        MainVM.ChangeStatus();
                    }

                };
                // The popup list is a snapshot copy of MainVM.ArpAccountList, taken when the
                // button is tapped.
                await Navigation.PushPopupAsync(Popup, true);
                IsBusy = false;
            }

        }

        /// <summary>
        /// Compares a fresh high-accuracy fix, which waits up to 60 seconds, with the selected
        /// customer's stored position.
        /// </summary>
        private async Task CheckDistanceAsync()
        {
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(60));

                cts = new CancellationTokenSource();
                var location = await Geolocation.GetLocationAsync(request, cts.Token);
                if (location != null)
                {
                    if (InfoData.ClientAccountSelected.GPSLocation != null)
                    {
                        // The stored position is a "latitude,longitude" text. It is parsed with
                        // the invariant culture, so "12.5,45.2" needs a dot as the decimal
                        // separator.
                        var locationList = InfoData.ClientAccountSelected.GPSLocation.Split(',').ToList();
                        if (locationList != null && locationList.Count > 0)
                        {
                            var ClientAccount = new Location(double.Parse(locationList[0], CultureInfo.InvariantCulture), double.Parse(locationList[1], CultureInfo.InvariantCulture));

                            double distance = Location.CalculateDistance(location, ClientAccount, DistanceUnits.Kilometers);

                            // The distance comes back in kilometres and is converted to metres.
                            // For example, 0.03 km is 30 m, which is below 50 and gives Order.
                            // Exactly 0.05 km is 50 m, which is not below 50 and gives None.
                            if ((distance * 1000) < 50)
                            {
                                InfoData.StatusPage = StatusPage.Order;
                                MainVM.ChangeStatus();
                            }
                            else
                            {
                                InfoData.StatusPage = StatusPage.None;
                                MainVM.ChangeStatus();
                                await Application.Current.MainPage.DisplayAlert("Location Alert", "Sorry !!,..You are not in Range of 50m ", "Ok");
                            }

                        }
                    }
                    else
                    {
                        // A customer with no stored position passes the check without any distance
                        // test.
                        InfoData.StatusPage = StatusPage.Order;
                        MainVM.ChangeStatus();
                    }
                }
                else
                {
                    // Reached when no location fix was returned, for example when the device gives
                    // no position.
                    await Application.Current.MainPage.DisplayAlert("Location Alert", "GPS Location Premission Required", "Ok");
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
            }
            catch (FeatureNotEnabledException fneEx)
            {
            }
            catch (PermissionException pEx)
            {
            }
            catch (Exception ex)
            {
            }
        }
    }
}
