/*
 * Backs the follow-up form whose default type the code labels "Collect exp. Next visit", and posts
 * the entry with an optional attached file. The constructor reads the selected client account,
 * falling back to 0 when none is selected, then starts unawaited loads of the follow-up type
 * lookup and the first account page. The account picker shares the term field between searching
 * and paging. ArpAccountTermLoadData stores the term and replaces the list, and ArpAccountLoadData
 * appends further pages for that same term. On a successful post, the next page depends on what
 * sits on top of the main navigation stack.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using DebtCollectionApp.Models;
using DebtCollectionApp.Services;
using DebtCollectionApp.Utility;
using Plugin.FilePicker.Abstractions;
using Xamarin.Forms;

namespace DebtCollectionApp.ViewModel
{
    public class FollowupViewModel : BaseViewModel
    {
        ObservableCollection<lookupData> _FollowupList;
        private DateTime _FollowupDate;
        private DateTime _ReminderDate;
        private int _ArpAccountId;
        private lookupData _FollowupType;
        private string _Attachment;
        private string _Notes;
        private bool _ListVisebel;

        /// <summary>
        /// Set from outside by the view. When it is null, the submission sends an empty byte array
        /// and an empty path in place of an attachment.
        /// </summary>
        public FileData file;
        public ImageUpLoad imageUpLoad { get; set; } = new ImageUpLoad();

        public ObservableCollection<lookupData> FollowupList
        {
            get => _FollowupList;
            set => SetProperty(ref _FollowupList, value);
        }

        public DateTime FollowupDate
        {
            get => _FollowupDate;
            set => SetProperty(ref _FollowupDate, value);
        }

        public DateTime ReminderDate
        {
            get => _ReminderDate;
            set => SetProperty(ref _ReminderDate, value);
        }

        public int ArpAccountId
        {
            get => _ArpAccountId;
            set => SetProperty(ref _ArpAccountId, value);
        }

        public lookupData FollowupType
        {
            get => _FollowupType;
            set => SetProperty(ref _FollowupType, value);
        }

        public string Attachment
        {
            get => _Attachment;
            set => SetProperty(ref _Attachment, value);
        }

        public string Notes
        {
            get => _Notes;
            set => SetProperty(ref _Notes, value);
        }

        public bool ListVisebel
        {
            get => _ListVisebel;
            set => SetProperty(ref _ListVisebel, value);
        }

        public ICommand SaveCommand { get; protected set; }

        /// <summary>
        /// Current account search text, shared by searching and paging. It stays empty until a
        /// search is made, so the first pages are loaded with an empty term.
        /// </summary>
        string term = string.Empty;
        ObservableCollection<ArpAccountData> _ArpAccountList;
        public ObservableCollection<ArpAccountData> ArpAccountList
        {
            get => _ArpAccountList;
            set => SetProperty(ref _ArpAccountList, value);
        }
        /// <summary>
        /// Reentry guard for OnCommandSubmit: a second tap while a submission is awaiting is
        /// ignored, so no duplicate follow-up is posted.
        /// </summary>
        bool isBusy = false;
        /// <summary>
        /// Read by SaveCommand's can-execute delegate whenever the command's executable state is
        /// requested.
        /// </summary>
        public bool CanSave = true;

        public string filePath;

        public FollowupViewModel()
        {
            // Default type used before the view picks one. Its id is positive, so the type check
            // in OnCommandSubmit passes with it.
            FollowupType = new lookupData { id = 509702, text = "Collect exp. Next visit" };
            // With no selected account the id falls back to 0, which OnCommandSubmit treats as a
            // missing required field until ArpAccountId is set.
            ArpAccountId = InfoData.ClientAccountSelected?.id ?? 0;
            SaveCommand = new Command(OnCommandSubmit, (obj) => CanSave);
            ArpAccountList = new ObservableCollection<ArpAccountData>();
            ArpAccountLoadData();
            FollowupList = new ObservableCollection<lookupData>();
            GetFollowupData();
            IsLoading = false;
        }

        /// <summary>
        /// Replaces FollowupList only on a non-null reply, so a failed request leaves the empty
        /// collection from the constructor. The language id is 2 for "ar" and 1 otherwise, and
        /// ConnectedBy is a fixed number.
        /// </summary>
        public async void GetFollowupData()
        {
            IsLoading = true;
            Services.ServicessClient servicessClient = new Services.ServicessClient();
            var Language = Services.Settings.Language == "ar" ? 2 : 1;
            var userId = Services.InfoData.userData.UserId;
            var res = await servicessClient.GetAsync<DDLResultLookup>(Services.AppContent.Get_FollowupData + "ConnectedBy="+509700.ToString() + "&langId=" + Language.ToString());

            if (res != null)
            {
                FollowupList = new ObservableCollection<lookupData>(res.data);

            }

            IsLoading = false;
        }

        /// <summary>
        /// Appends the page for the stored term. For example, after a search for "ab", calls with
        /// page 1 and then 2 add those pages of the "ab" results below page 0. A null reply adds
        /// nothing.
        /// </summary>
        public async void ArpAccountLoadData(int page = 0)
        {
            IsLoading = true;
            Services.ServicessClient servicessClient = new Services.ServicessClient();
            var Res = await servicessClient.GetAsync<ArpAccountModle>(Services.AppContent.Get_FillArpAccount + "term=" + Uri.EscapeDataString(term) + "&page=" + page.ToString() + "&userId=" + Services.InfoData.userData.UserId.ToString() + "&groupId=" + Services.InfoData.userData.Privilage.GroupId.ToString() + "&branchId=" + Services.InfoData.userData.Privilage.BranchId.ToString()
           + "&officeId=" + Services.InfoData.userData.Privilage.OfficeId.ToString());
            if (Res != null)
            {
                foreach (var item in Res.data)
                {
                    ArpAccountList.Add(item);
                }
            }

            IsLoading = false;
        }
        /// <summary>
        /// Checks run in order: busy guard, required fields, connectivity, then the post. Each
        /// branch inside the guard clears IsLoading and shows a message before isBusy is reset at
        /// the end.
        /// </summary>
        async void OnCommandSubmit(object obj)
        {
            if (!isBusy)
            {
                isBusy = true;
                IsLoading = true;

                // Both the account and the follow-up type are required. An account id of 0, as set
                // by the constructor when nothing is selected, shows the required-fields message
                // without any request being made.
                if (ArpAccountId != 0 && FollowupType.id > 0)
                {
                    ServicessClient servicessClient = new ServicessClient();
                    if (IsConnected)
                    {
                        try
                        {
                            var notes = Notes;
                            // A double visit appends a fixed marker to the notes. If Notes is
                            // null, C# concatenation treats it as empty, so the sent notes are
                            // just " ###DoubleVisit", escaped to %20%23%23%23DoubleVisit.
                            if (InfoData.IsCheckDouble)
                            {
                                notes += " ###DoubleVisit";
                            }
                            // All form data travels in the query string under model.* names, and
                            // Notes is the only value escaped. Dates use the invariant yyyy/MM/dd
                            // format, and the creation stamp adds hours and minutes in 24-hour
                            // form.
                            var AddValue = "?model.Id=0&model.GroupId=" + Services.InfoData.userData.Privilage.GroupId.ToString() + "&model.BranchId=" + Services.InfoData.userData.Privilage.BranchId.ToString()
                                + "&model.OfficeId=" + Services.InfoData.userData.Privilage.OfficeId.ToString() + "&model.ArpAccountId=" + ArpAccountId.ToString() + "&model.FollowupDate=" + FollowupDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)
                                + "&model.FollowupType=" + FollowupType.id.ToString() + "&model.ReminderDate=" + ReminderDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "&model.Notes=" + Uri.EscapeDataString(notes ?? "") + "&model.CreatedBy=" + Services.InfoData.userData.UserId.ToString()
                                + "&model.CreationDate=" + DateTime.Now.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture);
                            ReseltFromCollection Res = new ReseltFromCollection();
                            // Posts the query with the attachment bytes and path. A null reply and
                            // an exception both end in the same generic error, while a reply with
                            // status false shows the server's own message.
                            Res = await servicessClient.PostFileAsyncWithFileFollowup<ReseltFromCollection>(AppContent.Post_CreateFollowup + AddValue,file != null ? file.DataArray: new byte[0], file != null ? file.FilePath : "");



                            if (Res != null)
                            {
                                if (Res.status)
                                {
                                    IsLoading = false;
                                    await Application.Current.MainPage.DisplayAlert("", Res.ErorrMessage, "Ok");
                                    // The Home follow-up, pushed in the Follow-up tab, goes back to the
                                    // follow-up list; the visit's Expiry step goes on to Seeding.
                                    if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() is TabbedPage home)
                                    {
                                        // Pops only the page on top of the current tab's own
                                        // stack, leaving the tabbed page itself in place.
                                        await home.CurrentPage.Navigation.PopAsync();
                                    }
                                    else
                                    {
                                        // The finished expiry form is removed before Seeding is
                                        // pushed, so Back from Seeding does not return to it.
                                        Application.Current.MainPage.Navigation.RemovePagefromStack("FllowupExpiryPage");
                                        InfoData.StatusPage = StatusPage.Seeding;
                                        await Application.Current.MainPage.Navigation.PushAsync(new Pages.TapPages.FollowupSeedingPage());
                                    }

                                }
                                else
                                {
                                    IsLoading = false;
                                    await Application.Current.MainPage.DisplayAlert("", Res.ErorrMessage, "Ok");
                                }
                            }
                            else
                            {
                                IsLoading = false;
                                await Application.Current.MainPage.DisplayAlert("", "An error occurred please try again later", "Ok");
                            }
                        }
                        catch (Exception e)
                        {
                            // The exception is not inspected. Any failure inside the try, from
                            // building the query to the post, ends in the same generic message.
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

        /// <summary>
        /// Stores the term first so later paging keeps the filter, and clears the list so stale
        /// results disappear at once. It then replaces the list with page 0; if the reply is null,
        /// the list stays empty.
        /// </summary>
        public async void ArpAccountTermLoadData(string term)
        {
            IsLoading = true;
            this.term = term;
            ArpAccountList.Clear();
            Services.ServicessClient servicessClient = new Services.ServicessClient();
            var Res = await servicessClient.GetAsync<ArpAccountModle>(Services.AppContent.Get_FillArpAccount + "term=" + Uri.EscapeDataString(term) + "&page=" + 0.ToString() + "&userId=" + Services.InfoData.userData.UserId.ToString() + "&groupId=" + Services.InfoData.userData.Privilage.GroupId.ToString() + "&branchId=" + Services.InfoData.userData.Privilage.BranchId.ToString()
           + "&officeId=" + Services.InfoData.userData.Privilage.OfficeId.ToString());
            if (Res != null)
            {
                ArpAccountList = new ObservableCollection<ArpAccountData>(Res.data);
            }
            IsLoading = false;

        }
    }
}
