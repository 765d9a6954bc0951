/*
 * Backs a main screen that shows a fixed row of five status tabs and a list of accounts. The
 * constructor first gives ArpAccountList an empty collection. It then builds the tabs and, through
 * ChangeStatus, highlights the one matching InfoData.StatusPage. Finally it starts an unawaited
 * fetch of account page 0, which later replaces the list. ChangeStatus is public so the tab
 * colours can be recomputed after InfoData.StatusPage changes, and IsCheckDouble writes its value
 * into InfoData.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.Pages;
using DebtCollectionApp.Pages.TapPages;
using DebtCollectionApp.Services;
using DebtCollectionApp.Utility;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace DebtCollectionApp.ViewModel
{
    public class MainViewModel : BaseViewModel
    {

        private ObservableCollection<MasterMenuitemsModel> _StatusPageCollection;
        public ObservableCollection<MasterMenuitemsModel> StatusPageCollection
        {
            get { return _StatusPageCollection; }
            set { SetProperty(ref _StatusPageCollection, value); }
        }

        private ObservableCollection<ArpAccountData> _ArpAccountList;
        public ObservableCollection<ArpAccountData> ArpAccountList
        {
            get { return _ArpAccountList; }
            set { SetProperty(ref _ArpAccountList, value); }
        }

        private bool _IsCheckDouble;
        public bool IsCheckDouble
        {
            get { return _IsCheckDouble; }
            set
            {
                SetProperty(ref _IsCheckDouble, value);
                // SetProperty runs first, so bindings are notified before the value is copied into
                // InfoData.IsCheckDouble, where code holding no reference to this view model can
                // read it.
                InfoData.IsCheckDouble = _IsCheckDouble;
            }
        }

        public MainViewModel()
        {
            // ArpAccountLoadData is async void and not awaited, so the constructor returns while
            // the request is pending; assigning this empty list first means bindings see an empty
            // collection rather than null until the result arrives.
            ArpAccountList = new ObservableCollection<ArpAccountData>();
            LoadCollectionDat();
            ArpAccountLoadData();
        }

        private void LoadCollectionDat()
        {
            // Each tab starts unselected, with a white background and black text. Its border comes
            // from the PrimeryColor application resource, so that key must exist and hold a Color,
            // or the lookup or the cast throws.
            StatusPageCollection = new ObservableCollection<MasterMenuitemsModel>
            {
                new MasterMenuitemsModel
                {
                 Title="Order",
                StatusName=StatusPage.Order,
                 TargetType=typeof(OrderPage),
                 ID=2,
                 Status=false,
                 TextColor=Color.Black,
                 BackGroundColor=Color.White,
                 BorderColor=(Color)Application.Current.Resources["PrimeryColor"],
                },
                  new MasterMenuitemsModel
                {
                    StatusName=StatusPage.Expiry,
                 Title="Expiry",
                   ID=3,
                 TargetType=typeof(FllowupExpiryPage),
                 Status=false,
                 TextColor=Color.Black,
                 BackGroundColor=Color.White,
                 BorderColor=(Color)Application.Current.Resources["PrimeryColor"],
                },
                   new MasterMenuitemsModel
                {
                 Title="Seeding",
                   ID=4,
                 TargetType=typeof(FollowupSeedingPage),
                   StatusName=StatusPage.Seeding,
                 Status=false,
                 TextColor=Color.Black,
                 BackGroundColor=Color.White,
                 BorderColor=(Color)Application.Current.Resources["PrimeryColor"],
                },
                    new MasterMenuitemsModel
                {
                    StatusName=StatusPage.Complain,
                  Title="Feedback",
                   ID=5,
                 TargetType=typeof(FollowupComplainPage),
                 Status=false,
                 TextColor=Color.Black,
                 BackGroundColor=Color.White,
                 BorderColor=(Color)Application.Current.Resources["PrimeryColor"],
                },
                      new MasterMenuitemsModel
                {
                    Title="Collection",
                    StatusName=StatusPage.Collection,
                 TargetType=typeof(CollectionPage),
                    ID=6,
                 Status=false,
                 TextColor=Color.Black,
                 BackGroundColor=Color.White,
                 BorderColor=(Color)Application.Current.Resources["PrimeryColor"],
                },

            };
            // This must run after the collection is assigned, because ChangeStatus does nothing
            // while StatusPageCollection is null.
            ChangeStatus();
        }

        public void ChangeStatus()
        {
            if (StatusPageCollection != null)
            {
                foreach (var item in StatusPageCollection)
                {
                    // Every tab is restyled on each call, not just the newly selected one, so a
                    // previous highlight is cleared. If InfoData.StatusPage matches none of the
                    // five StatusName values, all tabs end up unselected.
                    if (InfoData.StatusPage == item.StatusName)
                    {
                        item.Status = true;
                        item.TextColor = Color.White;
                        item.BackGroundColor = (Color)Application.Current.Resources["PrimeryColor"];
                        item.BorderColor = (Color)Application.Current.Resources["PrimeryColor"];
                    }
                    else
                    {
                        item.Status = false;
                        item.TextColor = Color.Black;
                        item.BackGroundColor = Color.White;
                        item.BorderColor = (Color)Application.Current.Resources["PrimeryColor"];
                    }
                }
            }

        }


        public async void ArpAccountLoadData(int page = 0)
        {
            IsLoading = true;
            ServicessClient _Services = new ServicessClient();
            // The query string is built by concatenation, with term left as a single space. For
            // page 0 and UserId 7 it begins term= &page=0&userId=7, followed by the group, branch
            // and office ids from InfoData.userData.Privilage, which must be set before this runs.
            var result = await _Services.GetAsync<ArpAccountModle>(AppContent.Get_FillArpAccount + "term= &page=" + page.ToString() + "&userId=" + InfoData.userData.UserId.ToString() + ""
                                  + "&groupId=" + InfoData.userData.Privilage.GroupId.ToString()
                                  + "&branchId=" + InfoData.userData.Privilage.BranchId.ToString()
                                  + "&officeId=" + InfoData.userData.Privilage.OfficeId.ToString());

            if (result != null)
            {
                // A non-null result replaces the whole list with a new collection rather than
                // appending to it, while a null result leaves the previous list in place.
                ArpAccountList = new ObservableCollection<ArpAccountData>(result.data);
            }

            IsLoading = false;
        }
    }

}
