/*
 * Drives a popup list of filter choices built from either branch data or account data. LoadData
 * must run first, because it sets the title and filter type and replaces FilterCollection, and
 * LoadMoreDataCommand relies on that type to decide whether to page. Paging applies only to
 * account data when isSearchByWord is false. Each further page is fetched with the same query
 * shape MainViewModel uses and is appended to the existing collection.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.Services;
using DebtCollectionApp.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace DebtCollectionApp.ViewModel
{
    public class PopupWithFilterViewModel : BaseViewModel
    {
        private ObservableCollection<FilterPopupModel> _FilterCollection;
        public ObservableCollection<FilterPopupModel> FilterCollection
        {
            get { return _FilterCollection; }
            set { SetProperty(ref _FilterCollection, value); }
        }
        private string _TitleView;
        public string TitleView
        {
            get { return _TitleView; }
            set { SetProperty(ref _TitleView, value); }
        }

        private FilterPopupModel _SelectedItem;
        public FilterPopupModel SelectedItems
        {
            get { return _SelectedItem; }
            set { SetProperty(ref _SelectedItem, value); }
        }

        public Action ItemSelected { get; set; }

        /// <summary>
        /// Last account page loaded (the popup opens with page 0); LoadMoreData asks for the page
        /// after it, and any call that does not fetch resets it to 0.
        /// </summary>
        int page = 0;

        public PopupWithFilterViewModel()
        {
            LoadMoreDataCommand = new Command(LoadMoreData);
        }

        private async void LoadMoreData()
        {
            // Only account lists that did not come from a word search can page. Every other case
            // resets page to 0, so the next eligible call starts again from page 1.
            if (_FilterTypeOf == FilterType.ArpAccountData && !isSearchByWord)
            {
                // A list of two or fewer items does not trigger a fetch and resets page instead.
                if (FilterCollection != null && FilterCollection.Count > 2)
                {
                    IsLoading = true;
                    ServicessClient _Services = new ServicessClient();
                    // The pre-increment updates page before the request is sent, so after LoadData
                    // and one call, page goes from 0 to 1 and page 1 is requested. The counter is
                    // not rolled back if the result is null.
                    var result = await _Services.GetAsync<ArpAccountModle>(AppContent.Get_FillArpAccount + "term= &page=" + ++page + "&userId=" + InfoData.userData.UserId.ToString() + ""
                                          + "&groupId=" + InfoData.userData.Privilage.GroupId.ToString()
                                          + "&branchId=" + InfoData.userData.Privilage.BranchId.ToString()
                                          + "&officeId=" + InfoData.userData.Privilage.OfficeId.ToString());

                    if (result != null)
                    {
                        foreach (var item in result.data)
                        {
                            // The check compares against a newly built model, so whether repeats
                            // are skipped depends on how FilterPopupModel defines equality. The
                            // added item is built from the same arguments.
                            if (!FilterCollection.Contains(new FilterPopupModel(item.text, item.id, null, null, 0, item.Taxable, item.GPSLocation)))
                            {
                                FilterCollection.Add(new FilterPopupModel(item.text, item.id, null, null, 0, item.Taxable, item.GPSLocation));
                            }
                        }
                    }
                    IsLoading = false;
                }
                else
                {
                    page = 0;
                }
            }
            else
            {
                page = 0;
            }
        }
        public ICommand LoadMoreDataCommand { get; private set; }
        internal bool isSearchByWord = false;
        /// <summary>
        /// Until LoadData runs, this holds BranchData, the enum's first value, so LoadMoreData does
        /// not fetch.
        /// </summary>
        private FilterType _FilterTypeOf;
        public void LoadData<T>(string Title, FilterType FilterTypeOf, T Data)
        {
            IsLoading = true;
            TitleView = Title;
            _FilterTypeOf = FilterTypeOf;
            // The fresh collection drops any earlier items, including pages appended by
            // LoadMoreData, but page itself is not reset here.
            FilterCollection = new ObservableCollection<FilterPopupModel>();
            switch (FilterTypeOf)
            {
                case FilterType.BranchData:
                    // Data is matched against the expected type at runtime, and if it has a
                    // different type the collection stays empty.
                    if (Data is DDLResult branchDatas)
                    {
                        foreach (var item in branchDatas.data)
                        {
                            FilterCollection.Add(new FilterPopupModel(item.Name, item.Id));
                        }
                    }
                    break;

                case FilterType.ArpAccountData:
                    if (Data is List<ArpAccountData> arpAccountDatas)
                    {
                        foreach (var item in arpAccountDatas)
                        {
                            FilterCollection.Add(new FilterPopupModel(item.text, item.id, null, null, 0, item.Taxable, item.GPSLocation));
                        }
                    }
                    break;

                // StatementData, CatalogWithProductModel, AttachmentModel and EditedStatement have
                // no case of their own, so LoadData leaves an empty collection for them.
                default:
                    break;
            }
            IsLoading = false;

        }

        public enum FilterType
        {
            BranchData,
            ArpAccountData,
            StatementData,
            CatalogWithProductModel,
            AttachmentModel,
            EditedStatement,
        }
    }
}
