using System;
using System.Collections.Generic;
using System.Linq;
using DebtCollectionApp.Model;
using DebtCollectionApp.Resources;
using DebtCollectionApp.Utility;
using DebtCollectionApp.ViewModel;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Utils = DebtCollectionApp.Utility.Utils;

namespace DebtCollectionApp.Pages.TapPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneOrdersPage : ContentPage
    {
        private List<User> _employeeFilterList;
        private string _customerName = "";

        public PhoneOrdersPage()
        {
            InitializeComponent();
            DateOrder.Date = DateTime.Now;
        }

        public async void SelctedBranchHandler(object sender, EventArgs eventArgs)
        {
            var selectedItem = (Picker) sender;
            var branches = (List<Branch>)selectedItem.ItemsSource;
            // Drop the previous branch's catalogs first, so its products and quantities are not
            // shown or saved under the new branch.
            CollectionVM.CatalogWithProductList = null;

            // SelectedIndex is -1 when the picker is cleared; the upper bound covers an index left
            // over from a replaced ItemsSource.
            if (selectedItem.SelectedIndex == -1 || selectedItem.SelectedIndex >= branches.Count)
            {
                // Assigning null before the new value makes two changes, so a setter that ignores
                // equal values still raises a change and bound views refresh.
                CollectionVM.BranchVM = null;
                CollectionVM.BranchVM = new Branch();
                return;
            }

            CollectionVM.BranchVM = null;
            CollectionVM.BranchVM = branches[selectedItem.SelectedIndex];
            if (CollectionVM.BranchVM.Catalogs == null)
            {
                CollectionVM.BranchVM.Catalogs = new List<Catalog>();
            }
            else
            {
                // Clear empties the list on the Branch object taken from the picker's list, so
                // catalogs loaded for it earlier are dropped before fetching again.
                CollectionVM.BranchVM.Catalogs.Clear();
            }
            
            await CollectionVM.GetAllCatalogsWithProductsByBranchId();
        }
        async void OnClickFilterCustomer(object sender, System.EventArgs e)
        {
            var customers = new List<string>();
            var customerDataId = new List<int>();
            
            // Employees are fetched only on the first tap; later taps reuse the cached list.
            if (_customerName == "")
            {
                _employeeFilterList = await CollectionVM.GetAllEmployeesAsync();
                _customerName = AppResources.Employee;
            }
            
            switch (_customerName)
            {
                case"Employee":
                    if (_employeeFilterList == null || _employeeFilterList.Count == 0)
                    {
                        return;
                    }
                    // The names list and the ids list are filled in step and both skip empty
                    // names, so one index points to the same person in each.
                    foreach (var emp in _employeeFilterList)
                    {
                        if (!string.IsNullOrEmpty(emp.UserNameEn))
                        {
                            customers.Add(emp.UserNameEn);
                            customerDataId.Add(emp.UserId);
                        }
                    }
                    break;
                case "Customer":
                    ShowBusyIndicator();
                    CollectionVM.CustomerList = await CollectionVM.GetCustomerAsync();
                    HiddenBusyIndicator();
                    
                    if (CollectionVM.CustomerList == null || CollectionVM.CustomerList.Count == 0)
                    {
                        return;
                    }
                    foreach (var cust in CollectionVM.CustomerList)
                    {
                        if (!string.IsNullOrEmpty(cust.CustomerName))
                        {
                            customers.Add(cust.CustomerName);
                            customerDataId.Add(cust.CustomerId);
                        }
                    }
                    break;
            }
            
            // The popup returns the chosen row index, which is used to look up both the id and the
            // name.
            var result = await this.ShowPopupAsync(new TableSearchPopup(customers,AppResources.SearchCustomer), true);
            
            
            // Null means the popup was dismissed, so the earlier selection stays.
            if (result == null)
            {
                return;
            }
            CollectionVM.CustomerDataId = customerDataId[Convert.ToInt32(result)];
            CustomerFilterEntry.Text = customers[Convert.ToInt32(result)];
        }


        public async void SaveOrderHandler(object sender, EventArgs e)
        {
            // validation           
            if (string.IsNullOrEmpty(CustomerFilterEntry.Text))
            {
                await DisplayAlert(AppResources.Saveorder, AppResources.Entercustomername, AppResources.Ok);
                CustomerFilterEntry.Focus();
                return;
            }

            if (BranchPicker.SelectedIndex == -1)
            {
                await DisplayAlert(AppResources.Saveorder, AppResources.Enterbranchname, AppResources.Ok);
                BranchPicker.Focus();
                return;
            }

            // A total of zero counts as no order, even if catalogs are loaded.
            if (CollectionVM.CatalogWithProductList == null ||
                CollectionVM.CatalogWithProductList.TotalValue == 0)
            {
                await DisplayAlert(AppResources.ProductsCatalogs, AppResources.Noorderexsit, AppResources.Ok);
                return;
            }

            ShowBusyIndicator();
           
            var status = await CollectionVM.SaveAsync();
            if (status)
            {
                HiddenBusyIndicator();
                // On success only the customer, branch and catalogs are reset; the date and notes
                // keep their values for the next order.
                CollectionVM.BranchVM = null;
                CollectionVM.BranchVM
                    = new Branch();
                CollectionVM.CatalogWithProductList = null;
                CustomerFilterEntry.Text = null;
            }
            else
            {
                HiddenBusyIndicator();
                await DisplayAlert(AppResources.Error, AppResources.SomethingWrong, AppResources.Ok);
            }
        }
    }
}
