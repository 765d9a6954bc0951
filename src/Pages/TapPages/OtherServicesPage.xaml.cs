/*
 * Shows a portal page by pointing PortalView at the client's base URL with "Portal" appended.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DebtCollectionApp.Pages.TapPages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OtherServicesPage : ContentPage {

        public OtherServicesPage() {
            InitializeComponent();
            // Runs after InitializeComponent, which creates PortalView; no separator is added
            // before "Portal".
            PortalView.Source = Services.ServicessClient.URL + "Portal";
        }
    }
}
