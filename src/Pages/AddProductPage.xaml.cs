/*
 * Lets the user search for a product, pick one, enter a quantity, and send the finished order line
 * back through MessagingCenter. Typing in ProductEntry starts a search and shows the list.
 * Scrolling to the last item loads the next page. Choosing an item fills the entry, hides the list
 * and asks AddProductVM for that product's details. On save, the line is built from
 * AddProductVM.ProductInfo when it is set, otherwise from the static Resevdmodel received from
 * OrderPage. The line is then sent as "Reseved DataForProduct" and the modal is closed.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.Resources;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DebtCollectionApp.Pages.TapPages;

namespace DebtCollectionApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProductPage : ContentPage
    {
        /// <summary>
        /// A single instance is filled in and sent on every save, rather than a new object each
        /// time.
        /// </summary>
        OnlineOrderProductModel Productadded = new OnlineOrderProductModel();
        /// <summary>
        /// One counter per page, reset by each new search; ProductLoadData gets the current value,
        /// then it is incremented.
        /// </summary>
        public int pageNumber = 1;
        /// <summary>
        /// The list item chosen last in ProductSelected; its id and text become Product and
        /// ProductName when the line is built from ProductInfo.
        /// </summary>
        ProductData productData = new ProductData();

        public OnlineOrderProductModel NullResevdmodel = new OnlineOrderProductModel();

        /// <summary>
        /// Static: a value received for one page stays visible to later pages until replaced.
        /// </summary>
        public static OnlineOrderProductModel Resevdmodel = new OnlineOrderProductModel();
        public AddProductPage()
        {
            InitializeComponent();

            // OrderPage creates this page before sending the line to edit, so the form is filled
            // here, when the message arrives.
            MessagingCenter.Subscribe<OrderPage, OnlineOrderProductModel>(this, "Reseved", (senderfrom, Value) =>
            {
                // The static model is replaced even when the message carries a blank model, so an
                // earlier page's line does not linger for a new entry.
                Resevdmodel = Value;
                if (Value.Product != 0)
                {
                    Resevdmodel = Value;
                    ProductEntry.Text = Resevdmodel.ProductName;
                    Qty.Text = Resevdmodel.Qty.ToString();
                    // Unsubscribing in both branches means only the first message after
                    // construction is handled.
                    MessagingCenter.Unsubscribe<OrderPage, OnlineOrderProductModel>(this, "Reseved");
                }
                else
                {
                    MessagingCenter.Unsubscribe<OrderPage, OnlineOrderProductModel>(this, "Reseved");
                }
            });
        }
        async void SaveProductHandler(object sender, EventArgs e)
        {
            if (ProductEntry.Text != null && int.TryParse(Qty.Text, out int qty))
            {
                // A line passed in from the order screen has a non-zero Product; the blank model sent
                // for a new line does not.
                if (AddProductVM.ProductInfo != null || Resevdmodel.Product != 0)
                {
                    if (AddProductVM.ProductInfo != null)
                    {
                        // Price, unit, tax and balance come from the details loaded for the
                        // selected product, while name and id come from the selected list item.
                        Productadded.Balance = AddProductVM.ProductInfo.Balance;
                        Productadded.IsDeleted = false;
                        Productadded.OnlineOrderId = 1;
                        Productadded.Price = AddProductVM.ProductInfo.Price;

                        Productadded.Uom = AddProductVM.ProductInfo.Uom;
                        Productadded.ProductTax = AddProductVM.ProductInfo.Tax;
                        Productadded.CreatedBy = DebtCollectionApp.Services.InfoData.userData.UserId;
                        Productadded.CreationDate = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                        Productadded.EditedBy = DebtCollectionApp.Services.InfoData.userData.UserId;
                        Productadded.EditingDate = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

                        Productadded.GroupId = DebtCollectionApp.Services.InfoData.userData.Privilage.GroupId;
                        Productadded.Id = 0;
                        Productadded.ProductName = productData.text;
                        Productadded.Product = productData.id;

                        // The quantity was checked above to be a whole number.
                        if (Qty.Text != string.Empty)
                        {
                            Productadded.Qty = qty;
                            // For example, a price of 2.5 and a quantity of 4 give a TotalPrice of
                            // 10.
                            Productadded.TotalPrice = Productadded.Price * qty;
                        }
                        MessagingCenter.Send(this, "Reseved DataForProduct", Productadded);
                        await Navigation.PopModalAsync();
                    }
                    else
                    {
                        // Editing path: product fields are copied from the received line, and Id
                        // is set to 0 here as in the other branch.
                        Productadded.Balance = Resevdmodel.Balance;
                        Productadded.IsDeleted = false;
                        Productadded.OnlineOrderId = 1;
                        Productadded.Price = Resevdmodel.Price;

                        Productadded.Uom = Resevdmodel.Uom;
                        Productadded.ProductTax = Resevdmodel.ProductTax;
                        Productadded.CreatedBy = DebtCollectionApp.Services.InfoData.userData.UserId;
                        Productadded.CreationDate = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                        Productadded.EditedBy = DebtCollectionApp.Services.InfoData.userData.UserId;
                        Productadded.EditingDate = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

                        Productadded.GroupId = DebtCollectionApp.Services.InfoData.userData.Privilage.GroupId;
                        Productadded.Id = 0;
                        Productadded.ProductName = Resevdmodel.ProductName;
                        Productadded.Product = Resevdmodel.Product;

                        if (Qty.Text != string.Empty)
                        {
                            Productadded.Qty = qty;
                            // The total uses the received line's price, which was copied into
                            // Productadded.Price above, so both branches compute price times
                            // quantity.
                            Productadded.TotalPrice = Resevdmodel.Price * qty;

                        }
                        MessagingCenter.Send(this, "Reseved DataForProduct", Productadded);
                        await Navigation.PopModalAsync();
                    }
                }
                else
                    await DisplayAlert("", "Please choose the Product and quantity before saving", "OK");
            }
            else
            {

                await DisplayAlert("", "Please choose the Product and quantity before saving", "OK");
            }
        }
        void ListProductAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var item = e.Item as ProductData;
            var itemindex = AddProductVM.ProductList.IndexOf(item);
            // Loads more once the last item shows: with 20 items, index 19 triggers a call. An
            // item not found gives -1, which triggers a call only when the list is empty.
            if (AddProductVM.ProductList.Count - 1 <= itemindex)
            {
                // The current pageNumber is passed first and incremented afterwards, so the next
                // call asks for the following page.
                AddProductVM.ProductLoadData(pageNumber++);
            }
        }
        void ProductSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ProductData selecteditem = e.SelectedItem as ProductData;
            // Clearing SelectedItem in ProductEntryHandler raises this event with null, which this
            // check ignores.
            if (selecteditem != null)
            {
                productData = selecteditem;
                // Setting the text raises ProductEntryHandler, which shows the list and searches
                // again; hiding the list on the next line comes after that, so the list ends up
                // hidden.
                ProductEntry.Text = selecteditem.text;
                AddProductVM.ListVisebel = false;
                AddProductVM.ProductInfoLoadData(productData.id);

            }
        }
        void ProductEntryHandler(object sender, TextChangedEventArgs e)
        {
            if (ProductEntry.Text != string.Empty)
            {
                // Each new search term restarts paging from the first page.
                pageNumber = 1;
                AddProductVM.ListVisebel = true;
                AddProductVM.ProductLoadDataByTerm(ProductEntry.Text);
            }
            else
            {
                AddProductVM.ListVisebel = false;
                // Clearing the selection lets the same product be picked again and still raise
                // ProductSelected.
                ProductList.SelectedItem = null;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The suggestion list starts hidden each time the page appears, until the user types.
            AddProductVM.ListVisebel = false;
        }
    }
}
