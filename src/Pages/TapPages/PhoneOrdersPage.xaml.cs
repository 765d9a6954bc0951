/*
 * Builds a phone order: the user picks a customer and a branch, enters quantities against that
 * branch's catalog, and keeps a separate list of products added through AddProductPage with
 * running totals on CollectionVM. Products arrive over MessagingCenter on "Reseved
 * DataForProduct", and the Edit action sends the chosen item out on "Reseved" before
 * AddProductPage opens. The totals depend on CollectionVM.Taxable, which picking a customer sets
 * and which triggers a full recount of the list. Saving reads the catalog rows rather than the
 * product list, and it needs the customer chosen through the filter popup.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.Resources;
using DebtCollectionApp.ViewModel;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DebtCollectionApp.Pages.TapPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneOrdersPage : ContentPage
    {
        /// <summary>
        /// Id of the customer last chosen through ARPSelected; SaveOrderHandler uses
        /// InfoData.ClientAccountSelected instead.
        /// </summary>
        public int arpAccount;
        /// <summary>
        /// Guards SaveOrderHandler against a second tap while the save call is still awaited.
        /// </summary>
        bool isBusy;
        ObservableCollection<OnlineOrderProductModel> onlineOrderProductsList = new ObservableCollection<OnlineOrderProductModel>();
        SaveOnlineOrderModel SaveOnlineOrderData = new SaveOnlineOrderModel();
        /// <summary>
        /// Empty model sent on "Reseved" when a new product is added, in place of an existing item.
        /// </summary>
        OnlineOrderProductModel NullproductModel = new OnlineOrderProductModel();
        public PhoneOrdersPage()
        {
            InitializeComponent();
            // Each catalog entry is rendered by an ExpanderCell that gets the six localized column
            // titles and CreateOrderItemView as its row factory.
            CatalogList.ItemTemplate = new DataTemplate(() => new Services.ExpanderCell(new[] { AppResources.Product, AppResources.Qty, AppResources.Bouns, AppResources.Price, AppResources.Tax, AppResources.Total }, CreateOrderItemView));
            ProductsList.ItemsSource = onlineOrderProductsList;
            // Taxable starts at 1, so products added before any customer is picked are counted
            // with tax.
            CollectionVM.ArpAccountLoadData(0);
            CollectionVM.Taxable = 1;
            // AddProductPage returns its product on this message; an empty ProductName adds
            // nothing to the list or the totals.
            MessagingCenter.Subscribe<AddProductPage, OnlineOrderProductModel>(this, "Reseved DataForProduct", (senderfrom, value) =>
            {
                if (value.ProductName != string.Empty)
                {
                    onlineOrderProductsList.Add(value);
                    MessagingCenter.Unsubscribe<OnlineOrderProductModel>(this, "Reseved DataForProduct");
                    // A price whose text reads 0.000 leaves every total unchanged, which matches
                    // the Price != 0 check that skips the subtraction on delete.
                    if (value.Price.ToString() != "0.000")
                    {
                        if (CollectionVM.Taxable == 1)
                        {
                            CollectionVM.Total = CollectionVM.Total + value.TotalPrice;
                            // Tax is the price with the tax factor applied, minus the untaxed
                            // price, so TotalWithTax grows by the untaxed price plus this tax.
                            CollectionVM.TotalTax = CollectionVM.TotalTax + ((value.ProductTax + 100) / 100 * (value.Qty * value.Price) - (value.Qty * value.Price));
                            CollectionVM.TotalWithTax = CollectionVM.TotalWithTax + ((value.Qty * value.Price) * ((value.ProductTax + 100) / 100));
                        }
                        else
                        {
                            CollectionVM.Total = CollectionVM.Total + value.TotalPrice;
                            CollectionVM.TotalTax = 0;
                            CollectionVM.TotalWithTax = 0;
                        }
                    }
                }
                else
                    MessagingCenter.Unsubscribe<OnlineOrderProductModel>(this, "Reseved DataForProduct");
            });
        }
        /// <summary>
        /// Recounts every total from the whole list for the new customer's tax status, because
        /// items added earlier were counted under the old status. TotalProductPrice is left as it
        /// is.
        /// </summary>
        void ARPSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var selected = e.SelectedItem as ArpAccountData;
            if (selected != null)
            {
                CustomerFilterEntry.Text = selected.text;
                arpAccount = selected.id;
                CollectionVM.Taxable = selected.Taxable;
                // With a non-taxable customer, TotalWithTax follows Total: items of 4.000 and
                // 6.000 give 10.000 for both. With an empty list the loop never runs, so only
                // Total is reset.
                if (selected.Taxable == 0)
                {
                    CollectionVM.Total = 0;
                    foreach (var item in onlineOrderProductsList)
                    {
                        CollectionVM.TotalTax = 0;
                        CollectionVM.Total = CollectionVM.Total + item.TotalPrice;
                        CollectionVM.TotalWithTax = CollectionVM.Total;
                    }
                }
                else
                {
                    CollectionVM.Total = 0;
                    CollectionVM.TotalWithTax = 0;
                    CollectionVM.TotalTax = 0;
                    foreach (var item in onlineOrderProductsList)
                    {
                        CollectionVM.Total = CollectionVM.Total + item.TotalPrice;
                        CollectionVM.TotalTax = CollectionVM.TotalTax + ((item.ProductTax + 100) / 100 * (item.Qty * item.Price) - (item.Qty * item.Price));
                        CollectionVM.TotalWithTax = CollectionVM.TotalWithTax + ((item.Qty * item.Price) * ((item.ProductTax + 100) / 100));
                    }
                }
            }
        }
        /// <summary>
        /// Delete and Edit both take the item's share out of the totals, so that a later add of the
        /// edited item does not count it twice.
        /// </summary>
        async void SelctedItemHandler(object sender, SelectionChangedEventArgs e)
        {
            var current = e.CurrentSelection.FirstOrDefault() as OnlineOrderProductModel;
            // The result is the text of the button that was tapped, or "Cancel"; any other result
            // does nothing.
            var action = await DisplayActionSheet("", "Cancel", null, "Delet", "Edit");
            if (action == "Delet")
            {
                if ((e.CurrentSelection.FirstOrDefault() as OnlineOrderProductModel) is OnlineOrderProductModel)
                {
                    onlineOrderProductsList.Remove(current);
                    // An item with a zero price never added to the totals, so it is removed from
                    // the list without changing them.
                    if(current.Price != 0)
                    {
                        if (CollectionVM.Taxable == 1)
                        {
                            CollectionVM.Total = CollectionVM.Total - (current.Price * current.Qty);
                            CollectionVM.TotalProductPrice = CollectionVM.TotalProductPrice - (current.Price);
                            CollectionVM.TotalTax = CollectionVM.TotalTax - (((current.ProductTax + 100) / 100 * (current.Qty * current.Price)) - (current.Qty * current.Price));
                            CollectionVM.TotalWithTax = CollectionVM.TotalWithTax - ((current.Price * current.Qty) * ((current.ProductTax + 100) / 100));
                        }
                        else
                        {
                            CollectionVM.Total = CollectionVM.Total - (current.Price * current.Qty);
                            CollectionVM.TotalProductPrice = CollectionVM.TotalProductPrice - (current.Price);
                            CollectionVM.TotalTax = 0;
                            CollectionVM.TotalWithTax = 0;
                        }
                    }
                }
            }
            else if (action == "Edit" && current != null)
            {
                // The item goes out on "Reseved" before AddProductPage is created, and it is
                // removed from the list only after the push is awaited.
                MessagingCenter.Send<PhoneOrdersPage, OnlineOrderProductModel>(this, "Reseved", current);
                if (CollectionVM.Taxable == 1)
                {
                    CollectionVM.Total = CollectionVM.Total - (current.Price * current.Qty);
                    CollectionVM.TotalTax = CollectionVM.TotalTax - (((current.ProductTax + 100) / 100 * (current.Qty * current.Price)) - (current.Qty * current.Price));
                    CollectionVM.TotalWithTax = CollectionVM.TotalWithTax - ((current.Price * current.Qty) * ((current.ProductTax + 100) / 100));
                }
                else
                {
                    CollectionVM.Total = CollectionVM.Total - (current.Price * current.Qty);
                    CollectionVM.TotalProductPrice = CollectionVM.TotalProductPrice - (current.Price);
                    CollectionVM.TotalTax = 0;
                    CollectionVM.TotalWithTax = 0;
                }
                await Navigation.PushModalAsync(new AddProductPage(), true);
                onlineOrderProductsList.Remove(current);
            }
        }
        async void AddNewProductHandler(object sender, EventArgs e)
        {
            // Sends the empty model on the same message that Edit uses with a real item.
            MessagingCenter.Send<PhoneOrdersPage, OnlineOrderProductModel>(this, "Reseved", NullproductModel);
            await Navigation.PushModalAsync(new AddProductPage(), true);
            MessagingCenter.Unsubscribe<OnlineOrderProductModel>(this, "Reseved DataForProduct");
        }
        /// <summary>
        /// Turns the catalog rows that have a quantity above zero into order lines and sends them
        /// with the picked customer, the branch and the user's ids.
        /// </summary>
        async void SaveOrderHandler(object sender, EventArgs e)
        {
            if (!isBusy)
            {
                isBusy = true;
                var listes = new List<SaveOnlineOrderDetail>();
                foreach (var item in CollectionVM.CatalogWithProductList)
                {
                    foreach (var iteml in item.ResultToView.Where(x => x.qty > 0))
                    {
                        var producte = new SaveOnlineOrderDetail()
                        {
                            Product = iteml.Id,
                            Qty = iteml.qty,
                            Balance = 0,
                            IsDeleted = false,
                            Tax = iteml.tax,
                            Price = iteml.price,
                            Total = iteml.totalrow
                        };
                        listes.Add(producte);
                    }
                }
                // The order is built from catalog rows with qty above zero, not from the item
                // list; with no branch picked, no customer picked in the popup or no such rows,
                // nothing is sent and the alert is shown.
                if (CustomerFilterEntry.Text == Services.InfoData.ClientAccountSelected?.text && listes.Count != 0 && CollectionVM.BranchFilter > 0)
                {
                    // Reads the customer stored by the filter popup; the condition above has
                    // already checked that it is not null.
                    SaveOnlineOrderData.ArpAccountId = Services.InfoData.ClientAccountSelected.id;
                    SaveOnlineOrderData.BranchId = CollectionVM.BranchFilter;
                    SaveOnlineOrderData.CreatedBy = Services.InfoData.userData.UserId;
                    SaveOnlineOrderData.CreationDate = DateTime.Now;
                    SaveOnlineOrderData.EditedBy = Services.InfoData.userData.UserId;
                    SaveOnlineOrderData.EditingDate = DateTime.Now;
                    SaveOnlineOrderData.GroupId = Services.InfoData.userData.Privilage.GroupId;
                    SaveOnlineOrderData.Notes = NotesEntry.Text;
                    SaveOnlineOrderData.OfficeId = Services.InfoData.userData.Privilage.OfficeId;
                    // NotWalk is 1 only while CheckRemember is set.
                    SaveOnlineOrderData.NotWalk = CollectionVM.CheckRemember ? 1 : 0;                    
                    SaveOnlineOrderData.BranchIdFilter = CollectionVM.BranchFilter.ToString();
                    // These coordinates are fixed here; the value UserLocation writes is replaced.
                    SaveOnlineOrderData.Latitude = 999;
                    SaveOnlineOrderData.Longitude = 999;
                    // TotalAmount sums the row totals, which already include any tax: rows of
                    // 6.600 and 4.000 give 10.600.
                    SaveOnlineOrderData.TotalAmount = listes.Sum(x => x.Total);
                    SaveOnlineOrderData.OrderDetails = listes;
                    // Only on success are the branch picker and the filter cleared and the catalog
                    // reloaded with id 0, so a failed save keeps the entered quantities.
                    if (await CollectionVM.OnlineOrderModelLoadData(SaveOnlineOrderData, Convert.ToBoolean(true)))
                    {
                        BranchPicker.SelectedItem = null;
                        CollectionVM.BranchFilter = 0;
                        CollectionVM.GetCatalogWithProductList(0);
                    }
                }
                else
                {
                    await DisplayAlert("", "Please fill all fields", "ok");
                }
                // Reached after either branch, so a rejected form can be sent again.
                isBusy = false;
            }
        }
        /// <summary>
        /// Asks for a high-accuracy position and logs it. Every exception is caught, so a missing
        /// feature, a disabled service or a denied permission leaves SaveOnlineOrderData unchanged.
        /// </summary>
        public async System.Threading.Tasks.Task UserLocation()
        {
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.High);
                var location = await Geolocation.GetLocationAsync(request);

                if (location != null)
                {
                    Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");

                    SaveOnlineOrderData.Latitude = 999;
                    SaveOnlineOrderData.Longitude = 999;
                }
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (FeatureNotEnabledException)
            {
            }
            catch (PermissionException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A cleared picker has a null SelectedItem and is ignored; otherwise the branch filter is
        /// set and that branch's catalog is loaded.
        /// </summary>
        private void SelctedBranchHandler(object sender, EventArgs e)
        {
            var pickedBranch = sender as Picker;
            var selectedcatalog = pickedBranch.SelectedItem as BranchData;
            if (selectedcatalog != null)
            {
                CollectionVM.BranchFilter = selectedcatalog.Id;
                CollectionVM.GetCatalogWithProductList(selectedcatalog.Id);
            }
        }
        async void QtyChangeHandler(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            // ClassId carries the product id of the row the entry belongs to; text that is not a
            // number counts as 0.
            var productId = Convert.ToInt32(entry.ClassId);
            decimal.TryParse(entry.Text, out decimal entryPrice);
            // Empty text is rewritten to "0". When the text changes, this handler runs again with
            // the new text.
            entry.Text = string.IsNullOrEmpty(entry.Text) ? "0" : entryPrice.ToString();
            // The bonus comes from CollectionVM.GetBouns for this product and the parsed number.
            var bouns = await CollectionVM.GetBouns(productId, entryPrice);
            decimal total;

            // The total runs over every catalog, and TotalValue is rewritten after each one, so
            // the last value holds the whole sum. The format "#.000" turns 6.6 into "6.600" and 0
            // into ".000".
            total = 0;
            foreach (var item in CollectionVM.CatalogWithProductList)
            {
                if (item.ResultToView.Where(x => x.Id == productId).FirstOrDefault() != null)
                {
                    // The row total uses the row's own qty, which this handler does not set.
                    item.ResultToView.Where(x => x.Id == productId).FirstOrDefault().bouns = bouns;
                    // Row total includes tax for a taxable customer: qty 3, price 2.000 and tax 10
                    // give 3 * 2 * 1.10 = 6.600, or 6.000 untaxed.
                    item.ResultToView.Where(x => x.Id == productId).FirstOrDefault().totalrow = item.ResultToView.Where(x => x.Id == productId).FirstOrDefault().qty * item.ResultToView.Where(x => x.Id == productId).FirstOrDefault().price * (CollectionVM.Taxable == 1 ? (new decimal(100) + item.ResultToView.Where(x => x.Id == productId).FirstOrDefault().tax) / new decimal(100) : 1);
                }
                foreach (var value in item.ResultToView)
                {
                    total = total + value.totalrow;
                }
                CollectionVM.TotalValue = total.ToString("#.000");
            }
        }
        async void SkipReasonEventHandler(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new View.SkipReasonPopup(), true);
        }

        /// <summary>
        /// The page's own IsBusy property keeps a second popup from opening while the first push is
        /// awaited.
        /// </summary>
        async void OnClickFilterCustomer(object sender, System.EventArgs e)
        {
            if (!IsBusy)
            {
                IsBusy = true;
                List<ArpAccountData> values = CollectionVM.ArpAccountList.ToList();
                var Popup = new View.PopupWithFilter("Pick Customer", values);
                Popup.PopUpVM.ItemSelected += () =>
                {
                    if (Popup.PopUpVM.SelectedItems != null)
                    {
                        // The entry text and ClientAccountSelected are set from the same item,
                        // which the save check needs, because it compares the two.
                        CustomerFilterEntry.Text = Popup.PopUpVM.SelectedItems.Title;                        
                        Services.InfoData.ClientAccountSelected = new ArpAccountData
                        { 
                            id = Popup.PopUpVM.SelectedItems.Id,
                            text = Popup.PopUpVM.SelectedItems.Title,
                            Taxable = Popup.PopUpVM.SelectedItems.Tax
                        };                                                
                        // Index -1 stands in for a list position, since the customer comes from
                        // the popup rather than from a list; this reuses ARPSelected to set
                        // Taxable and recount the totals.
                        ARPSelected(this, new SelectedItemChangedEventArgs(Services.InfoData.ClientAccountSelected, -1));
                    }
                    else
                    {
                        // Restoring the placeholder leaves ClientAccountSelected as it was, so the
                        // text no longer matches it and saving shows the alert.
                        CustomerFilterEntry.Text = DebtCollectionApp.Resources.AppResources.CustomerFilter;
                    }
                };
                await Navigation.PushPopupAsync(Popup, true);
                IsBusy = false;
            }
        }
    }
}
