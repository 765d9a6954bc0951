/*
 * Holds the state behind the collection, order and statement screens and loads it from the server
 * through ServicessClient. Most loads set IsLoading, await one GET or POST, copy the response into
 * a bindable property and clear IsLoading. A null response leaves the shown data as it was, except
 * in SummaryLoadData. The void loaders run fire-and-forget, so callers cannot await them, and
 * their results arrive through property and collection change notifications. Server calls read the
 * signed-in user from InfoData.userData, which must be set before the view model is built, because
 * the constructor starts GetBranch at once.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.Pages.TapPages;
using DebtCollectionApp.Services;
using DebtCollectionApp.Utility;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace DebtCollectionApp.ViewModel
{
    public class CollectionViewModel : BaseViewModel
    {
        /// <summary>
        /// Creates every collection before anything can bind to it and zeroes the totals, then
        /// starts GetBranch. GetBranch returns to the constructor at its first await, so BranchList
        /// is replaced later, when the response arrives.
        /// </summary>
        public CollectionViewModel()
        {
            BranchList = new ObservableCollection<BranchData>();
            CatalogWithProductList = new ObservableCollection<CatalogWithProductModel>();
            Attachment = new ObservableCollection<AttachmentModel>();
            ArpAccountList = new ObservableCollection<ArpAccountData>();
            StatementDataList = new ObservableCollection<StatementData>();
            EditedStatementList = new ObservableCollection<EditedStatement>();
            

            Total = 0; 
            TotalTax = 0;
            TotalWithTax = 0;
            TotalProductPrice = 0;
            Taxable = 0;
            TotalOfMane = 0;
            GetBranch();
            TotalValue = "0.000";
        }
        #region Varible
        private ObservableCollection<BranchData> _BranchList;

        public ObservableCollection<BranchData> BranchList
        {
            get { return _BranchList; }
            set { SetProperty(ref _BranchList, value); }
        }

        private ObservableCollection<CatalogWithProductModel> _CatalogWithProductList;

        public ObservableCollection<CatalogWithProductModel> CatalogWithProductList
        {
            get { return _CatalogWithProductList; }
            set { SetProperty(ref _CatalogWithProductList, value); }
        }
        private string _TotalValue;

        public string TotalValue
        {
            get { return _TotalValue; }
            set { SetProperty(ref _TotalValue, value); }
        }



        private ObservableCollection<AttachmentModel> _Attachment;

        public ObservableCollection<AttachmentModel> Attachment
        {
            get { return _Attachment; }
            set { SetProperty(ref _Attachment, value); }
        }
        /// <summary>
        /// Read once when the view model is built; it stays empty if no user was signed in at that
        /// moment and is not refreshed by a later sign-in.
        /// </summary>
        public string UserName = InfoData.userData != null ? InfoData.userData.UserName : ""; 


        private bool _CheckRemember;

        public bool CheckRemember
        {
            get { return _CheckRemember; }
            set { SetProperty(ref _CheckRemember, value); }
        }


        private decimal _Total ;

        public decimal Total
        {
            get { return _Total; }
            set { SetProperty(ref _Total, value); }
        }


        private decimal? _TotalProductPrice;

        public decimal? TotalProductPrice
        {
            get { return _TotalProductPrice; }
            set { SetProperty(ref _TotalProductPrice, value); }
        }


        private decimal _TotalWithTax;

        public decimal TotalWithTax
        {
            get { return _TotalWithTax; }
            set { SetProperty(ref _TotalWithTax, value); }
        }
 
        private decimal? _TotalTax;

        public decimal? TotalTax
        {
            get { return _TotalTax; }
            set { SetProperty(ref _TotalTax, value); }
        }



        /// <summary>
        /// Sent as branchId by StatementAccountsLoadData; its default of 0 is sent as is.
        /// </summary>
        private int _BranchFilter;

        public int BranchFilter
        {
            get { return _BranchFilter; }
            set { SetProperty(ref _BranchFilter, value); }
        }

        private decimal? _Cash;

        public decimal? Cash
        {
            get { return _Cash; }
            set { SetProperty(ref _Cash, value); }
        }


        private decimal? _Cheques;

        public decimal? Cheques
        {
            get { return _Cheques; }
            set { SetProperty(ref _Cheques, value); }
        }

        private int _Taxable;

        public int Taxable
        {
            get { return _Taxable; }
            set { SetProperty(ref _Taxable, value); }
        }


        private decimal? _TotalOfMane ;

        public decimal? TotalOfMane
        {
            get { return _TotalOfMane; }
            set { SetProperty(ref _TotalOfMane, value); }
        }



        private ObservableCollection<ArpAccountData> _ArpAccountList;

        public ObservableCollection<ArpAccountData> ArpAccountList
        {
            get { return _ArpAccountList; }
            set { SetProperty(ref _ArpAccountList, value); }
        }


        private ObservableCollection<StatementData> _StatementDataList;

        public ObservableCollection<StatementData> StatementDataList
        {
            get { return _StatementDataList; }
            set { SetProperty(ref _StatementDataList, value); }
        }

        private ObservableCollection<EditedStatement> _EditedStatementList;

        public ObservableCollection<EditedStatement> EditedStatementList
        {
            get { return _EditedStatementList; }
            set { SetProperty(ref _EditedStatementList, value); }
        }


        #endregion


        #region Method


        /// <summary>
        /// Fetches one page of accounts with a blank search term, filtered by the signed-in user's
        /// group, branch and office. It replaces ArpAccountList with that page, so earlier pages
        /// are dropped rather than appended.
        /// </summary>
        public async void ArpAccountLoadData(int page = 0)
        {
            IsLoading = true;
            var s = new ServicessClient();

            var result = await s.GetAsync<ArpAccountModle>($"{AppContent.Get_FillArpAccount}term= &page={page}&userId={InfoData.userData.UserId}&groupId={InfoData.userData.Privilage.GroupId}&branchId={InfoData.userData.Privilage.BranchId}&officeId={InfoData.userData.Privilage.OfficeId}");
            if (result != null)
            {



                ArpAccountList = new ObservableCollection<ArpAccountData>(result.data);


            }
            IsLoading = false;
        }
        /// <summary>
        /// Fills BranchList with the branches the user may see. It asks for lang 2 when
        /// Settings.Language is "ar" and for lang 1 for any other value.
        /// </summary>
        public async void GetBranch()
        {
            IsLoading = true;
            var s = new ServicessClient();
            var languageId = Settings.Language == "ar" ? 2 : 1;

            var userId = InfoData.userData.UserId;
            var result = await s.GetAsync<DDLResult>($"{AppContent.Get_GetAllBranch}userId={userId}&lang={languageId}");
            if (result != null)
            {
                BranchList = new ObservableCollection<BranchData>(result.data);


            }
            IsLoading = false;
        }


        /// <summary>
        /// Returns the bonus the server reports for the product and quantity, or 0 when the
        /// response is null, so a result of 0 does not tell a failed call from no bonus. Unlike the
        /// loaders it can be awaited, and it changes no property other than IsLoading.
        /// </summary>
        public async Task<decimal> GetBouns(int productId, decimal qty)
        {
            decimal resultData = 0;
            IsLoading = true;
            var s = new ServicessClient();
            var languageId = Settings.Language == "ar" ? 2 : 1;

            var userId = InfoData.userData.UserId;
            var result = await s.GetAsync<BounsData>($"{AppContent.Get_GetBouns}productId={productId}&qty={qty}&userId={userId}");
            if (result != null)
            {
                resultData = result.Bouns;


            }
            IsLoading = false;
            return resultData; 



        }
        /// <summary>
        /// Rebuilds the catalog for a branch: each catalog's products are sorted by Height and
        /// turned into ProductResultToViewModel rows. A branch id of 0 skips the call and assigns a
        /// new empty collection; a null response keeps the current catalog.
        /// </summary>
        public async void GetCatalogWithProductList(int branchId)
        {
            IsLoading = true;
            var s = new ServicessClient();
            var languageId = Settings.Language == "ar" ? 2 : 1;

            var userId = InfoData.userData.UserId;
            if (branchId != 0)
            {
                var result = await s.GetAsync<List<CatalogWithProductModel>>($"{AppContent.Get_CatalogWithProductList}BranchId={branchId}&userId={userId}&lang={languageId}");
                if (result != null)
                {
                    // Clearing and refilling the same instance raises collection change events on
                    // the list that is already bound, instead of a property change.
                    CatalogWithProductList.Clear();
                    foreach (var item in result)
                    {
                        item._data = item._data.OrderBy(x => x.Height).ToList();
                        // A catalog header turns red when any of its products has "###" in either
                        // its English or its Arabic name, even if the name shown is the other one.
                        var checkRed = item._data.Where(x => x.PRODUCT_NAME_E.Contains("###") || x.PRODUCT_NAME_A.Contains("###")).FirstOrDefault();
                        item.HeaderColor = checkRed != null ? "Red" : "#3b8ebb";
                        item.ResultToView = new ObservableCollection<ProductResultToViewModel>();
                        foreach (var subItem in item._data)
                        {
                            ProductResultToViewModel t = new ProductResultToViewModel();
                            t.Id = subItem.Id;
                            // Language 1 shows the English name and any other language the Arabic
                            // one; the row's text colour then checks for "###" only in the name
                            // shown.
                            t.Name = languageId == 1 ? subItem.PRODUCT_NAME_E : subItem.PRODUCT_NAME_A;
                            t.textColor = t.Name.Contains("###") ? "Red" : "Black";
                            // Non-taxable products get a tax of 0, and so does a taxable product
                            // with no TAX_PERC.
                            t.tax = subItem.TAXABLE ? subItem.TAX_PERC.GetValueOrDefault() : 0;
                            // Falls back to MinorPrice when SELLING_PRICE is null, zero or
                            // negative. For example, SELLING_PRICE null with MinorPrice 2.5 gives
                            // 2.5, while SELLING_PRICE 3 gives 3. If both are missing the price is
                            // 0.
                            t.price = subItem.SELLING_PRICE.GetValueOrDefault()>0? subItem.SELLING_PRICE.GetValueOrDefault() : subItem.MinorPrice.GetValueOrDefault();
                            item.ResultToView.Add(t);
                        }
                        CatalogWithProductList.Add(item);
                    }
                }
            }
            else
            {
                CatalogWithProductList = new ObservableCollection<CatalogWithProductModel>();
            }
            IsLoading = false;
        }


        /// <summary>
        /// Posts the collection master, its cheques and every item now in Attachment in one upload.
        /// Returns true only when the server reports status true. A false status shows the server's
        /// message, a null response shows a generic one, and both return false. Attachment is not
        /// cleared here, so a later call sends the same files again unless the caller empties it.
        /// </summary>
        public async Task<bool> OnlineCollectionModelLoadData(OnlineCollectionMasterModel master,  ObservableCollection<OnlineCollectionChequesModel> cheques)
        {
            var onlineCollectionModel = new OnlineCollectionEntryModel();
            onlineCollectionModel.Master = master;
            onlineCollectionModel.Cheques = cheques;

            IsLoading = true;
            var s = new ServicessClient();
            // ToList copies the current attachments, so changes to Attachment during the upload do
            // not change what is sent.
            var result = await s.PostFileAsyncWithFile<ReseltFromCollection>($"{AppContent.Post_Collection}", onlineCollectionModel, Attachment.ToList());
            if (result != null)
            {
                if (result.status)
                {
                    IsLoading = false;
                    return true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Erorr", "Saved Erorr " + result.ErorrMessage, "Ok");

                    IsLoading = false;
                    return false;
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Erorr", "Saved Erorr ", "Ok");
                IsLoading = false;
                return false;

            }
        }



        public async void StatementAccountsLoadData(int? arpAccountId, string dateFrom, string dateTo)
        {
            IsLoading = true;
            var s = new ServicessClient();

            // Only the date range and BranchFilter come from this view model; the account is the
            // one in InfoData.ClientAccountSelected, and the remaining filters are fixed values.
            var result = await s.GetAsync<StatementModle>($"{AppContent.Get_StatementAccounts}accountId={-1} &arpAccountId={InfoData.ClientAccountSelected.id}" +
                $"&dateFrom={dateFrom}&dateTo={dateTo}&currencyId=&exRate=&costCenterId=&status={-1}&hideOpenBalance={1}" +
                $"&accountStatement={1}&branchId={BranchFilter}&lang={1}");
            if (result != null)
            {
                // A Total of 99999999 is read as "no data in range". Only an alert is shown and
                // both lists keep their contents; a new range replaces the rows shown.
                if (result.Total == 99999999)
                {
                    await Application.Current.MainPage.DisplayAlert("", $"The customer has no data in this date  ", "Ok");

                }
                else
                {
                    // The rows are replaced and EditedStatementList is cleared before it is
                    // refilled, so both lists describe the same range.
                    StatementDataList = new ObservableCollection<StatementData>(result.data);
                    EditedStatementList.Clear();



                    foreach (var item in StatementDataList)
                    {
                        var t = new EditedStatement();
                        // The parts are joined with no separator; for example, notes "Pay",
                        // voucher "12" and detail 7 give "Pay127".
                        t.Deails = item.Notes + item.VoucherNo + item.DetailId;
                        t.Date = item.Date;
                        // Amounts arrive as text, and only the exact string "0.000" counts as
                        // zero: a zero debit shows the credit in red, and any other debit is shown
                        // in green. A zero written as "0" or "0.00" takes the debit branch.
                        if (item.Dr == "0.000")
                        {
                            t.Amount = item.Cr;
                            t.ColorDr = Color.Red.ToHex();
                        }
                        else
                        {
                            t.Amount = item.Dr;
                            t.ColorDr = Color.Green.ToHex();

                        }
                        // The balance follows the same rule, using BalanceDr and BalanceCr.
                        if (item.BalanceDr == "0.000")
                        {
                            t.Balance = item.BalanceCr;
                            t.ColorBalance = Color.Red.ToHex();

                        }
                        else
                        {
                            t.Balance = item.BalanceDr;
                            t.ColorBalance = Color.Green.ToHex();
                        }


                        EditedStatementList.Add(t);
                    }
                }


            }
            IsLoading = false;
        }
        /// <summary>
        /// If the response is null, both Cash and Cheques are set to 0.
        /// </summary>
        public async void SummaryLoadData(DateTime date)
        {
            IsLoading = true;
            var s = new ServicessClient();

            // The invariant culture keeps the "/" separator whatever the device culture.
            var result = await s.GetAsync<SummaryModel>($"{AppContent.Get_GetSammaryCollection}dateFilter={date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}&userId={InfoData.userData.UserId}");
            // Cash and Cheques take the server's nullable values as they are, so a response with
            // missing fields can leave them null.
            if (result != null)
            {
                Cash = result.cash;
                Cheques = result.Cheques;
            }
            else
            {
                var x = new decimal();
                Cash = x;
                x = new decimal();
                Cheques = x;
            }
            IsLoading = false;
        }

        /// <summary>
        /// Posts an order and shows a success alert when the server reports status true. For a
        /// normal order it then removes OrderPage from the stack, sets StatusPage to Expiry and
        /// opens FllowupExpiryPage, then reaches the final return false; only a saved phone order
        /// returns true. Any failure shows an error alert and returns false.
        /// </summary>
        public async Task<bool> OnlineOrderModelLoadData(SaveOnlineOrderModel onlineOrder, bool isPhoneOrders = false)
        {
            IsLoading = true;
            var s = new ServicessClient();
            var result = await s.PostAsync<ReseltFromCollection>($"{AppContent.Post_OnlineOrder}", onlineOrder);
            if (result != null)
            {
                if (result.status)
                {
                    await Application.Current.MainPage.DisplayAlert("Successfully", "Saved Successfully ", "Ok");

                    if (!isPhoneOrders)
                    {
                        NavigationExtenstions.RemovePagefromStack(Application.Current.MainPage.Navigation, "OrderPage");
                        InfoData.StatusPage = StatusPage.Expiry;
                        await Application.Current.MainPage.Navigation.PushAsync(new FllowupExpiryPage());
                    }
                    else
                    {
                        IsLoading = false;
                        return true;
                    }
                    

                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Erorr", "Saved Erorr " + result.ErorrMessage, "Ok");

                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Erorr", "Saved Erorr ", "Ok");

            }
            IsLoading = false;
            return false;
        }

        #endregion


    }
}
