/*
 * Backs the follow-up and complaint form for the client account chosen elsewhere in the app. The
 * constructor preselects a fixed follow-up type, takes the account from
 * InfoData.ClientAccountSelected and starts two fire-and-forget loads, one for the account list
 * and one for the follow-up types. SaveCommand runs OnCommandSubmit, which checks the required
 * fields and the connection, then sends the form as query parameters with an optional file. On
 * success it returns the user to CollectionPage.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.Pages.TapPages;
using DebtCollectionApp.Services;
using DebtCollectionApp.Utility;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;

namespace DebtCollectionApp.ViewModel
{
    public class FollowupComplainViewModel : BaseViewModel
    {
        /// <summary>
        /// Set from outside before submit; when it is null, an empty byte array and an empty path
        /// are uploaded instead.
        /// </summary>
        public FileData file;
        public string filePath;

        public FollowupComplainViewModel()
        {

            FollowupType =new lookupData() { id=509706,
            text="Feedback / Complain",
            };
            ArpAccountId = InfoData.ClientAccountSelected.id;
            SaveCommand = new Command(OnCommandSubmit, obj => {
                return CanSave;
                });
            ArpAccountList = new ObservableCollection<ArpAccountData>();
            ArpAccountLoadData();
            FollowupList = new ObservableCollection<lookupData>();
            GetFollowupData();
            IsLoading = false;
        }
       
        private ObservableCollection<lookupData> _FollowupList;

        public ObservableCollection<lookupData> FollowupList
        {
            get { return _FollowupList; }
            set { SetProperty(ref _FollowupList, value); }
        }

        private DateTime _FollowupDate;

        public DateTime FollowupDate
        {
            get { return _FollowupDate; }
            set { SetProperty(ref _FollowupDate, value); }
        }


        private DateTime _ReminderDate;

        public DateTime ReminderDate
        {
            get { return _ReminderDate; }
            set { SetProperty(ref _ReminderDate, value); }
        }
        private int _ArpAccountId;

        public int ArpAccountId
        {
            get { return _ArpAccountId; }
            set { SetProperty(ref _ArpAccountId, value); }
        }
        private lookupData _FollowupType;

        public lookupData FollowupType
        {
            get { return _FollowupType; }
            set { SetProperty(ref _FollowupType, value); }
        }


        private string _Attachment;

        public string Attachment
        {
            get { return _Attachment; }
            set { SetProperty(ref _Attachment, value); }
        }

        public ImageUpLoad imageUpLoad { get; set; }=new ImageUpLoad();

        private string _Notes;

        public string Notes
        {
            get { return _Notes; }
            set { SetProperty(ref _Notes, value); }
        }


        private bool _ListVisebel;

        public bool ListVisebel
        {
            get { return _ListVisebel; }
            set { SetProperty(ref _ListVisebel, value); }
        }

        /// <summary>
        /// Read by SaveCommand's can-execute check. Because it is a plain field, changing it raises
        /// no CanExecuteChanged, so bound controls see a new value only when the command is queried
        /// again.
        /// </summary>
        public bool CanSave = true;
        public ICommand SaveCommand { get; protected set; }


        private ObservableCollection<ArpAccountData> _ArpAccountList;

        public ObservableCollection<ArpAccountData> ArpAccountList
        {
            get { return _ArpAccountList; }
            set { SetProperty(ref _ArpAccountList, value); }
        }


        /// <summary>
        /// Loads the follow-up type choices, in Arabic when Settings.Language is "ar", and replaces
        /// FollowupList; a null response keeps the current list.
        /// </summary>
        public async void GetFollowupData()
        {
            IsLoading = true;
            var s = new ServicessClient();
            var languageId = Settings.Language == "ar" ? 2 : 1;

            var userId = InfoData.userData.UserId;
            var result = await s.GetAsync<DDLResultLookup>($"{AppContent.Get_FollowupData}ConnectedBy={509700}&langId={languageId}");
            if (result != null)
            {
                FollowupList = new ObservableCollection<lookupData>(result.data);
            }
            IsLoading = false;
        }

        /// <summary>
        /// Appends the requested page to ArpAccountList instead of replacing it, so successive
        /// pages accumulate. ArpAccountTermLoadData replaces the list instead.
        /// </summary>
        public async void ArpAccountLoadData(int page = 0)
        {
            IsLoading = true;
            var s = new ServicessClient();

            var result = await s.GetAsync<ArpAccountModle>($"{AppContent.Get_FillArpAccount}term= &page={page}&userId={InfoData.userData.UserId}&groupId={InfoData.userData.Privilage.GroupId}&branchId={InfoData.userData.Privilage.BranchId}&officeId={InfoData.userData.Privilage.OfficeId}");
            if (result != null)
            {

                foreach (var item in result.data)
                {
                    ArpAccountList.Add(item);
                }

            }
            IsLoading = false;
        }



        /// <summary>
        /// Stops a second tap from starting another submit while one is still awaiting. It is
        /// cleared once the submit finishes, whether it saved, failed, threw, found no connection
        /// or lacked fields, so the form can be sent again.
        /// </summary>
        private bool isBusy;
        private async void OnCommandSubmit(object obj)
        {
            if (!isBusy)
            {
                isBusy = true;

                IsLoading = true;
                // An account and a follow-up type with a positive id are both required. The type
                // preselected in the constructor passes this check, so with that default only a
                // zero account id fails it.
                if (ArpAccountId != 0 && FollowupType.id > 0)
                {
                    var s = new ServicessClient();

                    if (IsConnected)
                    {
                        try
                        {
                            var notes = Notes;
                            if (InfoData.IsCheckDouble)
                            {
                                // Only the sent notes get the suffix, so a repeated submit adds it
                                // once.
                                notes = Notes + " ###DoubleVisit";
                            }
                            {
                                // Fields travel in the query string and only Notes is escaped. The
                                // dates use the invariant culture, and CreationDate uses device
                                // local time.
                                string param = "?" +
                               
                              $"model.Id={0}" +
                              $"&model.GroupId={InfoData.userData.Privilage.GroupId}" +
                              $"&model.BranchId={InfoData.userData.Privilage.BranchId}" +
                              $"&model.OfficeId={InfoData.userData.Privilage.OfficeId}" +
                              $"&model.ArpAccountId={ArpAccountId}" +
                              $"&model.FollowupDate={FollowupDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}" +
                              $"&model.FollowupType={FollowupType.id}" +
                              $"&model.ReminderDate={ReminderDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}" +
                              $"&model.Notes={Uri.EscapeDataString(notes ?? "")}" +
                              $"&model.CreatedBy={InfoData.userData.UserId}" +
                              $"&model.CreationDate={DateTime.Now.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture)}";

                                var result = new ReseltFromCollection();
                                result = await s.PostFileAsyncWithFileFollowup<ReseltFromCollection>($"{AppContent.Post_CreateFollowup}{param}", file !=null? file.DataArray : new byte[0] , file != null ? file.FilePath : "");

                                if (result != null)
                                {
                                    // On success the server's message is shown first; then
                                    // StatusPage is set to Collection, FollowupComplainPage is
                                    // taken off the stack and CollectionPage is pushed.
                                    if (result.status)
                                    {
                                        IsLoading = false;
                                        await Application.Current.MainPage.DisplayAlert("", result.ErorrMessage, "Ok");

                                        InfoData.StatusPage = StatusPage.Collection;
                                        NavigationExtenstions.RemovePagefromStack(Application.Current.MainPage.Navigation, "FollowupComplainPage");
                                        await Application.Current.MainPage.Navigation.PushAsync(new CollectionPage());

                                    }
                                    else
                                    {
                                        // A failed save clears nothing on the form and shows the
                                        // server's reason, so the user can correct the form and
                                        // send it again.
                                        IsLoading = false;
                                        await Application.Current.MainPage.DisplayAlert("", result.ErorrMessage, "Ok");

                                    }
                                }
                                else
                                {
                                    IsLoading = false;
                                    await Application.Current.MainPage.DisplayAlert("", "An error occurred please try again later", "Ok");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception while building the request or during the upload ends
                            // here, with a generic alert.
                            IsLoading = false;
                            await Application.Current.MainPage.DisplayAlert("", "An error occurred please try again later", "Ok");
                        }

                    }
                    else
                    {
                        IsLoading = false;
                        await Application.Current.MainPage.DisplayAlert("", "No internet connection", "Ok");
                    }



                }
                else
                {
                    IsLoading = false;
                    await Application.Current.MainPage.DisplayAlert("", "Plese fill All required Fields", "Ok");

                }


                isBusy = false;
            }

        }





        #region Accounts
        /// <summary>
        /// Searches accounts by term, escaping it and treating null as empty. It replaces
        /// ArpAccountList with the first page of matches.
        /// </summary>
        public async void ArpAccountTermLoadData(string term)
        {
            IsLoading = true;
            var s = new ServicessClient();

            var result = await s.GetAsync<ArpAccountModle>($"{AppContent.Get_FillArpAccount}term={Uri.EscapeDataString(term ?? "")} &page={0}&userId={InfoData.userData.UserId}&groupId={InfoData.userData.Privilage.GroupId}&branchId={InfoData.userData.Privilage.BranchId}&officeId={InfoData.userData.Privilage.OfficeId}");
            if (result != null)
            {
                ArpAccountList = new ObservableCollection<ArpAccountData>(result.data);

            }
            IsLoading = false;
        }
        #endregion

    }
}
