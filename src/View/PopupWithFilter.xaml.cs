/*
 * Shows a popup page with a searchable list that a PopupWithFilterViewModel fills from one of
 * several data kinds. Each constructor builds the view model, makes it the BindingContext and
 * calls LoadData with the matching FilterType. Choosing a list item closes the popup, and closing
 * invokes the view model's ItemSelected callback. Typing in SearchEntry either queries the service
 * for ARP accounts or narrows the loaded FilterCollection by Title, depending on _FilterType.
 */
using DebtCollectionApp.CustomRenderers;
using DebtCollectionApp.Models;
using DebtCollectionApp.Resources;
using DebtCollectionApp.Services;
using DebtCollectionApp.ViewModel;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DebtCollectionApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupWithFilter : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Public so the page that opens the popup can reach ItemSelected and the loaded data
        /// through it.
        /// </summary>
        public DebtCollectionApp.ViewModel.PopupWithFilterViewModel PopUpVM;
        /// <summary>
        /// Picks the search path in CustomerFilterHandler. Only the ArpAccountData constructor sets
        /// it, so the other constructors leave it at the enum's default value.
        /// </summary>
        private PopupWithFilterViewModel.FilterType _FilterType;

        /// <summary>
        /// InitializeComponent runs first so the XAML controls exist before the view model is bound
        /// and loaded.
        /// </summary>
        public PopupWithFilter(string Title, BranchData branchData)
        {
            InitializeComponent();
            BindingContext = PopUpVM = new DebtCollectionApp.ViewModel.PopupWithFilterViewModel();
            PopUpVM.LoadData(Title, PopupWithFilterViewModel.FilterType.BranchData, branchData);
        }

        public PopupWithFilter(string Title, List<ArpAccountData> ArpAccountData)
        {
            InitializeComponent();
            BindingContext = PopUpVM = new DebtCollectionApp.ViewModel.PopupWithFilterViewModel();
            PopUpVM.LoadData(Title, PopupWithFilterViewModel.FilterType.ArpAccountData, ArpAccountData);
            // Recording the type here is what lets this popup search on the server instead of
            // filtering in memory.
            this._FilterType = PopupWithFilterViewModel.FilterType.ArpAccountData;
        }

        public PopupWithFilter(string Title, StatementData StatementData)
        {
            InitializeComponent();
            BindingContext = PopUpVM = new DebtCollectionApp.ViewModel.PopupWithFilterViewModel();
            PopUpVM.LoadData(Title, PopupWithFilterViewModel.FilterType.StatementData, StatementData);
        }

        public PopupWithFilter(string Title, CatalogWithProductModel CatalogWithProductModel)
        {
            InitializeComponent();
            BindingContext = PopUpVM = new DebtCollectionApp.ViewModel.PopupWithFilterViewModel();
            PopUpVM.LoadData(Title, PopupWithFilterViewModel.FilterType.CatalogWithProductModel, CatalogWithProductModel);
        }

        public PopupWithFilter(string Title, AttachmentModel AttachmentModel)
        {
            InitializeComponent();
            BindingContext = PopUpVM = new DebtCollectionApp.ViewModel.PopupWithFilterViewModel();
            PopUpVM.LoadData(Title, PopupWithFilterViewModel.FilterType.AttachmentModel, AttachmentModel);
        }

        public PopupWithFilter(string Title, EditedStatement EditedStatement)
        {
            InitializeComponent();
            BindingContext = PopUpVM = new DebtCollectionApp.ViewModel.PopupWithFilterViewModel();
            PopUpVM.LoadData(Title, PopupWithFilterViewModel.FilterType.EditedStatement, EditedStatement);
        }

        #region Methods  

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs on every close, whether the popup was closed by a selection or not. The
            // null-conditional call skips it when no callback was assigned.
            PopUpVM.ItemSelected?.Invoke();
        }

        // لضبط الرسوم المتحركة للفتح
        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
        }

        // لضبط الرسوم المتحركة للفتح
        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
        }

        // لضبط الرسوم المتحركة للاغلاق
        protected override void OnDisappearingAnimationBegin()
        {
            base.OnDisappearingAnimationBegin();
        }

        // لضبط الرسوم المتحركة للاغلاق
        protected override void OnDisappearingAnimationEnd()
        {
            base.OnDisappearingAnimationEnd();
        }

        protected override Task OnAppearingAnimationBeginAsync()
        {
            return base.OnAppearingAnimationBeginAsync();
        }

        protected override Task OnAppearingAnimationEndAsync()
        {
            return base.OnAppearingAnimationEndAsync();
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return base.OnDisappearingAnimationBeginAsync();
        }

        protected override Task OnDisappearingAnimationEndAsync()
        {
            return base.OnDisappearingAnimationEndAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        //إغلاق عند الضغط على أي مكان خارج صفحة النافذة
        protected override bool OnBackgroundClicked()
        {

            return base.OnBackgroundClicked();
        }

        #endregion Methods

        private void SelctedItemHandler(object sender, SelectionChangedEventArgs e)
        {
        }

        private void ListARPAppearing(object sender, ItemVisibilityEventArgs e)
        {
        }

        private async void OnItmeSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // Popping the popup leads to OnDisappearing, which passes control back through
                // ItemSelected. A selection that has been cleared arrives with a null SelectedItem
                // and does not close the popup.
                await Navigation.PopPopupAsync(true);
            }
        }

        private async void CustomerFilterHandler(object sender, EventArgs e)
        {
            // ARP accounts are fetched from the server for each search term. Every other kind is
            // filtered from the data LoadData already placed in PopUpVM.FilterCollection.
            if (_FilterType == PopupWithFilterViewModel.FilterType.ArpAccountData)
            {
                if (!string.IsNullOrWhiteSpace(SearchEntry.Text))
                {
                    PopUpVM.isSearchByWord = true;
                    ServicessClient client = new ServicessClient();
                    ObservableCollection<FilterPopupModel> FilterCollection = new ObservableCollection<FilterPopupModel>();
                    // The term is URL-escaped, and the request carries the user id and the
                    // privilege group, branch and office ids. It always asks for page 0, so only
                    // the first page of matches is shown.
                    var Fcollection = await client.GetAsync<ArpAccountModle>(AppContent.Get_FillArpAccount + "term=" + Uri.EscapeDataString(SearchEntry.Text.ToString()) + "&page=" + 0.ToString() + "&userId=" + InfoData.userData.UserId.ToString() + "&groupId=" + InfoData.userData.Privilage.GroupId.ToString() + "&branchId=" + InfoData.userData.Privilage.BranchId.ToString() + "&officeId=" + InfoData.userData.Privilage.OfficeId.ToString());

                    // If the call returns null, the list keeps whatever ItemsSource it had before.
                    if (Fcollection != null)
                    {
                        foreach (var item in Fcollection.data)
                        {
                            // Only text, id, Taxable and GPSLocation come from the result. The
                            // remaining constructor arguments are passed as null or 0.
                            FilterCollection.Add(new FilterPopupModel(item.text, item.id,null,null,0, item.Taxable, item.GPSLocation));
                        }
                        // Points the list at the search results without changing
                        // PopUpVM.FilterCollection, so that collection can be restored later.
                        DataListView.ItemsSource = FilterCollection;
                    }
                }
                else
                {
                    PopUpVM.isSearchByWord = false;
                    // A blank or whitespace-only term puts back the full list that LoadData
                    // loaded.
                    DataListView.ItemsSource = PopUpVM.FilterCollection;
                }
            }
            else
            {
                // Restores the full list only when the term is blank, the list already has a
                // source and the collection is not empty. If any of these fails, the term is
                // applied as a filter below.
                if (string.IsNullOrWhiteSpace(SearchEntry.Text) && DataListView.ItemsSource != null && PopUpVM.FilterCollection.Count > 0)
                {
                    DataListView.ItemsSource = PopUpVM.FilterCollection;
                }
                else
                {
                    // The match is an ordinal, case-sensitive substring test. For example, "Ali"
                    // keeps "Alice" but drops "alice". A whitespace term such as "  " reaches this
                    // line when the collection is empty.
                    DataListView.ItemsSource = PopUpVM.FilterCollection.Where(i => i.Title.Contains(SearchEntry.Text));
                }
            }
        }
    }
}
