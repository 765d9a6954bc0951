using DebtCollectionApp.Models.InvoiceModels;
using DebtCollectionApp.Resources;
using DebtCollectionApp.Utility.Extentions;
using DebtCollectionApp.ViewModel;
using DebtCollectionApp.ViewModel.InvoiceViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DebtCollectionApp.Pages.TapPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage : ContentPage
    {

        #region ctor
        public OrderPage ()
        {
            InitializeComponent();

            // Overrides the XAML Title with the same resource value.
            this.Title = AppResources.Invoice;

            // Every binding in the XAML, such as KeyName, HeaderColor, HeightCount and
            // ResultToView, resolves against this view model.
            BindingContext = new OrderViewModel();

        }
        #endregion 
    }
}
