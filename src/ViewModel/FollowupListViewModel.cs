/*
 * Loads the signed-in user's follow-up records for one date from the server and exposes them as a
 * bindable collection. The constructor starts LoadData once, and refreshCommand runs Reload, which
 * empties RequestData and loads again. Both paths read the user id and language from the shared
 * Services settings, so the user must already be signed in.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DebtCollectionApp.Models;
using DebtCollectionApp.Services;
using Xamarin.Forms;

namespace DebtCollectionApp.ViewModel
{
    public class FollowupListViewModel : BaseViewModel
    {

        ObservableCollection<OnlineFollowupModel> _RequestData;
        private DateTime _FollowupDate;
        public ObservableCollection <OnlineFollowupModel> RequestData
        {
            get => _RequestData;
            set => SetProperty(ref _RequestData, value);
        }

        public DateTime FollowupDate
        {
            get => _FollowupDate;
            set => SetProperty(ref _FollowupDate, value);
        }

        public ICommand refreshCommand { get; protected set; }

        public FollowupListViewModel()
        {
            refreshCommand = new Command(Reload);
            RequestData = new ObservableCollection<OnlineFollowupModel>();
            LoadData();
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it. RequestData is replaced only when the
        /// server returns a list, and a null reply leaves the current empty collection in place.
        /// </summary>
        async void LoadData()
        {
            IsLoading = true;
            if (IsConnected)
            {
                // Server language id: "ar" maps to 2, and any other setting maps to 1.
                var Language = Services.Settings.Language == "ar" ? 2 : 1;
                var userId = Services.InfoData.userData.UserId;
                // A DateTime still at its default value means no date was chosen, so the first
                // load uses today. A date set by the view is kept on later reloads.
                FollowupDate =(FollowupDate ==new DateTime() ? DateTime.Now: FollowupDate);
                Services.ServicessClient servicessClient = new Services.ServicessClient();
                // The date is formatted with the invariant culture as yyyy/MM/dd, so the device's
                // culture cannot change the digits or separators sent in the query.
                var result = await servicessClient.GetAsync<System.Collections.Generic.List<OnlineFollowupModel>>(Services.AppContent.Get_FollowupList + "userId=" + userId.ToString()+ "&date=" + FollowupDate.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture)+ "&langId=" + Language.ToString());
                if (result != null)
                {
                    RequestData = new ObservableCollection<OnlineFollowupModel>(result);
                    IsLoading = false;
                }
                else
                {
                    IsLoading = false;
                }

            }
            else
            {
                IsLoading = false;
                await Application.Current.MainPage.DisplayAlert("", "No internet connection", "Ok");
            }
            IsLoading = false;

        }

        public void Reload()
        {
            // Clearing first makes the list show empty while the request runs, and it stays empty
            // if the server returns nothing.
            RequestData = new ObservableCollection<OnlineFollowupModel>();
            LoadData();
        }
    }
}
