/*
 * Runs the order screen: the salesperson picks a customer and a branch, enters quantities against
 * that branch's catalog, and saves the order with the device location. Lines added or edited
 * through AddProductPage travel over MessagingCenter: the page sends the line to edit on
 * "Reseved", opens the product page as a modal, and gets the finished line back on "Reseved
 * DataForProduct". Running totals live on the shared CollectionVM, and the customer's Taxable flag
 * decides whether tax is added. Adding a line raises them, deleting or editing one lowers them,
 * and choosing a customer rebuilds them. The saved order is built from catalog rows with a
 * positive qty, not from the lines added through the product page.
 */
using DebtCollectionApp.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DebtCollectionApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Threading.Tasks;
using DebtCollectionApp.Services;
using DebtCollectionApp.Pages.TapPages;
using DebtCollectionApp.View;
using Rg.Plugins.Popup.Extensions;

namespace DebtCollectionApp.Pages.TapPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage : ContentPage
    {
        /// <summary>
        /// Set when a customer row is chosen. Saving reads the account id from
        /// InfoData.ClientAccountSelected instead.
        /// </summary>
        public int arpAccount;
        ObservableCollection<OnlineOrderProductModel> onlineOrderProductsList = new ObservableCollection<OnlineOrderProductModel>();
        SaveOnlineOrderModel SaveOnlineOrderData = new SaveOnlineOrderModel();
        /// <summary>
        /// The same default-constructed model is sent each time a new product is added, so the
        /// product page gets no line to edit.
        /// </summary>
        OnlineOrderProductModel NullproductModel = new OnlineOrderProductModel();
        /// <summary>
        /// Blocks a second save while the first one's awaits are still running.
        /// </summary>
        private bool isBusy = false;
        public OrderPage()
        {
            InitializeComponent();
            // Earlier dates cannot be picked after this.
            DateOrder.MinimumDate = DateTime.Now;
            // New orders count as taxable until a customer is chosen and ARPSelected sets the flag
            // from that customer.
            CollectionVM.Taxable = 1;
            // Finished lines come back from AddProductPage here, both new ones and edited ones. An
            // edited line's old amounts were already taken off the totals before the modal opened,
            // so adding them again does not count them twice.
            MessagingCenter.Subscribe<AddProductPage, OnlineOrderProductModel>(this, "Reseved DataForProduct", (senderfrom, value) =>
            {
                // A line returned with an empty product name is dropped and the totals stay as
                // they are.
                if (value.ProductName != string.Empty)
                {
                    onlineOrderProductsList.Add(value);
                    MessagingCenter.Unsubscribe<OnlineOrderProductModel>(this, "Reseved DataForProduct");
                    // The totals change only when the price's text is not "0.000".
                    if (value.Price.ToString() != "0.000")
                    {
                        if (CollectionVM.Taxable == 1)
                        {
                            // Total adds the line's TotalPrice, while tax and the with-tax sum are
                            // worked out again from Qty * Price and ProductTax.
                            CollectionVM.Total = CollectionVM.Total + value.TotalPrice;
                            CollectionVM.TotalTax = CollectionVM.TotalTax + ((value.ProductTax + 100) / 100) * ((decimal)value.Qty * value.Price) - ((decimal)value.Qty * value.Price);
                            CollectionVM.TotalWithTax = CollectionVM.TotalWithTax + ((decimal)value.Qty * value.Price) * ((value.ProductTax + 100) / 100);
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
                {
                    MessagingCenter.Unsubscribe<OnlineOrderProductModel>(this, "Reseved DataForProduct");
                }
            });
        }
        /// <summary>
        /// Picking a customer can change Taxable, so every total is rebuilt from the full line list
        /// instead of being adjusted.
        /// </summary>
        private void ARPSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Don't do anything if we just de-selected the row.
            if (e.SelectedItem is ArpAccountData item)
            {
                CustomerFilterEntry.Text = item.text;
                arpAccount = item.id;
                CollectionVM.Taxable = item.Taxable;
                // For a non-taxable customer the with-tax total simply equals the plain total.
                if (item.Taxable == 0)
                {
                    CollectionVM.Total = 0;
                    foreach (OnlineOrderProductModel product in onlineOrderProductsList)
                    {
                        CollectionVM.TotalTax = 0;
                        CollectionVM.Total = CollectionVM.Total + product.TotalPrice;
                        CollectionVM.TotalWithTax = CollectionVM.Total;
                    }
                }
                else
                {
                    CollectionVM.Total = 0;
                    CollectionVM.TotalTax = 0;
                    CollectionVM.TotalWithTax = 0;
                    foreach (OnlineOrderProductModel product in onlineOrderProductsList)
                    {
                        CollectionVM.Total = CollectionVM.Total + product.TotalPrice;
                        CollectionVM.TotalTax = CollectionVM.TotalTax + ((product.ProductTax + 100) / 100) * ((decimal)product.Qty * product.Price) - ((decimal)product.Qty * product.Price);
                        CollectionVM.TotalWithTax = CollectionVM.TotalWithTax + ((decimal)product.Qty * product.Price) * ((product.ProductTax + 100) / 100);
                    }
                }

            }

        }

        /// <summary>
        /// The action sheet returns the caption of the tapped button, so "Cancel" or a dismissal
        /// matches neither branch and nothing changes.
        /// </summary>
        private async void SelctedItemHandler(object sender, SelectionChangedEventArgs e)
        {
            var items = e.CurrentSelection.FirstOrDefault() as OnlineOrderProductModel;
            var action = await DisplayActionSheet("", "Cancel", null, "Delet", "Edit");
            if (action == "Delet")
            {
                // The pattern check skips the delete when nothing is selected.
                if (e.CurrentSelection.FirstOrDefault() is OnlineOrderProductModel shareCheckResult)
                {
                    onlineOrderProductsList.Remove(items);
                    // The amounts are taken off with the same formulas that added them, so
                    // removing a line undoes its share of the totals.
                    if (items.Price != 0)
                    {
                        if (CollectionVM.Taxable == 1)
                        {
                            CollectionVM.Total = CollectionVM.Total - items.Price * (decimal)items.Qty;
                            CollectionVM.TotalProductPrice = CollectionVM.TotalProductPrice - items.Price;
                            CollectionVM.TotalTax = CollectionVM.TotalTax - (((items.ProductTax + 100) / 100) * ((decimal)items.Qty * items.Price) - ((decimal)items.Qty * items.Price));
                            CollectionVM.TotalWithTax = CollectionVM.TotalWithTax - (items.Price * (decimal)items.Qty) * ((items.ProductTax + 100) / 100);
                        }
                        else
                        {
                            CollectionVM.Total = CollectionVM.Total - items.Price * (decimal)items.Qty;
                            CollectionVM.TotalProductPrice = CollectionVM.TotalProductPrice - items.Price;
                            CollectionVM.TotalTax = 0;
                            CollectionVM.TotalWithTax = 0;
                        }
                    }
                }
            }
            else if (action == "Edit" && items != null)
            {
                // The page is created before the Send, so it can take the "Reseved" message that
                // carries the line to edit.
                var productPage = new AddProductPage();
                MessagingCenter.Send(this, "Reseved", items);
                // The old line's share is taken off now, so the edited copy that comes back
                // through the subscription can be added in full.
                if (CollectionVM.Taxable == 1)
                {
                    CollectionVM.Total = CollectionVM.Total - items.Price * (decimal)items.Qty;
                    CollectionVM.TotalTax = CollectionVM.TotalTax - (((items.ProductTax + 100) / 100) * ((decimal)items.Qty * items.Price) - ((decimal)items.Qty * items.Price));
                    CollectionVM.TotalWithTax = CollectionVM.TotalWithTax - (items.Price * (decimal)items.Qty) * ((items.ProductTax + 100) / 100);
                }
                else
                {
                    CollectionVM.Total = CollectionVM.Total - items.Price * (decimal)items.Qty;
                    CollectionVM.TotalProductPrice = CollectionVM.TotalProductPrice - items.Price;
                    CollectionVM.TotalTax = 0;
                    CollectionVM.TotalWithTax = 0;
                }
                // The selected item was sent on "Reseved" to the product page before the modal
                // opens, so the page shows it as the line to edit. The old line is removed after
                // navigation and comes back through the "Reseved DataForProduct" subscription.
                await Navigation.PushModalAsync(productPage, true);
                onlineOrderProductsList.Remove(items);
            }
        }
        /// <summary>
        /// Opens the product page with the default model for a new line. Any line it returns
        /// arrives through the constructor's subscription.
        /// </summary>
        private async void AddNewProductHandler(object sender, EventArgs e)
        {
            var productPage = new AddProductPage();
            MessagingCenter.Send(this, "Reseved", NullproductModel);
            await Navigation.PushModalAsync(productPage, true);
            MessagingCenter.Unsubscribe<OnlineOrderProductModel>(this, "Reseved DataForProduct");
        }
        /// <summary>
        /// Builds the order from every catalog of the selected branch and saves it through
        /// CollectionVM.
        /// </summary>
        private async void SaveOrderHandler(object sender, EventArgs e)
        {
            if (!isBusy)
            {
                isBusy = true;
                var orders = new List<SaveOnlineOrderDetail>();
                foreach (var catalog in CollectionVM.CatalogWithProductList)
                {
                    // Only catalog rows with a positive qty become order details.
                    foreach (var s in catalog.ResultToView.Where(x => x.qty > 0).ToList())
                    {
                        var model = new SaveOnlineOrderDetail()
                        {
                            Product = s.Id,
                            Qty = s.qty,
                            Balance = 0,
                            IsDeleted = false,
                            Tax = s.tax,
                            Price = s.price,
                            Total = s.totalrow,
                            OrderNote = s.orderNote
                        };
                        orders.Add(model);
                    }
                }
                // Saving needs a customer name in the filter box, at least one row with a positive
                // qty and a chosen branch. If any is missing, the user sees an alert.
                if (!string.IsNullOrEmpty(CustomerFilterEntry.Text) && orders.Count != 0 && CollectionVM.BranchFilter > 0)
                {
                    // The location is read before the order fields are filled. It may leave the
                    // coordinates untouched if no fix is available.
                    await UserLocation();

                    // SaveOnlineOrderData is a field kept for the page's lifetime, so each save
                    // overwrites the same object.
                    SaveOnlineOrderData.ArpAccountId = InfoData.ClientAccountSelected.id;
                    SaveOnlineOrderData.BranchId = CollectionVM.BranchFilter;
                    SaveOnlineOrderData.CreatedBy = InfoData.userData.UserId;
                    SaveOnlineOrderData.CreationDate = DateTime.Now;
                    SaveOnlineOrderData.EditedBy = InfoData.userData.UserId;
                    SaveOnlineOrderData.EditingDate = DateTime.Now;
                    SaveOnlineOrderData.GroupId = InfoData.userData.Privilage.GroupId;
                    // A double visit is marked by putting a fixed prefix in front of the user's
                    // notes.
                    if (InfoData.IsCheckDouble)
                    {
                        SaveOnlineOrderData.Notes = "DoubleVisit### " + NotesEntry.Text;
                    }
                    else
                    {
                        SaveOnlineOrderData.Notes = NotesEntry.Text;
                    }
                    SaveOnlineOrderData.OfficeId = InfoData.userData.Privilage.OfficeId;
                    // The CheckRemember flag is stored as 1 or 0.
                    SaveOnlineOrderData.NotWalk = CollectionVM.CheckRemember ? 1 : 0;
                    SaveOnlineOrderData.BranchIdFilter = CollectionVM.BranchFilter.ToString();
                    // The amount charged is the sum of the saved rows, which include tax only for
                    // taxable customers.
                    SaveOnlineOrderData.TotalAmount = orders.Sum(x => x.Total);
                    SaveOnlineOrderData.OrderDetails = orders;


                    await CollectionVM.OnlineOrderModelLoadData(SaveOnlineOrderData, false);


                }
                else
                {
                    await DisplayAlert("", "Please fill all fields", "ok");
                }

                // The flag is cleared after a save or an alert, so the button works again.
                isBusy = false;
            }
        }

        /// <summary>
        /// Writes the current position into the pending order. Every exception is caught, so the
        /// save goes on without coordinates. Because the order object is reused, a failed read
        /// keeps the coordinates from an earlier save.
        /// </summary>
        public async Task UserLocation()
        {
            try
            {
                // A high-accuracy request may take longer than a coarse one to return a fix.
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High));

                if (location != null)
                {
                    Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
                    SaveOnlineOrderData.Latitude = location.Latitude;
                    SaveOnlineOrderData.Longitude = location.Longitude;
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
        /// A branch must be chosen before saving, and choosing one reloads the catalog rows that
        /// quantities are entered against.
        /// </summary>
        private void SelctedBranchHandler(object sender, EventArgs e)
        {
            Picker picker = sender as Picker;
            if (picker.SelectedItem is BranchData selectedItem)
            {
                CollectionVM.BranchFilter = selectedItem.Id;
                CollectionVM.GetCatalogWithProductList(selectedItem.Id);
            }
        }

        /// <summary>
        /// Runs on every keystroke in a quantity box. It sets the product's bonus and row total,
        /// then recomputes the order total across all catalogs.
        /// </summary>
        private async void QtyChangeHandler(object sender, TextChangedEventArgs e)
        {
            Entry entryProduct = sender as Entry;
            // ClassId on each quantity Entry holds the product id. A text that is not a number,
            // such as a lone "-", counts as 0.
            int ProductId = Convert.ToInt32(entryProduct.ClassId);
            decimal.TryParse(entryProduct.Text, out decimal dValue);
            // Setting Text raises TextChanged again when the text differs. For example, "-"
            // becomes "0" and "007" becomes "7", and the second run leaves the text unchanged, so
            // the handler stops there.
            entryProduct.Text = string.IsNullOrEmpty(entryProduct.Text) ? "0" : dValue.ToString();
            // The bonus is looked up for the parsed quantity and stored on the matching row.
            var boun = await CollectionVM.GetBouns(ProductId, dValue);
            var TotalValue = (decimal)0;
            foreach (var catalog in CollectionVM.CatalogWithProductList)
            {
                if (catalog.ResultToView.Where(x => x.Id == ProductId).FirstOrDefault() != null)
                {
                    var model = catalog.ResultToView.Where(x => x.Id == ProductId).FirstOrDefault();
                    catalog.ResultToView.Where(x => x.Id == ProductId).FirstOrDefault().bouns = boun;
                    // Line total includes tax only for a taxable customer. For example, qty 3 at
                    // price 2.000 with tax 5 gives 6 * 1.05 = 6.300, or 6.000 untaxed.
                    catalog.ResultToView.Where(x => x.Id == ProductId).FirstOrDefault().totalrow = (model.qty * model.price) * (CollectionVM.Taxable == 1 ? (100 + model.tax) / 100 : 1);
                }
                // Each catalog's rows are added to one running sum, so after the last catalog
                // TotalValue holds the total of every row.
                foreach (var i in catalog.ResultToView)
                {
                    TotalValue = TotalValue + i.totalrow;
                }
                // With the "#.000" format, 6.3 shows as "6.300" and zero shows as ".000".
                CollectionVM.TotalValue = TotalValue.ToString("#.000");
            }
        }
        /// <summary>
        /// Opens the skip-reason popup over this page without leaving it.
        /// </summary>
        private async void SkipReasonEventHandler(object sender, EventArgs e)
        {
            await this.Navigation.PushPopupAsync(new SkipReasonPopup());
        }
    }
}
